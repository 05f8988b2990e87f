namespace SellaNex.Composer.Controls.Utilities
{
    #region Using Directives
    using System;
    using System.Windows.Media;
    #endregion

    /// <summary>
    /// Converts between RGB and HSV. Channels and S/V are fractions in 0..1 (H2Rgb scales them by
    /// 255), and H is in degrees from 0 up to 360.
    /// </summary>
    internal static class RgbToHsvConvertHelper
    {
        public static HSV Rgb2Hsv(System.Windows.Media.Color color)
        {
            var rgb = new RGB((color));
            return Rgb2Hsv(rgb);
        }

        public static HSV Rgb2Hsv(RGB rgb)
        {
            //   max = MAX( r, g, b )
            //   min = MIN( r, g, b )
            double max = Math.Max(rgb.R, Math.Max(rgb.G, rgb.B));
            double min = Math.Min(rgb.R, Math.Min(rgb.G, rgb.B));

            // H
            double h = Rgb2H(rgb);

            // S
            double s = 0;
            // For black (max 0) min/max would be 0/0, which is NaN, so S is pinned to 0.
            if (max == 0)
            {
                s = 0;
                // S = ( max - min ) / max
            }
            else
            {
                // Same as (max - min) / max. For example (1, 0.5, 0) gives S = 1 - 0/1 = 1.
                s = 1 - min / max;
            }

            // V
            double v = max;

            return new HSV { H = h, S = s, V = v };
        }

        public static RGB Hsv2Rgb(HSV hsv)
        {
            //   H' = H / 60
            //   RGB' = ( MOD(H', 6), H' - FLOOR(H'), P, Q, T, V) 
            //   P = V( 1 - S )
            //   Q = V( 1 - S( H' - FLOOR( H' ) ) )
            //   T = V( 1 - S( 1 - ( H' - FLOOR( H' ) ) )

            double h_ = Math.Floor(hsv.H / 60) % 6;
            // This is the fractional position inside the 60-degree sector. For example H = 90
            // gives sector 1 and fraction 0.5, so with S = V = 1 the result is (0.5, 1, 0).
            double hh_ = ((hsv.H / 60) - (Math.Floor(hsv.H / 60)));
            double p = hsv.V * (1 - hsv.S);
            double q = hsv.V * (1 - (hh_ * hsv.S));
            double t = hsv.V * (1 - ((1 - hh_) * hsv.S));

            var res = new RGB();
            // An H of 360 gives sector 6 % 6 = 0, so it wraps back to the red sector.
            if (h_ == 0)
            {
                res.R = hsv.V;
                res.G = t;
                res.B = p;
            }
            else if (h_ == 1)
            {
                res.R = q;
                res.G = hsv.V;
                res.B = p;
            }
            else if (h_ == 2)
            {
                res.R = p;
                res.G = hsv.V;
                res.B = t;
            }
            else if (h_ == 3)
            {
                res.R = p;
                res.G = q;
                res.B = hsv.V;
            }
            else if (h_ == 4)
            {
                res.R = t;
                res.G = p;
                res.B = hsv.V;
            }
            else if (h_ == 5)
            {
                res.R = hsv.V;
                res.G = p;
                res.B = q;
            }

            return res;
        }

        public static System.Windows.Media.Color H2Rgb(double h)
        {
            var hsv = new HSV(h, 1, 1);
            var rgb = Hsv2Rgb(hsv);

            // The (byte) cast truncates rather than rounds, so 0.5 * 255 = 127.5 becomes 127.
            return System.Windows.Media.Color.FromRgb((byte)(rgb.R * 255), (byte)(rgb.G * 255), (byte)(rgb.B * 255));
        }

        public static double Color2H(System.Windows.Media.Color color)
        {
            var rgb = new RGB((color));
            return Rgb2H(rgb);
        }

        public static double Rgb2H(RGB rgb)
        {
            double h = 0;

            double max = Math.Max(rgb.R, Math.Max(rgb.G, rgb.B));
            double min = Math.Min(rgb.R, Math.Min(rgb.G, rgb.B));

            //   H is computed as follows:
            if (max == min)
            {
                h = 0;
                //      H = 0 if max = min
            }
            else if (max == rgb.R)
            {
                // C# % keeps the sign of the dividend, so when G < B this is negative.
                h = 60 * ((rgb.G - rgb.B) / (max - min)) % 360;
                //      H = 60 * ( ( G-B) / ( max - min ) ) % 360) if max = r
                if (rgb.G < rgb.B)
                {
                    // This brings a negative hue into 0..360. For example (1, 0, 0.5) gives -30,
                    // which becomes 330.
                    h = 360 + h;
                }
            }
            else if (max == rgb.G)
            {
                h = 60 * ((rgb.B - rgb.R) / (max - min)) + 120;
                //      H = 60 * ( ( B - R ) / ( max - min ) ) + 120) if max = g
            }
            else if (max == rgb.B)
            {
                h = 60 * ((rgb.R - rgb.G) / (max - min)) + 240;
                //      H = 60 * ( ( R - G ) / ( max - min ) ) + 240) if max = b
            }

            return h;
        }
    }
}
