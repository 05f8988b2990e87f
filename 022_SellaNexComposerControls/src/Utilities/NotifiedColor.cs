using System.Windows.Media;
using System.ComponentModel;

namespace SellaNex.Composer.Controls.Utilities
{
    /// <summary>
    /// NotifiedColor permet de définir la couleur sélectionnée. 
    /// Cela représente l'état de sélection du sélecteur
    /// </summary>
    public class NotifiedColor : INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// The separate byte fields mirror color and must be kept equal to it; every setter updates
        /// both.
        /// </summary>
        private byte a = 255;
        private byte r = 0;
        private byte g = 0;
        private byte b = 0;
        private Color color = Color.FromArgb(255, 0, 0, 0);

        #endregion

        #region Constructeurs

        public NotifiedColor()
        {

        }

        public NotifiedColor(Color color)
        {
            Color = color;
        }

        public NotifiedColor(byte r, byte g, byte b)
        {
            Color = Color.FromRgb(r, g, b);
        }

        public NotifiedColor(byte a, byte r, byte g, byte b)
        {
            Color = Color.FromArgb(a, r, g, b);
        }

        #endregion

        #region Propriétés

        /// <summary>
        /// Sets/Gets the alpha between the span [0, 255]. Raises property changed event on all dependent properties.
        /// </summary>
        public byte A
        {
            // Setting a channel raises both its own name and "Color", so listeners on Color see
            // every channel edit.
            set
            {
                a = value;
                color.A = a;
                OnPropertyChanged("A");
                OnPropertyChanged("Color");
            }
            get { return a; }
        }

        /// <summary>
        /// Sets/Gets the red between the span [0, 255]. Raises property changed event on all dependent properties.
        /// </summary>
        public byte R
        {
            set
            {
                r = value;
                color.R = r;
                OnPropertyChanged("R");
                OnPropertyChanged("Color");
            }
            get { return r; }
        }

        /// <summary>
        /// Sets/Gets the green between the span [0, 255]. Raises property changed event on all dependent properties.
        /// </summary>
        public byte G
        {
            set
            {
                g = value;
                color.G = g;
                OnPropertyChanged("G");
                OnPropertyChanged("Color");
            }
            get { return g; }
        }

        /// <summary>
        /// Sets/Gets the blue between the span [0, 255]. Raises property changed event on all dependent properties.
        /// </summary>
        public byte B
        {
            set
            {
                b = value;
                color.B = b;
                OnPropertyChanged("B");
                OnPropertyChanged("Color");
            }
            get { return b; }
        }

        /// <summary>
        /// Sets/Gets the ARGB color. Raises property changed event on all dependent properties.
        /// </summary>
        public Color Color
        {
            set
            {
                // Replacing the whole color raises all five notifications even when nothing
                // changed, so listeners must tolerate repeats.
                color = value;
                a = color.A;
                r = color.R;
                g = color.G;
                b = color.B;

                OnPropertyChanged("A");
                OnPropertyChanged("R");
                OnPropertyChanged("G");
                OnPropertyChanged("B");
                OnPropertyChanged("Color");
            }
            get { return color; }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copies the handler first so a subscriber removed on another thread between the check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler propertyChangedEventHandler = PropertyChanged;

            if (propertyChangedEventHandler != null)
            {
                propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
