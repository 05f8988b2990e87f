using System;
using System.ComponentModel.Composition;
using SellaNex.Assets;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Contracts;

namespace SellaNex.Presentation.AssetViews
{
    /// <summary>
    /// Registered under the view name "DefaultLanguageChooser" for assets whose contract is
    /// ILanguageChooserContract. Every property below follows the same setter pipeline: validate,
    /// store, handle, notify by name, then raise the typed event.
    /// </summary>
    [IFWAssetViewDefinition(Name = "DefaultLanguageChooser", ContractType = typeof(ILanguageChooserContract))]
    public class DefaultLanguageChooserViewVM : IFWAssetViewVM<ILanguageChooserContract>
    {
        #region Properties

        /// <summary>
        /// Gets/sets the opening direction of this widget.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public OpeningDirection Direction
        {
            get { return m_refDirection; }
            set
            {
                // The old value is captured before the field is overwritten so that the handler
                // and the typed event both receive the real previous value, not the new one twice.
                OpeningDirection refOldValue = m_refDirection;
                // With the default validation, assigning the current value again is a no-op, so no
                // handler, notification or event fires for it. An override that returns false
                // leaves the field untouched and stays silent.
                if (ValidateDirectionChange(refOldValue, value))
                {
                    // The field is written before anything is told, so a subscriber or handler
                    // that reads Direction back during the callbacks already sees the new value.
                    m_refDirection = value;
                    // The protected handler runs before any outside listener hears about the
                    // change, so a derived class can adjust its own state first.
                    HandleDirectionChanged(refOldValue, m_refDirection);
                    // The string must match the property name exactly, or bindings listening for
                    // "Direction" will never refresh.
                    NotifyPropertyChanged("Direction");
                    // The typed event fires last, after the binding notification, and carries both
                    // the old and the new value.
                    RaiseDirectionChanged(refOldValue, m_refDirection);
                }
            }
        }

        /// <summary>Raised when the property Direction value changes.</summary>
        public event IFWPropertyChangedEventHandler<OpeningDirection> DirectionChanged;
        /// <summary>Raises the DirectionChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseDirectionChanged(OpeningDirection refOldValue, OpeningDirection refNewValue)
        { if (DirectionChanged != null) DirectionChanged(this, new IFWPropertyChangedEventArgs<OpeningDirection>(refOldValue, refNewValue)); }
        /// <summary>
        /// Callback called when the property is changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>        
        protected virtual void HandleDirectionChanged(OpeningDirection refOldValue, OpeningDirection refNewValue)
        { }

        /// <summary>
        /// Callback during the process of a property change.
        /// It allows one to confirm the acceptance of the changes.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">The requested value</param>
        /// <returns>True to accept the changes, false to refuse</returns>        
        protected virtual bool ValidateDirectionChange(OpeningDirection refOldValue, OpeningDirection refRequestedValue)
        {
            // Default behaviour : only accept changes to a new value
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Gets/sets the URI for the tongue.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public Uri TongueBackground
        {
            get { return m_refTongueBackground; }
            set
            {
                Uri refOldValue = m_refTongueBackground;
                // Uri is compared with != here, which for System.Uri is an overloaded value
                // comparison rather than reference identity. Two distinct Uri objects with equal
                // content therefore count as unchanged, and assigning null when the field is
                // already null is also rejected.
                if (ValidateTongueBackgroundChange(refOldValue, value))
                {
                    // The field may hold null; it starts out null and nothing in this setter
                    // rejects a null assignment.
                    m_refTongueBackground = value;
                    HandleTongueBackgroundChanged(refOldValue, m_refTongueBackground);
                    // The notification name must stay in step with the property name if the
                    // property is ever renamed.
                    NotifyPropertyChanged("TongueBackground");
                    RaiseTongueBackgroundChanged(refOldValue, m_refTongueBackground);
                }
            }
        }

        /// <summary>Raised when the property TongueBackground value changes.</summary>
        public event IFWPropertyChangedEventHandler<Uri> TongueBackgroundChanged;
        /// <summary>Raises the TongueBackgroundChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseTongueBackgroundChanged(Uri refOldValue, Uri refNewValue)
        { if (TongueBackgroundChanged != null) TongueBackgroundChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue)); }
        /// <summary>
        /// Callback called when the property is changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>        
        protected virtual void HandleTongueBackgroundChanged(Uri refOldValue, Uri refNewValue)
        { }

