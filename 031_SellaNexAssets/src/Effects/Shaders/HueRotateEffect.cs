/*
 * Wraps a pixel shader, loaded from a .ps resource in the assembly named in its pack path, as a
 * WPF effect. Input is bound to sampler s0 and Angle to constant c0.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SellaNex.Assets.Effects.Shaders
{
    public class HueRotateEffect : ShaderEffect
    {
        public HueRotateEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("/SellaNexAssets031;component/Effects/Shaders/HueRotateEffect/HueRotateEffect.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            // Sends the initial values to the shader, since the constant callback alone would not
            // fire for the default.
            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(AngleProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
        public static readonly DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty("Input", typeof(HueRotateEffect), 0);

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        /// <summary>
        /// Angle defaults to 0 and is neither clamped nor wrapped here. A value such as 400 is
        /// passed to register c0 unchanged, as a float.
        /// </summary>
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(HueRotateEffect),
                    new UIPropertyMetadata(0D, PixelShaderConstantCallback(0)));
    }
}
