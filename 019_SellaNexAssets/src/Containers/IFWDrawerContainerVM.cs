/*
 * A drawer-style container view model exposes a Position string and six size values (Width, Height
 * and their minimum and maximum bounds) as editable properties. Every property follows one
 * pattern: the setter skips an unchanged value, stores the new one, calls a protected virtual
 * hook, raises the named property-changed notification, then fires its own typed event with the
 * old and new values. Each property has its own protected backing field, and no setter reads
 * another property.
 */
using System.ComponentModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// The Family and Variation types named here are the same interfaces the class implements, so
    /// the attribute and the interface list must change together.
    /// </summary>
    [IFWContainerDefinition(Name = "Drawer container", Family = typeof(IIFWDrawerContainerFamily), Variation = typeof(IIFWDefaultContainerVariation))]
    [IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    public class IFWDrawerContainerVM : IFWContainerVM, IIFWDrawerContainerFamily, IIFWDefaultContainerVariation
    {
        #region Properties

        #region Position
        /// <summary>
        /// Starts as "Content"; subclasses writing this protected field directly bypass the hook,
        /// the notification and the PositionChanged event.
        /// </summary>
        protected string m_refPosition = "Content";
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public string Position
        {
            get { return m_refPosition; }
            set
            {
                // The old value is captured before assignment so the hook and the event can report
                // both sides of the change.
                string refOldValue = m_refPosition;
                // String != compares by value, so assigning an equal string, even a different
                // instance, does nothing; null is accepted and equals only null.
                if (m_refPosition != value)
                {
                    m_refPosition = value;
                    // The hook runs before NotifyPropertyChanged, so an override sees the new
                    // field value and can act before any listener or PositionChanged subscriber
                    // hears of the change.
                    HandlePositionChanged(refOldValue, m_refPosition);
                    NotifyPropertyChanged("Position");
                    RaisePositionChanged(refOldValue, m_refPosition);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> PositionChanged;

        protected void RaisePositionChanged(string refOldValue, string refNewValue)
        {
            // With no subscribers this is a no-op rather than a NullReferenceException.
            if (PositionChanged != null)
            {
                PositionChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty here; subclasses override it to react to Position changes, and the setter is the
        /// only caller, by which time the field already holds refNewValue.
        /// </summary>
        protected virtual void HandlePositionChanged(string refOldValue, string refNewValue)
        {

        }
        #endregion
        #region Width
        /// <summary>
        /// Starts as double.NaN rather than zero; since NaN == NaN is false in C#, code reading
        /// Width must test it with double.IsNaN.
        /// </summary>
        protected double m_refWidth = double.NaN;
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double Width
        {
            get { return m_refWidth; }
            set
            {
                double refOldValue = m_refWidth;
                // Returns before any side effect when IFWMathHelper.Equal, given the extra
                // argument 1d, reports the two values equal, so the hook, notification and event
                // fire only for a change it counts.
                if (IFWMathHelper.Equal(m_refWidth ,value, 1d)) return;
                m_refWidth = value;
                HandleWidthChanged(refOldValue, m_refWidth);
                NotifyPropertyChanged("Width");
                RaiseWidthChanged(refOldValue, m_refWidth);
            }
        }

        public event IFWPropertyChangedEventHandler<double> WidthChanged;

        protected void RaiseWidthChanged(double refOldValue, double refNewValue)
        {
            if (WidthChanged != null)
            {
                WidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleWidthChanged(double refOldValue, double refNewValue)
        {

        }
        #endregion
        #region Height
        protected double m_refHeight = double.NaN;
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double Height
        {
            get { return m_refHeight; }
            set
            {
                double refOldValue = m_refHeight;
                // Unlike the other five size setters, this call passes no 1d argument to
                // IFWMathHelper.Equal, so the two-argument form alone decides which Height
                // assignments are skipped.
                if (IFWMathHelper.Equal(m_refHeight, value)) return;
                m_refHeight = value;
                HandleHeightChanged(refOldValue, m_refHeight);
                NotifyPropertyChanged("Height");
                RaiseHeightChanged(refOldValue, m_refHeight);
            }
        }

        public event IFWPropertyChangedEventHandler<double> HeightChanged;

        protected void RaiseHeightChanged(double refOldValue, double refNewValue)
        {
            if (HeightChanged != null)
            {
                HeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty here; an override runs before HeightChanged subscribers are told.
        /// </summary>
        protected virtual void HandleHeightChanged(double refOldValue, double refNewValue)
        {

        }
        #endregion
        #region MinWidth
        /// <summary>
        /// Starts at 0 while MaxWidth starts at double.PositiveInfinity; no setter compares
        /// MinWidth, Width and MaxWidth with one another, so whatever values are assigned are
        /// stored as given.
        /// </summary>
        protected double m_refMinWidth = 0d;
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double MinWidth
        {
            get { return m_refMinWidth; }
            set
            {
                double refOldValue = m_refMinWidth;
                if (IFWMathHelper.Equal(m_refMinWidth, value, 1d)) return;
                m_refMinWidth = value;
                HandleMinWidthChanged(refOldValue, m_refMinWidth);
                NotifyPropertyChanged("MinWidth");
                RaiseMinWidthChanged(refOldValue, m_refMinWidth);
            }
        }

        public event IFWPropertyChangedEventHandler<double> MinWidthChanged;

        protected void RaiseMinWidthChanged(double refOldValue, double refNewValue)
        {
            if (MinWidthChanged != null)
            {
                MinWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleMinWidthChanged(double refOldValue, double refNewValue)
        {

        }
        #endregion
        #region MinHeight
        /// <summary>
        /// Starts at 0 and, like MinWidth, is stored without being checked against Height or
        /// MaxHeight.
        /// </summary>
        protected double m_refMinHeight = 0d;
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double MinHeight
        {
            get { return m_refMinHeight; }
            set
            {
                double refOldValue = m_refMinHeight;
                if (IFWMathHelper.Equal(m_refMinHeight, value, 1d)) return;
                m_refMinHeight = value;
                HandleMinHeightChanged(refOldValue, m_refMinHeight);
                NotifyPropertyChanged("MinHeight");
                RaiseMinHeightChanged(refOldValue, m_refMinHeight);
            }
        }

        public event IFWPropertyChangedEventHandler<double> MinHeightChanged;

        protected void RaiseMinHeightChanged(double refOldValue, double refNewValue)
        {
            if (MinHeightChanged != null)
            {
                MinHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleMinHeightChanged(double refOldValue, double refNewValue)
        {

        }
        #endregion
        #region MaxWidth
        /// <summary>
        /// Starts at double.PositiveInfinity; arithmetic on it stays infinite, so code that sizes
        /// from MaxWidth must handle the infinite case.
        /// </summary>
        protected double m_refMaxWidth = double.PositiveInfinity;
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double MaxWidth
        {
            get { return m_refMaxWidth; }
            set
            {
                double refOldValue = m_refMaxWidth;
                if (IFWMathHelper.Equal(m_refMaxWidth, value, 1d)) return;
                m_refMaxWidth = value;
                HandleMaxWidthChanged(refOldValue, m_refMaxWidth);
                NotifyPropertyChanged("MaxWidth");
                RaiseMaxWidthChanged(refOldValue, m_refMaxWidth);
            }
        }

        public event IFWPropertyChangedEventHandler<double> MaxWidthChanged;

        protected void RaiseMaxWidthChanged(double refOldValue, double refNewValue)
        {
            if (MaxWidthChanged != null)
            {
                MaxWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleMaxWidthChanged(double refOldValue, double refNewValue)
        {

        }
        #endregion
        #region MaxHeight
        /// <summary>
        /// Same infinite default as MaxWidth, with the same sequence of hook, notification and
        /// MaxHeightChanged event.
        /// </summary>
        protected double m_refMaxHeight = double.PositiveInfinity;
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double MaxHeight
        {
            get { return m_refMaxHeight; }
            set
            {
                double refOldValue = m_refMaxHeight;
                if (IFWMathHelper.Equal(m_refMaxHeight, value, 1d)) return;
                m_refMaxHeight = value;
                HandleMaxHeightChanged(refOldValue, m_refMaxHeight);
                NotifyPropertyChanged("MaxHeight");
                RaiseMaxHeightChanged(refOldValue, m_refMaxHeight);
            }
        }

        public event IFWPropertyChangedEventHandler<double> MaxHeightChanged;

        protected void RaiseMaxHeightChanged(double refOldValue, double refNewValue)
        {
            if (MaxHeightChanged != null)
            {
                MaxHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty here; like the other five hooks, only its own setter calls it.
        /// </summary>
        protected virtual void HandleMaxHeightChanged(double refOldValue, double refNewValue)
        {

        }
        #endregion
        #endregion
    }
}