        /// <summary>
        /// Callback during the process of a property change.
        /// It allows one to confirm the acceptance of the changes.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">The requested value</param>
        /// <returns>True to accept the changes, false to refuse</returns>        
        protected virtual bool ValidateTongueBackgroundChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Default behaviour : only accept changes to a new value
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Gets/sets the URI for the header normal state.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public Uri ReleasedHeaderBackground
        {
            get { return m_refReleasedHeaderBackground; }
            set
            {
                Uri refOldValue = m_refReleasedHeaderBackground;
                // This is the same pipeline as TongueBackground. Only an accepted change reaches
                // the handler, the notification and the event, in that order.
                if (ValidateReleasedHeaderBackgroundChange(refOldValue, value))
                {
                    // Written before the handler and event run, so that reading the property
                    // inside them returns the new Uri.
                    m_refReleasedHeaderBackground = value;
                    HandleReleasedHeaderBackgroundChanged(refOldValue, m_refReleasedHeaderBackground);
                    NotifyPropertyChanged("ReleasedHeaderBackground");
                    RaiseReleasedHeaderBackgroundChanged(refOldValue, m_refReleasedHeaderBackground);
                }
            }
        }

        /// <summary>Raised when the property ReleasedHeaderBackground value changes.</summary>
        public event IFWPropertyChangedEventHandler<Uri> ReleasedHeaderBackgroundChanged;
        /// <summary>Raises the ReleasedHeaderBackgroundChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseReleasedHeaderBackgroundChanged(Uri refOldValue, Uri refNewValue)
        { if (ReleasedHeaderBackgroundChanged != null) ReleasedHeaderBackgroundChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue)); }
        /// <summary>
        /// Callback called when the property is changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>        
        protected virtual void HandleReleasedHeaderBackgroundChanged(Uri refOldValue, Uri refNewValue)
        { }

        /// <summary>
        /// Callback during the process of a property change.
        /// It allows one to confirm the acceptance of the changes.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">The requested value</param>
        /// <returns>True to accept the changes, false to refuse</returns>        
        protected virtual bool ValidateReleasedHeaderBackgroundChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Default behaviour : only accept changes to a new value
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Gets/sets the URI for the header pressed state.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public Uri PressedHeaderBackground
        {
            get { return m_refPressedHeaderBackground; }
            set
            {
                Uri refOldValue = m_refPressedHeaderBackground;
                // The pressed-state image follows the same accept-then-notify rule; the same Uri
                // assigned again produces no events.
                if (ValidatePressedHeaderBackgroundChange(refOldValue, value))
                {
                    // Written before the callbacks, in the same order as the other image
                    // properties.
                    m_refPressedHeaderBackground = value;
                    HandlePressedHeaderBackgroundChanged(refOldValue, m_refPressedHeaderBackground);
                    NotifyPropertyChanged("PressedHeaderBackground");
                    RaisePressedHeaderBackgroundChanged(refOldValue, m_refPressedHeaderBackground);
                }
            }
        }

        /// <summary>Raised when the property PressedHeaderBackground value changes.</summary>
        public event IFWPropertyChangedEventHandler<Uri> PressedHeaderBackgroundChanged;
        /// <summary>Raises the PressedHeaderBackgroundChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaisePressedHeaderBackgroundChanged(Uri refOldValue, Uri refNewValue)
        { if (PressedHeaderBackgroundChanged != null) PressedHeaderBackgroundChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue)); }
        /// <summary>
        /// Callback called when the property is changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>        
        protected virtual void HandlePressedHeaderBackgroundChanged(Uri refOldValue, Uri refNewValue)
        { }

        /// <summary>
        /// Callback during the process of a property change.
        /// It allows one to confirm the acceptance of the changes.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">The requested value</param>
        /// <returns>True to accept the changes, false to refuse</returns>        
        protected virtual bool ValidatePressedHeaderBackgroundChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Default behaviour : only accept changes to a new value
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Gets/sets the URI for the header opened and released state.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public Uri ReleasedOpenedHeaderBackground
        {
            get { return m_refReleasedOpenedHeaderBackground; }
            set
            {
                Uri refOldValue = m_refReleasedOpenedHeaderBackground;
                // The opened-and-released image uses the same default equality rule as the other
                // Uri properties.
                if (ValidateReleasedOpenedHeaderBackgroundChange(refOldValue, value))
                {
                    // Written before the callbacks, so the handler and listeners see the new value
                    // when they read the property.
                    m_refReleasedOpenedHeaderBackground = value;
                    HandleReleasedOpenedHeaderBackgroundChanged(refOldValue, m_refReleasedOpenedHeaderBackground);
                    NotifyPropertyChanged("ReleasedOpenedHeaderBackground");
                    RaiseReleasedOpenedHeaderBackgroundChanged(refOldValue, m_refReleasedOpenedHeaderBackground);
                }
            }
        }

        /// <summary>Raised when the property ReleasedOpenedHeaderBackground value changes.</summary>
        public event IFWPropertyChangedEventHandler<Uri> ReleasedOpenedHeaderBackgroundChanged;
        /// <summary>Raises the ReleasedOpenedHeaderBackgroundChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseReleasedOpenedHeaderBackgroundChanged(Uri refOldValue, Uri refNewValue)
        { if (ReleasedOpenedHeaderBackgroundChanged != null) ReleasedOpenedHeaderBackgroundChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue)); }
        /// <summary>
        /// Callback called when the property is changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>        
        protected virtual void HandleReleasedOpenedHeaderBackgroundChanged(Uri refOldValue, Uri refNewValue)
        { }

        /// <summary>
        /// Callback during the process of a property change.
        /// It allows one to confirm the acceptance of the changes.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">The requested value</param>
        /// <returns>True to accept the changes, false to refuse</returns>        
        protected virtual bool ValidateReleasedOpenedHeaderBackgroundChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Default behaviour : only accept changes to a new value
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Gets/sets the URI for the header opened and pressed state.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public Uri PressedOpenedHeaderBackground
        {
            get { return m_refPressedOpenedHeaderBackground; }
            set
            {
                Uri refOldValue = m_refPressedOpenedHeaderBackground;
                // The opened-and-pressed image follows the same validate, store, handle, notify,
                // raise order as the other properties.
                if (ValidatePressedOpenedHeaderBackgroundChange(refOldValue, value))
                {
                    // Written before the callbacks, so the handler and listeners see the new value
                    // when they read the property.
                    m_refPressedOpenedHeaderBackground = value;
                    HandlePressedOpenedHeaderBackgroundChanged(refOldValue, m_refPressedOpenedHeaderBackground);
                    NotifyPropertyChanged("PressedOpenedHeaderBackground");
                    RaisePressedOpenedHeaderBackgroundChanged(refOldValue, m_refPressedOpenedHeaderBackground);
                }
            }
        }

        /// <summary>Raised when the property PressedOpenedHeaderBackground value changes.</summary>
        public event IFWPropertyChangedEventHandler<Uri> PressedOpenedHeaderBackgroundChanged;
        /// <summary>Raises the PressedOpenedHeaderBackgroundChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaisePressedOpenedHeaderBackgroundChanged(Uri refOldValue, Uri refNewValue)
        { if (PressedOpenedHeaderBackgroundChanged != null) PressedOpenedHeaderBackgroundChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue)); }
        /// <summary>
        /// Callback called when the property is changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>        
        protected virtual void HandlePressedOpenedHeaderBackgroundChanged(Uri refOldValue, Uri refNewValue)
        { }

        /// <summary>
        /// Callback during the process of a property change.
        /// It allows one to confirm the acceptance of the changes.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">The requested value</param>
        /// <returns>True to accept the changes, false to refuse</returns>        
        protected virtual bool ValidatePressedOpenedHeaderBackgroundChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Default behaviour : only accept changes to a new value
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Gets/sets the color for the combobox arrow.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public IFWColor ArrowColor
        {
            get { return m_refArrowColor; }
            set
            {
                IFWColor refOldValue = m_refArrowColor;
                // Whether two equal colours count as unchanged depends on how IFWColor defines !=.
                // If it has no overload, only assigning the very same instance is rejected.
                if (ValidateArrowColorChange(refOldValue, value))
                {
                    // The field starts from a fresh instance created at construction, so it is
                    // non-null until a caller assigns null.
                    m_refArrowColor = value;
                    HandleArrowColorChanged(refOldValue, m_refArrowColor);
                    // The notification name must match the property, or the combobox arrow binding
                    // will not update.
                    NotifyPropertyChanged("ArrowColor");
                    RaiseArrowColorChanged(refOldValue, m_refArrowColor);
                }
            }
        }

        /// <summary>Raised when the property ArrowColor value changes.</summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ArrowColorChanged;
        /// <summary>Raises the ArrowColorChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseArrowColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        { if (ArrowColorChanged != null) ArrowColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue)); }
        /// <summary>
        /// Callback called when the property is changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>        
        protected virtual void HandleArrowColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        { }

        /// <summary>
        /// Callback during the process of a property change.
        /// It allows one to confirm the acceptance of the changes.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">The requested value</param>
        /// <returns>True to accept the changes, false to refuse</returns>        
        protected virtual bool ValidateArrowColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // Default behaviour : only accept changes to a new value
            return refOldValue != refRequestedValue;
        }

        #endregion //Properties

        #region Fields

        /// <summary>
        /// Defaults to LeftToRight, so a widget whose Direction is never set opens in that
        /// direction. Setting LeftToRight explicitly on a fresh instance raises nothing, because
        /// the default validation sees no change.
        /// </summary>
        protected OpeningDirection m_refDirection = OpeningDirection.LeftToRight;
        protected Uri m_refTongueBackground;
        protected Uri m_refReleasedHeaderBackground;
        protected Uri m_refPressedHeaderBackground;
        protected Uri m_refReleasedOpenedHeaderBackground;
        protected Uri m_refPressedOpenedHeaderBackground;
        /// <summary>
        /// The initial arrow colour is built from an ARGB hex string whose alpha is FF, meaning
        /// fully opaque. Each view-model instance gets its own IFWColor object.
        /// </summary>
        protected IFWColor m_refArrowColor = new IFWColor("#FF000000");
        #endregion //Fields
    }
}
