/*
 * Wraps a compiled pixel shader as a WPF effect with two sampler inputs and two shader constants,
 * each backed by a dependency property that passes its value to the shader.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;


namespace Shazzam.Shaders
{
    /// <summary>
    /// Effect class that is a bridge between the HLSL shader and WPF.
    /// </summary>
	public class AlphaBlurEffect : ShaderEffect
	{
		
		/// <summary>
		/// Input and Texture2 are bound to sampler registers 0 and 1 of the shader.
		/// </summary>
		public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(AlphaBlurEffect), 0);
		public static readonly DependencyProperty Texture2Property = RegisterPixelShaderSamplerProperty("Texture2", typeof(AlphaBlurEffect), 1);
		/// <summary>
		/// These use constant registers 0 and 1: DiskRadius defaults to 5.0 and InputSize to 600 by
		/// 400, and PixelShaderConstantCallback sends each change on to the shader.
		/// </summary>
		public static readonly DependencyProperty DiskRadiusProperty = DependencyProperty.Register("DiskRadius", typeof(double), typeof(AlphaBlurEffect), new UIPropertyMetadata(5.0, PixelShaderConstantCallback(0)));
		public static readonly DependencyProperty InputSizeProperty = DependencyProperty.Register("InputSize", typeof(Size), typeof(AlphaBlurEffect), new UIPropertyMetadata(new Size(600, 400), PixelShaderConstantCallback(1)));
		
		/// <summary>
		/// Loads the shader bytecode from a relative pack resource, then calls UpdateShaderValue on
		/// all four properties so their defaults reach the shader before any property is set.
		/// </summary>
		public AlphaBlurEffect()
		{
			PixelShader pixelShader = new PixelShader();
            
			pixelShader.UriSource = new Uri("/SellaNexAssets028;component/CollectionViewControls/EffectsStack/Shaders/AlphaBlur/AlphaBlurEffect.ps", UriKind.Relative);
			this.PixelShader = pixelShader;

			this.UpdateShaderValue(InputProperty);
			this.UpdateShaderValue(Texture2Property);
			this.UpdateShaderValue(DiskRadiusProperty);
			this.UpdateShaderValue(InputSizeProperty);
		}

		
		public Brush Input
		{
			get { return (Brush)GetValue(InputProperty); }
			set { SetValue(InputProperty, value); }
		}

        public Brush Texture2
        {
            get { return (Brush)GetValue(Texture2Property); }
            set { SetValue(Texture2Property, value); }
        }

        public double DiskRadius
        {
            get { return (double)GetValue(DiskRadiusProperty); }
            set { SetValue(DiskRadiusProperty, value); }
        }

        public Size InputSize
        {
            get { return (Size)GetValue(InputSizeProperty); }
            set { SetValue(InputSizeProperty, value); }
        }
		
	}
}
