/*
 * Holds a light's active flag and red, green and blue color channels as a view model. Each value
 * lives in a protected field and is exposed through a property whose setter acts only when the
 * value differs: it stores the field, calls a virtual Handle hook, raises the general
 * property-changed notification, then raises a typed event carrying old and new values.
 * ChangeLightColorTo moves all three channels to targets, animating them through the tweening
 * service when one is registered and otherwise assigning them at once.
 */
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Services;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System;
using System.ComponentModel;

namespace SellaNex.Assets.SpaceItems
{
    /// <summary>
    /// View model of a light domain component.
    /// </summary>
    public class IFWLightDCVM : IFWDomainComponentVM
    {
        #region Fields

        /// <summary>
        /// A new light starts active and with every channel at 1; nothing here clamps the channels,
        /// so any double is stored.
        /// </summary>
        protected bool m_refIsActive = true;

        protected double m_refColorRed = 1;
        protected double m_refColorGreen = 1;
        protected double m_refColorBlue = 1;
        #endregion

        #region Properties

        #region IsActive
        /// <summary>
        /// IsActive.
        /// </summary>
        [IFWEditable(true)]
        [IFWComposer(DisplayedName = "Is active", Category = "Light", IsBrowsable = true)]
        [Browsable(true), IFWShowHeader(true)]
        [IFWViewModelInterfaceProperty]
        public virtual bool IsActive
        {
            get { return m_refIsActive; }
            // The inequality check makes assigning the current value a no-op, so no hook,
            // notification or event fires for it.
            set
            {
                bool refOldValue = m_refIsActive;
                if (refOldValue != value)
                {
                    // The field is written before the hook and listeners run, so anything reading
                    // IsActive from them sees the new value.
                    m_refIsActive = value;
                    // The subclass hook runs before any outside observer is notified, so a derived
                    // light can react first.
                    HandleIsActiveChanged(refOldValue, m_refIsActive);
                    NotifyPropertyChanged("IsActive");
                    RaiseIsActiveChanged(refOldValue, m_refIsActive);
                }
            }
        }

