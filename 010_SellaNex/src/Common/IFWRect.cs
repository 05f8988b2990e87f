using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Common
{
    /// <summary>
    /// observable wrapper for Rect
    /// </summary>
    public class IFWRect : IFWViewModel
    {
        /// <summary>
        /// Coordinate
        /// </summary>
        protected double m_refX;

        /// <summary>
        /// Coordinate
        /// </summary>
        protected double m_refY;

        /// <summary>
        /// Dimension
        /// </summary>
        protected double m_refWidth;

        /// <summary>
        /// Dimension
        /// </summary>
        protected double m_refHeight;

        /// <summary>
        /// Coordinate
        /// </summary>
        public double X
        {
            get { return m_refX; }
            set
            {
                // A value equal to the current one is discarded. Any other value updates the
                // field and raises a change.
                if (!m_refX.Equals(value))
                {
                    m_refX = value;
                    NotifyPropertyChanged("X");
                }
            }
        }

        /// <summary>
        /// Coordinate
        /// </summary>
        public double Y
        {
            get { return m_refY; }
            set
            {
                if (!m_refY.Equals(value))
                {
                    m_refY = value;
                    NotifyPropertyChanged("Y");
                }
            }
        }

        /// <summary>
        /// Dimension
        /// </summary>
        public double Width
        {
            get { return m_refWidth; }
            set
            {
                if (!m_refWidth.Equals(value))
                {
                    m_refWidth = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }

        /// <summary>
        /// Dimension
        /// </summary>
        public double Height
        {
            get { return m_refHeight; }
            set
            {
                if (!m_refHeight.Equals(value))
                {
                    m_refHeight = value;
                    NotifyPropertyChanged("Height");
                }
            }
        }

        /// <summary>
        /// Parameterless ctor
        /// </summary>
        public IFWRect()
            : this(0, 0, 0, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWRect"/> class.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public IFWRect(double x, double y, double width, double height)
        {
            // The setters compare against the initial zero fields and store any differing value.
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
