/*
 * Wraps a compiled pixel shader as a WPF effect that changes brightness. The constructor loads the
 * shader from an assembly resource, and Input and Amount feed it through sampler register 0 and
 * constant register 0.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SellaNex.Assets.Effects.Shaders
{
    /// <summary>
    /// Represents a class used to change input brightness through a shader pixel.
    /// </summary>
    public class BrightnessEffect : ShaderEffect
    {
        #region Dependency Properties
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(BrightnessEffect), 0);
        /// <summary>
        /// Amount starts at 100 and the callback copies each change into shader constant register
        /// 0.
        /// </summary>
        public static readonly DependencyProperty AmountProperty = DependencyProperty.Register("Amount", typeof(double), typeof(BrightnessEffect),
                new UIPropertyMetadata(100.0, PixelShaderConstantCallback(0)));
        #endregion

        #region Constructor

        /// <summary>
        /// Initialize instance.
        /// </summary>
        public BrightnessEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri(@"/SellaNexAssets031;component/Effects/Shaders/BrightnessEffect/BrightnessEffect.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            // Pushes the starting values to the shader once, since the constant callback only runs
            // on later changes.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(AmountProperty);
        }

        #endregion

        #region Properties
        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
        public double Amount
        {
            get { return (double)GetValue(AmountProperty); }
            set { SetValue(AmountProperty, value); }
        }
        #endregion
    }
}
