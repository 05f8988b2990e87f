/*
 * Wraps a compiled pixel shader as a WPF effect that applies a color filter, loading the shader
 * from an assembly resource in the constructor. Input is sampler register 0, Factor goes to
 * constant register 0 and FilterColor to constant register 1, so these numbers must match the
 * registers the shader reads.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SellaNex.Assets.Effects.Shaders
{
    /// <summary>
    /// Represents a class used to apply a color filter through a shader pixel.
    /// </summary>
    public class ChangeColorEffect : ShaderEffect
    {
        #region Dependency Properties
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(ChangeColorEffect), 0);
        /// <summary>
        /// Factor defaults to 0 and the callback writes each change to constant register 0.
        /// </summary>
        public static readonly DependencyProperty FactorProperty =
            DependencyProperty.Register("Factor", typeof(double), typeof(ChangeColorEffect),
            new UIPropertyMetadata(0d, PixelShaderConstantCallback(0)));
        /// <summary>
        /// FilterColor defaults to black; WPF passes a Color constant to the shader as four floats,
        /// each channel scaled to 0–1.
        /// </summary>
        public static readonly DependencyProperty FilterColorProperty =
            DependencyProperty.Register("FilterColor", typeof(Color), typeof(ChangeColorEffect),
            new UIPropertyMetadata(Colors.Black, PixelShaderConstantCallback(1)));
        #endregion

        #region Constructor

        /// <summary>
        /// Initialize instance.
        /// </summary>
        public ChangeColorEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri(@"/SellaNexAssets031;component/Effects/Shaders/ChangeColorEffect/ChangeColorEffect.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            // Sends all three starting values to the shader at once, since the callbacks only run
            // when a property later changes.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(FactorProperty);
            UpdateShaderValue(FilterColorProperty);
        }

        #endregion

        #region Properties
        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
        public double Factor
        {
            get { return (double)GetValue(FactorProperty); }
            set { SetValue(FactorProperty, value); }
        }
        public Color FilterColor
        {
            get { return (Color)GetValue(FilterColorProperty); }
            set { SetValue(FilterColorProperty, value); }
        }
        #endregion
    }
}
