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
                // A value the helper treats as equal within a tolerance of 1 is discarded
                // entirely. The field is not updated and nothing is raised, so repeated small
                // steps never add up.
                if (!IFWMathHelper.Equal(m_refX, value, 1d))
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
                if (!IFWMathHelper.Equal(m_refY, value, 1d))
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
                if (!IFWMathHelper.Equal(m_refWidth, value, 1d))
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
                if (!IFWMathHelper.Equal(m_refHeight, value, 1d))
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
            // The setters apply the same tolerance against the initial zero fields. For example,
            // IFWRect(0.5, 0, 0.9, 0) leaves X and Width at 0.
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
