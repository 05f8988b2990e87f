using System.Windows.Media;
using System.Windows;
using System;

namespace SellaNex.Composer.Controls.Utilities
{
    /// <summary>
    /// ColorBar contient plusieurs Fills de type LinearGradientBrush
    /// cette classe est un aide dont l'objectif est de fournir le fill d'un desdits
    /// LinearGradientBrush et de donner aussi la couleur correspondant à un degré spécifique
    /// </summary>
    internal class ColorBarData
    {
        #region Variables

        /// <summary>
        /// Seven stops around the hue circle: red, yellow, green, cyan, blue, magenta and back to
        /// red, 60 degrees apart.
        /// </summary>
        private Color[] colors = new Color[7];

        #endregion

        #region Constructeurs
        
        public ColorBarData()
        {
            colors[0] = Color.FromRgb(255, 0, 0);
            colors[1] = Color.FromRgb(255, 255, 0);
            colors[2] = Color.FromRgb(0, 255, 0);
            colors[3] = Color.FromRgb(0, 255, 255);
            colors[4] = Color.FromRgb(0, 0, 255);
            colors[5] = Color.FromRgb(255, 0, 255);
            // Ends on (255,0,1) rather than pure red, so the closing stop is not exactly the same
            // color as the first.
            colors[6] = Color.FromRgb(255, 0, 1);
        }

        #endregion

        #region Méthodes

        public System.Windows.Media.Brush GetHorizontalBackground()
        {
            // Definit un LinearGradientBrush horizontal avec les couleurs
            // correspondant aux degrés 360, 300, 240, 180, 120, 60, 0
            LinearGradientBrush brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0.0, 0.5);
            brush.EndPoint = new Point(1.0, 0.5);

            for (int i = 0; i < colors.Length; i++)
            {
                // Stops are evenly spaced over 0..1: stop i sits at i/6, so yellow is at about
                // 0.167.
                GradientStop stop = new GradientStop(colors[i], i / (double)(colors.Length - 1));
                brush.GradientStops.Add(stop);
            }

            return brush;
        }

        public System.Windows.Media.Brush GetVerticalBackground()
        {
            // Definit un LinearGradientBrush vertical avec les couleurs
            // correspondant aux degrés 360, 300, 240, 180, 120, 60, 0
            LinearGradientBrush brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0.5, 0.0);
            brush.EndPoint = new Point(0.5, 1.0);

            for (int i = 0; i < colors.Length; i++)
            {
                GradientStop stop = new GradientStop(colors[i], i / (double)(colors.Length - 1));
                brush.GradientStops.Add(stop);
            }

            return brush;
        }

        /// <summary>
        /// Throws for degrees outside 0..360; returns the fully saturated, full brightness color
        /// for that hue with alpha 255.
        /// </summary>
        public Color GetColor(double degree)
        {
            if (degree > 360 || degree < 0)
                throw new ArgumentOutOfRangeException("Degree is out of range. Must be [0 - 360].");

            RGB rgb = RgbToHsvConvertHelper.Hsv2Rgb(new HSV(degree, 1, 1));
            Color color = Color.FromRgb(0, 0, 0);
            // Channels are truncated, not rounded, so 0.999 times 255 becomes 254.
            color.R = (byte)(rgb.R * 255);
            color.G = (byte)(rgb.G * 255);
            color.B = (byte)(rgb.B * 255);

            return color;
        }

        public double GetDegree(Color color)
        {
            return RgbToHsvConvertHelper.Color2H(color);
        }

        #endregion
    }
}
