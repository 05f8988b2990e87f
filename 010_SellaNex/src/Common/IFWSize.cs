using SellaNex.MVVM.ViewModel;
using SellaNex.Maths;

namespace SellaNex.Common
{
    /// <summary>
    /// Defines a IFWSize 
    /// </summary>
    public class IFWSize : IFWViewModel
    {
        protected double m_refWidth;
        protected double m_refHeight;

        /// <summary>
        /// Implements the width property of a IFWSize
        /// </summary>
        public double Width
        {
            get { return m_refWidth; }
            set
            {
                // Changes within 1.0 of the current value are ignored, so setting 100.4 over 100
                // keeps 100 and raises no notification.
                if (!IFWMathHelper.Equal(m_refWidth, value, 1.0))
                {
                    m_refWidth = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }

        /// <summary>
        /// Implements the Height property of a IFWSize
        /// </summary>
        public double Height
        {
            get { return m_refHeight; }
            set
            {
                if (!IFWMathHelper.Equal(m_refHeight, value, 1.0))
                {
                    m_refHeight = value;
                    NotifyPropertyChanged("Height");
                }
            }
        }

        /// <summary>
        /// Constructor ok IFWSize by widht and height given in param
        /// </summary>
        /// <param name="width">width of IFWTypeSize</param>
        /// <param name="height">Height of IFWTypeSize</param>
        public IFWSize(double width, double height)
        {
            // Because of the tolerance, a starting width or height with absolute value of 1.0 or
            // less may stay 0.
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public IFWSize() : this(0, 0) { }
    }
}
