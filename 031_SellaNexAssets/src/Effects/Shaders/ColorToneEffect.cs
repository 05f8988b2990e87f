/*
 * Wraps a pixel shader, loaded from a .ps resource in the assembly named in its pack path, as a
 * WPF effect with one sampled input and four tuning parameters. Each dependency property is tied
 * to a shader slot. Input maps to sampler register s0, and Desaturation, Toned, LightColor and
 * DarkColor map to constant registers c0 to c3. Setting any of them pushes the new value to the
 * shader.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SellaNex.Assets.Effects.Shaders
{
    public class ColorToneEffect : ShaderEffect
    {
        public ColorToneEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("/SellaNexAssets031;component/Effects/Shaders/ColorToneEffect/ColorToneEffect.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            // The constant callbacks fire only when a value changes, so these calls send each
            // property's current value, defaults included, to its register. Without them the
            // defaults would not reach the shader until each property was assigned.
            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(DesaturationProperty);
            this.UpdateShaderValue(TonedProperty);
            this.UpdateShaderValue(LightColorProperty);
            this.UpdateShaderValue(DarkColorProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
        public static readonly DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty("Input", typeof(ColorToneEffect), 0);

        public double Desaturation
        {
            get { return (double)GetValue(DesaturationProperty); }
            set { SetValue(DesaturationProperty, value); }
        }

        /// <summary>
        /// Register c0, default 0.5. No coercion or validation is applied, so any double is passed
        /// on as a float.
        /// </summary>
        public static readonly DependencyProperty DesaturationProperty =
            DependencyProperty.Register("Desaturation", typeof(double), typeof(ColorToneEffect),
                    new UIPropertyMetadata(0.5, PixelShaderConstantCallback(0)));

        public double Toned
        {
            get { return (double)GetValue(TonedProperty); }
            set { SetValue(TonedProperty, value); }
        }

        public static readonly DependencyProperty TonedProperty =
            DependencyProperty.Register("Toned", typeof(double), typeof(ColorToneEffect),
                    new UIPropertyMetadata(0.5, PixelShaderConstantCallback(1)));

        public Color LightColor
        {
            get { return (Color)GetValue(LightColorProperty); }
            set { SetValue(LightColorProperty, value); }
        }

        /// <summary>
        /// Register c2. The default is opaque yellow (A 255, R 255, G 255, B 0), and the Color
        /// reaches the shader as a four-component value.
        /// </summary>
        public static readonly DependencyProperty LightColorProperty =
            DependencyProperty.Register("LightColor", typeof(Color), typeof(ColorToneEffect),
                    new UIPropertyMetadata(Color.FromArgb(255, 255, 255, 0), PixelShaderConstantCallback(2)));


        public Color DarkColor
        {
            get { return (Color)GetValue(DarkColorProperty); }
            set { SetValue(DarkColorProperty, value); }
        }

        /// <summary>
        /// Register c3. The default is opaque navy (A 255, R 0, G 0, B 128).
        /// </summary>
        public static readonly DependencyProperty DarkColorProperty =
            DependencyProperty.Register("DarkColor", typeof(Color), typeof(ColorToneEffect),
                    new UIPropertyMetadata(Color.FromArgb(255, 0, 0, 128), PixelShaderConstantCallback(3)));

    }
}
