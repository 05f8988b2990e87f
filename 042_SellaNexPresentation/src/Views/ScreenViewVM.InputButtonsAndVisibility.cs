using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Maths;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System;
using SellaNex.Assets.Common;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Inputs;

namespace SellaNex.Presentation.Views
{
    /// <summary>
    /// Represents the View associated to the Screen for ScreenComposer
    /// </summary>
    public partial class ScreenViewVM : IFWAbstractViewVM, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView, IIFWInputHost, IIFWServicesClient
    {
        /// <summary>
        /// The display buttons outline color
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the display buttons outline color", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public IFWColor DisplayButtonsOutlineColor
        {
            get { return m_refDisplayButtonsOutlineColor; }
            set
            {
                IFWColor refOldValue = m_refDisplayButtonsOutlineColor;
                // The whole sequence below runs only when validation passes. An override that
                // returns true for an equal value makes an assignment of the same colour re-notify
                // bindings and event subscribers.
                if (ValidateDisplayButtonsOutlineColorChange(refOldValue, value))
                {
                    // The field is written before the hook, the binding notification and the
                    // event, so all three read the new value back from the property. Moving the
                    // write later would make handlers see the old colour.
                    m_refDisplayButtonsOutlineColor = value;
                    // The hook runs before NotifyPropertyChanged and the typed event, so a derived
                    // class can update dependent state before any outside listener reacts.
                    HandleDisplayButtonsOutlineColorChanged(refOldValue, m_refDisplayButtonsOutlineColor);
                    NotifyPropertyChanged("DisplayButtonsOutlineColor");
                    // The typed event comes last and carries both old and new values, which the
                    // plain property-changed notification does not.
                    RaiseDisplayButtonsOutlineColorChanged(refOldValue, m_refDisplayButtonsOutlineColor);
                }
            }
        }

        /// <summary>
        /// Event that is raised when the display buttons outline color changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> DisplayButtonsOutlineColorChanged;

        /// <summary>
        /// Raises the DisplayButtonsOutlineColorChanged event
        /// </summary>
        protected void RaiseDisplayButtonsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            // A null check is needed because invoking an event with no subscribers throws. The
            // delegate is read twice, so a subscriber removed on another thread between the check
            // and the call could leave it null.
            if (DisplayButtonsOutlineColorChanged != null)
            {
                // The old and new values passed here are the ones captured by the setter, not
                // re-read from the property, so handlers get the values from before and after this
                // assignment even if another setter ran in the meantime.
                DisplayButtonsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the display buttons outline color change.
        /// Default implementation returns true if the value changed.
        /// </summary>
        protected virtual bool ValidateDisplayButtonsOutlineColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // Compares by reference, not by colour value: assigning a new IFWColor instance with
            // the same channels still passes and fires every notification, while mutating the
            // current instance in place and reassigning it fires nothing.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles the display buttons outline color change.
        /// Default implementation do nothing.
        /// </summary>
        protected virtual void HandleDisplayButtonsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }

        /// <summary>
        /// The display buttons radius
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the display buttons radius", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public double DisplayButtonsRadius
        {
            get { return m_refDisplayButtonsRadius; }
            set
            {
                double refOldValue = m_refDisplayButtonsRadius;
                // Validation gets the raw requested value, so derived overrides can reject
                // out-of-range radii, such as negative ones, before the field changes. The default
                // implementation only checks for equality.
                if (ValidateDisplayButtonsRadiusChange(refOldValue, value))
                {
                    m_refDisplayButtonsRadius = value;
                    HandleDisplayButtonsRadiusChanged(refOldValue, m_refDisplayButtonsRadius);
                    NotifyPropertyChanged("DisplayButtonsRadius");
                    RaiseDisplayButtonsRadiusChanged(refOldValue, m_refDisplayButtonsRadius);
                }
            }
        }

        /// <summary>
        /// Event that is raised when the display buttons radius changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> DisplayButtonsRadiusChanged;