        /// <summary>
        /// Typed companion to the general notification, raised after it with both the old and new
        /// values.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsActiveChanged;
        protected void RaiseIsActiveChanged(bool refOldValue, bool refNewValue)
        { if (IsActiveChanged != null) IsActiveChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue)); }
        #endregion

        #region ColorRed
        /// <summary>
        /// Red value of light.
        /// </summary>
        [IFWShowHeader(true), Browsable(true)]
        [IFWComposer(DisplayedName = "Color red", Category = "Light", IsBrowsable = true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual double ColorRed
        {
            get { return m_refColorRed; }
            set
            {
                double refOldValue = m_refColorRed;
                // Exact double comparison: setting 0.5 over a stored 0.5 does nothing, but any
                // difference at all counts as a change.
                if (refOldValue != value)
                {
                    m_refColorRed = value;
                    HandleColorRedChanged(refOldValue, m_refColorRed);
                    NotifyPropertyChanged("ColorRed");
                    RaiseColorRedChanged(refOldValue, m_refColorRed);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ColorRedChanged;
        protected void RaiseColorRedChanged(double refOldValue, double refNewValue)
        { if (ColorRedChanged != null) ColorRedChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue)); }
        #endregion

        #region ColorGreen
        /// <summary>
        /// Green value of light.
        /// </summary>
        [Browsable(true)]
        [IFWComposer(DisplayedName = "Color green", Category = "Light", IsBrowsable = true)]
        [IFWShowHeader(true), IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual double ColorGreen
        {
            get { return m_refColorGreen; }
            set
            {
                double refoldValue = m_refColorGreen;
                if (refoldValue != value)
                {
                    m_refColorGreen = value;
                    HandleColorGreenChanged(refoldValue, m_refColorGreen);
                    NotifyPropertyChanged("ColorGreen");
                    RaiseColorGreenChanged(refoldValue, m_refColorGreen);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ColorGreenChanged;
        protected void RaiseColorGreenChanged(double refOldValue, double refNewValue)
        { if (ColorGreenChanged != null) ColorGreenChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue)); }
        #endregion

        #region ColorBlue
        /// <summary>
        /// Blue value of light.
        /// </summary>
        [IFWEditable(true)]
        [IFWComposer(DisplayedName = "Color blue", Category = "Light", IsBrowsable = true)]
        [Browsable(true), IFWShowHeader(true)]
        [IFWViewModelInterfaceProperty]
        public virtual double ColorBlue
        {
            get { return m_refColorBlue; }
            set
            {
                double refOldValue = m_refColorBlue;
                if (refOldValue != value)
                {
                    m_refColorBlue = value;
                    HandleColorBlueChanged(refOldValue, m_refColorBlue);
                    NotifyPropertyChanged("ColorBlue");
                    RaiseColorBlueChanged(refOldValue, m_refColorBlue);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ColorBlueChanged;
        protected void RaiseColorBlueChanged(double refOldValue, double refNewValue)
        { if (ColorBlueChanged != null) ColorBlueChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue)); }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Empty extension points for derived classes; each is called from its setter after the
        /// field update and before both notifications.
        /// </summary>
        protected virtual void HandleIsActiveChanged(bool refOldValue, bool refNewValue) { }
        protected virtual void HandleColorRedChanged(double refOldValue, double refNewValue) { }
        protected virtual void HandleColorGreenChanged(double refOldValue, double refNewValue) { }
        protected virtual void HandleColorBlueChanged(double refOldValue, double refNewValue) { }

        /// <summary>
        /// Change color of light.
        /// </summary>
        /// <param name="dColorRed">Red.</param>
        /// <param name="dColorGreen">Green.</param>
        /// <param name="dColorBlue">Blue.</param>
        /// <param name="dDuration">Duration.</param>
        [IFWViewModelInterfaceMethodAttribute(Description = "Change the Light Color with animation.")]
        [IFWComposer(Category = "Light", SubCategory = " ", Family = " ",
            DisplayedName = "Change light color", Description = "Change the light color with animation.", IsBrowsable = true)]
        public void ChangeLightColorTo
            ([IFWComposer(DisplayedName = "Color red")][IFWViewModelInterfaceMethodArgument(Description = "Color red", DefaultValue = 0.0)]double dColorRed,
            [IFWComposer(DisplayedName = "Color green")][IFWViewModelInterfaceMethodArgument(Description = "Color green", DefaultValue = 0.0)]double dColorGreen,
            [IFWComposer(DisplayedName = "Color blue")][IFWViewModelInterfaceMethodArgument(Description = "Color blue", DefaultValue = 0.0)]double dColorBlue,
            [IFWComposer(DisplayedName = "Duration (in milliseconds)")][IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 500.0)]double dDuration)
        {
            // Without a registered tweening service the else branch assigns the targets directly
            // and dDuration has no effect.
            if (ServicesLocator.HasService<IIFWLibraryItemTweeningService>())
            {
                var service = ServicesLocator.Resolve<IIFWLibraryItemTweeningService>();

                // The service receives the property by name, so these strings must match the
                // property names exactly; all three calls use the same duration, e.g. (0, 0.5, 1,
                // 500) asks for red 0, green 0.5 and blue 1 over 500 milliseconds.
                service.AnimateProperty(this, "ColorRed", dColorRed, TimeSpan.FromMilliseconds(dDuration));
                service.AnimateProperty(this, "ColorGreen", dColorGreen, TimeSpan.FromMilliseconds(dDuration));
                service.AnimateProperty(this, "ColorBlue", dColorBlue, TimeSpan.FromMilliseconds(dDuration));
            }
            else
            {
                // Direct assignment goes through the setters, so only channels that actually
                // change fire their hook and events; moving from (1, 1, 1) to (1, 0, 0) leaves red
                // silent while green and blue each notify.
                ColorRed = dColorRed;
                ColorGreen = dColorGreen;
                ColorBlue = dColorBlue;
            }
        }

        #endregion
    }
}
