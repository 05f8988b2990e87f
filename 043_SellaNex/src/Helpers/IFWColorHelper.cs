using System;
using System.Drawing;

namespace SellaNex.Helpers
{
    /// <summary>
    /// Class providing helper for color operations
    /// </summary>
    public static class IFWColorHelper
    {
        /// <summary>
        /// Convert a color in RGB color space to HSV
        /// </summary>
        /// <param name="color">Color to convert</param>
        public static void ColorToHSV(Color color, out double hue, out double saturation, out double value)
        {
            // Saturation and value come from the byte channels, while hue comes from Color.GetHue
            // in degrees 0 to 360. For example (255, 128, 0) gives saturation 1 and value 1.
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            hue = color.GetHue();
            // Black has max 0, so saturation is forced to 0 rather than dividing by zero.
            saturation = (max == 0) ? 0 : 1d - (1d * min / max);
            value = max / 255d;
        }

        /// <summary>
        /// Create a new color in RGB space from values in HSV color space
        /// </summary>
        public static Color ColorFromHSV(double hue, double saturation, double value)
        {
            // The sector is 0..5. A hue of exactly 360 wraps to sector 0, which is red, the same
            // as hue 0.
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            // f is the position inside the 60 degree sector. For example hue 90 gives hi 1 and f
            // 0.5.
            double f = hue / 60 - Math.Floor(hue / 60);

            // Value is scaled to 0..255 first, so v, p, q and t are channel bytes. Saturation and
            // value are expected in 0..1.
            value = value * 255;
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            int q = Convert.ToInt32(value * (1 - (f * saturation)));
            int t = Convert.ToInt32(value * (1 - ((1 - f) * saturation)));

            if (hi == 0)
                return Color.FromArgb(255, v, t, p);
            if (hi == 1)
                return Color.FromArgb(255, q, v, p);
            if (hi == 2)
                return Color.FromArgb(255, p, v, t);
            if (hi == 3)
                return Color.FromArgb(255, p, q, v);
            if (hi == 4)
                return Color.FromArgb(255, t, p, v);
            return Color.FromArgb(255, v, p, q);
        }
    }
}