        /// <summary>
        /// Raises the DisplayButtonsRadiusChanged event
        /// </summary>
        protected void RaiseDisplayButtonsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (DisplayButtonsRadiusChanged != null)
            {
                DisplayButtonsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the display buttons radius change.
        /// Default implementation returns true if the value changed.
        /// </summary>
        protected virtual bool ValidateDisplayButtonsRadiusChange(double refOldValue, double refRequestedValue)
        {
            // Uses a tolerance-based comparison instead of ==, so a radius that differs from the
            // current one only by rounding noise is treated as unchanged and raises no
            // notifications.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles the display buttons radius change.
        /// Default implementation do nothing.
        /// </summary>
        protected virtual void HandleDisplayButtonsRadiusChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// The display buttons flat
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the display buttons flat", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool DisplayButtonsFlat
        {
            get { return m_refDisplayButtonsFlat; }
            set
            {
                bool refOldValue = m_refDisplayButtonsFlat;
                // With the default implementation, assigning the current value is a no-op, so no
                // notification fires when true is set while the property is already true.
                if (ValidateDisplayButtonsFlatChange(refOldValue, value))
                {
                    m_refDisplayButtonsFlat = value;
                    HandleDisplayButtonsFlatChanged(refOldValue, m_refDisplayButtonsFlat);
                    NotifyPropertyChanged("DisplayButtonsFlat");
                    RaiseDisplayButtonsFlatChanged(refOldValue, m_refDisplayButtonsFlat);
                }
            }
        }

        /// <summary>
        /// Event that is raised when the display buttons flat changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> DisplayButtonsFlatChanged;

        /// <summary>
        /// Raises the DisplayButtonsFlatChanged event
        /// </summary>
        protected void RaiseDisplayButtonsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (DisplayButtonsFlatChanged != null)
            {
                DisplayButtonsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the display buttons flat change.
        /// Default implementation returns true if the value changed.
        /// </summary>
        protected virtual bool ValidateDisplayButtonsFlatChange(bool refOldValue, bool refRequestedValue)
        {
            // Boxes both values and compares them; for bool this is the same as !=, so setting the
            // current value again does nothing.
            return !Equals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles the display buttons flat change.
        /// Default implementation do nothing.
        /// </summary>
        protected virtual void HandleDisplayButtonsFlatChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// The display buttons shadow
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the display buttons shadow", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool DisplayButtonsShadow
        {
            get { return m_refDisplayButtonsShadow; }
            set
            {
                bool refOldValue = m_refDisplayButtonsShadow;
                if (ValidateDisplayButtonsShadowChange(refOldValue, value))
                {
                    m_refDisplayButtonsShadow = value;
                    HandleDisplayButtonsShadowChanged(refOldValue, m_refDisplayButtonsShadow);
                    NotifyPropertyChanged("DisplayButtonsShadow");
                    RaiseDisplayButtonsShadowChanged(refOldValue, m_refDisplayButtonsShadow);
                }
            }
        }

        /// <summary>
        /// Event that is raised when the display buttons shadow changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> DisplayButtonsShadowChanged;

        /// <summary>
        /// Raises the DisplayButtonsShadowChanged event
        /// </summary>
        protected void RaiseDisplayButtonsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (DisplayButtonsShadowChanged != null)
            {
                DisplayButtonsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the display buttons shadow change.
        /// Default implementation returns true if the value changed.
        /// </summary>
        protected virtual bool ValidateDisplayButtonsShadowChange(bool refOldValue, bool refRequestedValue)
        {
            return !Equals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles the display buttons shadow change.
        /// Default implementation do nothing.
        /// </summary>
        protected virtual void HandleDisplayButtonsShadowChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// The display buttons pressed color
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the display buttons pressed color", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public IFWColor DisplayButtonsPressedColor
        {
            get { return m_refDisplayButtonsPressedColor; }
            set
            {
                IFWColor refOldValue = m_refDisplayButtonsPressedColor;
                if (ValidateDisplayButtonsPressedColorChange(refOldValue, value))
                {
                    m_refDisplayButtonsPressedColor = value;
                    HandleDisplayButtonsPressedColorChanged(refOldValue, m_refDisplayButtonsPressedColor);
                    NotifyPropertyChanged("DisplayButtonsPressedColor");
                    RaiseDisplayButtonsPressedColorChanged(refOldValue, m_refDisplayButtonsPressedColor);
                }
            }
        }

        /// <summary>
        /// Event that is raised when the display buttons pressed color changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> DisplayButtonsPressedColorChanged;

        /// <summary>
        /// Raises the DisplayButtonsPressedColorChanged event
        /// </summary>
        protected void RaiseDisplayButtonsPressedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (DisplayButtonsPressedColorChanged != null)
            {
                DisplayButtonsPressedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the display buttons pressed color change.
        /// Default implementation returns true if the value changed.
        /// </summary>
        protected virtual bool ValidateDisplayButtonsPressedColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // Like the outline colour, this checks reference identity only, so two distinct
            // IFWColor objects with equal channels still count as a change.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles the display buttons pressed color change.
        /// Default implementation do nothing.
        /// </summary>
        protected virtual void HandleDisplayButtonsPressedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }

        /// <summary>
        /// The display buttons checked color
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the display buttons checked color", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public IFWColor DisplayButtonsCheckedColor
        {
            get { return m_refDisplayButtonsCheckedColor; }
            set
            {
                IFWColor refOldValue = m_refDisplayButtonsCheckedColor;
                if (ValidateDisplayButtonsCheckedColorChange(refOldValue, value))
                {
                    m_refDisplayButtonsCheckedColor = value;
                    HandleDisplayButtonsCheckedColorChanged(refOldValue, m_refDisplayButtonsCheckedColor);
                    NotifyPropertyChanged("DisplayButtonsCheckedColor");
                    RaiseDisplayButtonsCheckedColorChanged(refOldValue, m_refDisplayButtonsCheckedColor);
                }
            }
        }

        /// <summary>
        /// Event that is raised when the display buttons checked color changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> DisplayButtonsCheckedColorChanged;

        /// <summary>
        /// Raises the DisplayButtonsCheckedColorChanged event
        /// </summary>
        protected void RaiseDisplayButtonsCheckedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (DisplayButtonsCheckedColorChanged != null)
            {
                DisplayButtonsCheckedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the display buttons checked color change.
        /// Default implementation returns true if the value changed.
        /// </summary>
        protected virtual bool ValidateDisplayButtonsCheckedColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // Reference identity again: null to null is no change, and null to any colour, or any
            // colour to null, counts as a change.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles the display buttons checked color change.
        /// Default implementation do nothing.
        /// </summary>
        protected virtual void HandleDisplayButtonsCheckedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }

        /// <summary>
        /// The close button icon
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the close button icon", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public Uri CloseButtonIcon
        {
            get { return m_refCloseButtonIcon; }
            set
            {
                Uri refOldValue = m_refCloseButtonIcon;
                // Null is accepted. Clearing the icon by assigning null goes through the same
                // validate, handle, notify and raise sequence as any other value.
                if (ValidateCloseButtonIconChange(refOldValue, value))
                {
                    m_refCloseButtonIcon = value;
                    HandleCloseButtonIconChanged(refOldValue, m_refCloseButtonIcon);
                    NotifyPropertyChanged("CloseButtonIcon");
                    RaiseCloseButtonIconChanged(refOldValue, m_refCloseButtonIcon);
                }
            }
        }

        /// <summary>
        /// Event that is raised when the close button icon changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> CloseButtonIconChanged;

        /// <summary>
        /// Raises the CloseButtonIconChanged event
        /// </summary>
        protected void RaiseCloseButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (CloseButtonIconChanged != null)
            {
                CloseButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the close button icon change.
        /// Default implementation returns true if the value changed.
        /// </summary>
        protected virtual bool ValidateCloseButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Uri's != operator compares by value, so a new Uri instance with the same address is
            // treated as unchanged; null against null is also no change, while null against any
            // Uri counts as a change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the close button icon change.
        /// Default implementation do nothing.
        /// </summary>
        protected virtual void HandleCloseButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Indicates if we show/hide input with animation
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if we show/hide input with animation", DisplayedName = "Show/Hide with animation", Category = "Text input keyboard", IsBrowsable = true)]
        public bool InputShowHideWithAnimation
        {
            get { return m_refInputShowHideWithAnimation; }
            set
            {
                bool refOldValue = m_refInputShowHideWithAnimation;
                // Changing this setting only stores the flag and notifies listeners. Whether a
                // show or hide already under way is affected depends on the subscribers.
                if (ValidateInputShowHideWithAnimationChange(refOldValue, value))
                {
                    m_refInputShowHideWithAnimation = value;
                    HandleInputShowHideWithAnimationChanged(refOldValue, m_refInputShowHideWithAnimation);
                    NotifyPropertyChanged("InputShowHideWithAnimation");
                    RaiseInputShowHideWithAnimationChanged(refOldValue, m_refInputShowHideWithAnimation);
                }
            }
        }

        /// <summary>
        /// Event that is raised when Indicates if we show/hide input with animation changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> InputShowHideWithAnimationChanged;

        /// <summary>
        /// Raises the InputShowHideWithAnimationChanged event
        /// </summary>
        protected void RaiseInputShowHideWithAnimationChanged(bool refOldValue, bool refNewValue)
        {
            if (InputShowHideWithAnimationChanged != null)
            {
                InputShowHideWithAnimationChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the input show hide with animation change.
        /// Default implementation returns true if the value changed.
        /// </summary>
        protected virtual bool ValidateInputShowHideWithAnimationChange(bool refOldValue, bool refRequestedValue)
        {
            return !Equals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles the input show hide with animation change.
        /// Default implementation do nothing.
        /// </summary>
        protected virtual void HandleInputShowHideWithAnimationChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Indicates if the user manages himself the input visibility
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the user manages himself the input visibility",
            DisplayedName = "Manually change visibility",
            Category = "Text input keyboard", IsBrowsable = false)]
        public bool ManuallyChangeInputVisibility
        {
            get { return m_refManuallyChangeInputVisibility; }
            set
            {
                bool refOldValue = m_refManuallyChangeInputVisibility;
                // This flag only changes what the IsInputVisible description says about that
                // property. The setters here do not link the two values, so IsInputVisible can
                // still be assigned while this flag is false.
                if (ValidateManuallyChangeInputVisibilityChange(refOldValue, value))
                {
                    m_refManuallyChangeInputVisibility = value;
                    HandleManuallyChangeInputVisibilityChanged(refOldValue, m_refManuallyChangeInputVisibility);
                    NotifyPropertyChanged("ManuallyChangeInputVisibility");
                    RaiseManuallyChangeInputVisibilityChanged(refOldValue, m_refManuallyChangeInputVisibility);
                }
            }
        }

        /// <summary>
        /// Event that is raised when Indicates if the user manages himself the input visibility changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ManuallyChangeInputVisibilityChanged;

        /// <summary>
        /// Raises the ManuallyChangeInputVisibilityChanged event
        /// </summary>
        protected void RaiseManuallyChangeInputVisibilityChanged(bool refOldValue, bool refNewValue)
        {
            if (ManuallyChangeInputVisibilityChanged != null)
            {
                ManuallyChangeInputVisibilityChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the manually change input visibility change.
        /// Default implementation returns true if the value changed.
        /// </summary>
        protected virtual bool ValidateManuallyChangeInputVisibilityChange(bool refOldValue, bool refRequestedValue)
        {
            return !Equals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles the manually change input visibility change.
        /// Default implementation do nothing.
        /// </summary>
        protected virtual void HandleManuallyChangeInputVisibilityChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Indicates if the input is visible or not, only if ManuallyChangeInputVisibility is activated
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the input is visible or not, only if ManuallyChangeInputVisibility is activated",
            DisplayedName = "Is visible",
            Category = "Text input keyboard", IsBrowsable = false)]
        public bool IsInputVisible
        {
            get { return m_refIsInputVisible; }
            set
            {
                bool refOldValue = m_refIsInputVisible;
                // Nothing here checks ManuallyChangeInputVisibility. Any assignment that differs
                // from the current value is stored and notified, whatever that flag holds.
                if (ValidateIsInputVisibleChange(refOldValue, value))
                {
                    m_refIsInputVisible = value;
                    HandleIsInputVisibleChanged(refOldValue, m_refIsInputVisible);
                    // The name string must match the property name exactly, because bindings
                    // listen for this name; renaming the property without updating the string
                    // silently breaks those bindings.
                    NotifyPropertyChanged("IsInputVisible");
                    RaiseIsInputVisibleChanged(refOldValue, m_refIsInputVisible);
                }
            }
        }
    }
}
