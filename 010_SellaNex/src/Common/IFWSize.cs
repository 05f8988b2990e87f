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
                // A value equal to the current one is discarded. Any other value updates the
                // field and raises a change.
                if (!m_refWidth.Equals(value))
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
                if (!m_refHeight.Equals(value))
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
            // The setters compare against the initial zero fields and store any differing value.
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public IFWSize() : this(0, 0) { }
    }
}
