using System;
using System.Windows.Media;

namespace SellaNex.Composer.Controls.Utilities
{
    /// <summary>
    /// Classe helper qui gère les couleurs en espace de couleur RGB
    /// </summary>
    public struct RGB
    {
        #region Variables

        /// <summary>
        /// Components are fractions in 0..1, not bytes.
        /// </summary>
        private double r;
        private double g;
        private double b;

        #endregion

        #region Constructeurs

        /// <summary>
        /// Fields are zeroed first because a struct constructor must assign every field before
        /// calling the property setters.
        /// </summary>
        public RGB(Color color)
        {
            r = 0.0;
            g = 0.0;
            b = 0.0;

            R = color.R / 255.0;
            G = color.G / 255.0;
            B = color.B / 255.0;
        }

        public RGB(byte red, byte green, byte blue)
        {
            r = 0.0;
            g = 0.0;
            b = 0.0;

            R = red / 255.0;
            G = green / 255.0;
            B = blue / 255.0;
        }

        public RGB(double red, double green, double blue)
        {
            r = 0.0;
            g = 0.0;
            b = 0.0;

            R = red;
            G = green;
            B = blue;
        }

        #endregion

        #region Propriétés

        /// <summary>
        /// Sets/Gets for red in the span [0, 1], otherwise throws a ArgumentOutOfRangeException
        /// </summary>
        public double R
        {
            set
            {
                // Unlike HSV, a value outside 0..1 throws here, so rounding that overshoots 1
                // fails the call.
                if (value >= 0 && value <= 1)
                    r = value;
                else
                    throw new ArgumentOutOfRangeException("R is not in the span [0, 1]");
            }
            get { return r; }
        }

        /// <summary>
        /// Sets/Gets for green in the span [0, 1], otherwise throws a ArgumentOutOfRangeException
        /// </summary>
        public double G
        {
            set
            {
                if (value >= 0 && value <= 1)
                    g = value;
                else
                    throw new ArgumentOutOfRangeException("G is not in the span [0, 1]");
            }
            get { return g; }
        }

        /// <summary>
        /// Sets/Gets for blue in the span [0, 1], otherwise throws a ArgumentOutOfRangeException
        /// </summary>
        public double B
        {
            set
            {
                if (value >= 0 && value <= 1)
                    b = value;
                else
                    throw new ArgumentOutOfRangeException("B is not in the span [0, 1]");
            }
            get { return b; }
        }

        #endregion
    }
}
