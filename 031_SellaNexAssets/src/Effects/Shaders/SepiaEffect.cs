/*
 * Wraps a pixel shader, loaded from a .ps resource in the assembly named in its pack path, as a
 * WPF effect. Input is sampler s0 and Amount is constant c0, with a default of 0.5.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SellaNex.Assets.Effects.Shaders
{
    public class SepiaEffect : ShaderEffect
    {
        public SepiaEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("/SellaNexAssets031;component/Effects/Shaders/SepiaEffect/SepiaEffect.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            this.UpdateShaderValue(InputProperty);
            // The callback for c0 fires only on change. This call pushes the starting 0.5 to the
            // shader.
            this.UpdateShaderValue(AmountProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
        public static readonly DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty("Input", typeof(SepiaEffect), 0);

        public double Amount
        {
            get { return (double)GetValue(AmountProperty); }
            set { SetValue(AmountProperty, value); }
        }

        /// <summary>
        /// Nothing limits the value here, so whatever double is set is sent as a float to register
        /// c0.
        /// </summary>
        public static readonly DependencyProperty AmountProperty =
            DependencyProperty.Register("Amount", typeof(double), typeof(SepiaEffect),
                    new UIPropertyMetadata(0.5, PixelShaderConstantCallback(0)));
    }
}
