using System.Windows;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extensibility.Services
{
    /// <summary>
    /// The SceneVieport abstract viewmodel
    /// </summary>
    public class SceneViewportVM : IFWViewModel
    {
        #region Zoom Read / Write

        /// <summary>
        /// The zoom of the viewport.
        /// </summary>
        protected double m_refZoom = 0;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public double Zoom
        {
            // Zoom starts at 0 until the view assigns a value, so consumers dividing by it must
            // handle zero.
            get
            {
                return m_refZoom;
            }
            set
            {
                // Exact double comparison: any different value, however small the difference,
                // raises the hook, PropertyChanged and ZoomChanged in that order.
                double refOldValue = m_refZoom;

                if (m_refZoom != value)
                {
                    m_refZoom = value;
                    HandleZoomChanged(refOldValue, m_refZoom);
                    NotifyPropertyChanged("Zoom");
                    RaiseZoomChanged(refOldValue, m_refZoom);
                }
            }
        }

        /// <summary>
        /// This event is fired when the property value has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ZoomChanged;

        /// <summary>
        /// Raises the IFWPropertyChangedEventHandler
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseZoomChanged(double refOldValue, double refNewValue)
        {
            if (ZoomChanged != null)
            {
                ZoomChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This method is called when the property value has changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleZoomChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region UpperLeftCorner Read / Write

        /// <summary>
        /// The upper left corner  of the viewport.
        /// </summary>
        protected Point m_refUpperLeftCorner = new Point();

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        /// <returns>
        /// The property value
        /// </returns>
        public Point UpperLeftCorner
        {
            // Corners are in scene coordinates and only raise PropertyChanged, with no typed
            // event; both start at (0,0), describing an empty visible area until set.
            get
            {
                return m_refUpperLeftCorner;
            }
            set
            {
                if (m_refUpperLeftCorner != value)
                {
                    m_refUpperLeftCorner = value;

                    NotifyPropertyChanged("UpperLeftCorner");
                }
            }
        }

        #endregion

        #region BottomRightCorner Read / Write

        /// <summary>
        /// The bottom right corner of the viewport.
        /// </summary>
        protected Point m_refBottomRightCorner = new Point();

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        /// <returns>
        /// The property value
        /// </returns>
        public Point BottomRightCorner
        {
            get
            {
                return m_refBottomRightCorner;
            }
            set
            {
                if (m_refBottomRightCorner != value)
                {
                    m_refBottomRightCorner = value;

                    NotifyPropertyChanged("BottomRightCorner");
                }
            }
        }

        #endregion
    }
}
