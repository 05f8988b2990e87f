namespace SellaNex.Composer.Controls.Utilities
{
    /// <summary>
    /// Classe helper qui gère les couleurs en espace de couleur HSV
    /// </summary>
    public struct HSV
    {
        #region Variables

        private double h;
        private double s;
        private double v;

        #endregion

        #region Constructeurs

        /// <summary>
        /// Fields are zeroed before using the setters, so an out-of-range argument leaves that
        /// component at 0.
        /// </summary>
        public HSV(double hue, double saturation, double value)
        {
            h = 0;
            s = 0;
            v = 0;

            H = hue;
            S = saturation;
            V = value;
        }

        #endregion

        #region Propriétés

        /// <summary>
        /// Sets/Gets for hue in the span [0, 360], otherwise do not changes the value.
        /// </summary>
        public double H
        {
            // Out-of-range values are ignored, not clamped or reported; setting 400 leaves the old
            // hue in place.
            set { if (value >= 0 && value <= 360) h = value; }
            get { return h; }
        }

        /// <summary>
        /// Sets/Gets for saturation in the span [0, 1], otherwise do not changes the value.
        /// </summary>
        public double S
        {
            set { if (value >= 0 && value <= 1) s = value; }
            get { return s; }
        }

        /// <summary>
        /// Sets/Gets for value in the span [0, 1], otherwise do not changes the value.
        /// </summary>
        public double V
        {
            set { if (value >= 0 && value <= 1) v = value; }
            get { return v; }
        }

        #endregion
    }
}
