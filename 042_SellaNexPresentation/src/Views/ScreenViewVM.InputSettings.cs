/*
 * Holds the part of the screen view model that exposes the text input keyboard settings and
 * drawing tool icon settings as composer-editable, bindable properties. Each setter here follows
 * the same pipeline. A virtual Validate method decides whether the requested value is accepted,
 * and a rejected value leaves the field untouched and raises nothing. Otherwise the backing field
 * is stored, a virtual Handle hook runs where the setter calls one, NotifyPropertyChanged
 * announces the property name to bindings, and a typed Raise method fires the matching changed
 * event with the old and new values. Subclasses change behaviour by overriding the Validate and
 * Handle methods rather than the setters.
 */
#region IFW Using directives

using SellaNex.Assets.Common;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Inputs;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;

#endregion IFW Using directives
namespace SellaNex.Presentation.Views
{
    public partial class ScreenViewVM : IFWAbstractViewVM, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView, IIFWInputHost, IIFWServicesClient
    {
        #region Properties

        #region Injected Properties

        /// <summary>
        /// Height of the drawing tool buttons, shown by the composer under Tools in the button
        /// position and size group.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates drawing tool icon height", DisplayedName = "Drawing tool icon height", Category = "Tools", SubCategory = "Tool buttons position & size", IsBrowsable = true)]
        public double DrawingToolIconHeight
        {
            get
            {
                return m_refDrawingToolIconHeight;
            }
            set
            {
                // Captured before the field is overwritten so the hook and the event can both
                // report the previous value.
                double refOldValue = m_refDrawingToolIconHeight;
                // Rejected requests stop here. For example, setting 12.0 when the height is
                // already 12.0 makes the default validator return false, so no field write, hook,
                // notification or event happens.
                if (ValidateDrawingToolIconHeightChange(refOldValue, value))
                {
                    m_refDrawingToolIconHeight = value;
                    // The hook runs after the field is stored, so reading DrawingToolIconHeight
                    // inside an override already returns the new value.
                    HandleDrawingToolIconHeightChanged(refOldValue, m_refDrawingToolIconHeight);
                    // The string must match the property name exactly for bindings to refresh.
                    NotifyPropertyChanged("DrawingToolIconHeight");
                    // Typed subscribers are raised last, after bindings were told. Going from 12.0
                    // to 16.0 delivers event args with old 12.0 and new 16.0.
                    RaiseDrawingToolIconHeightChanged(refOldValue, m_refDrawingToolIconHeight);

                }

            }
        }
        /// <summary>
        /// Horizontal centre of the text input keyboard. X and Y are validated and raised
        /// independently, so changing both fires two separate change sequences.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates center, x coordinate", DisplayedName = "Center, x coordinate", Category = "Text input keyboard", IsBrowsable = true)]
        public double InputLocationX
        {
            get
            {
                return m_refInputLocationX;
            }
            set
            {
                double refOldValue = m_refInputLocationX;
                // A request of 120 while X is 120 is dropped. A change from 120 to 150 calls the
                // hook with (120, 150), notifies "InputLocationX" and raises
                // InputLocationXChanged.
                if (ValidateInputLocationXChange(refOldValue, value))
                {
                    m_refInputLocationX = value;
                    HandleInputLocationXChanged(refOldValue, m_refInputLocationX);
                    NotifyPropertyChanged("InputLocationX");
                    RaiseInputLocationXChanged(refOldValue, m_refInputLocationX);

                }

            }
        }
        /// <summary>
        /// Vertical centre counterpart of InputLocationX, with the same validation rule and event
        /// sequence.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates center, y coordinate", DisplayedName = "Center, y coordinate", Category = "Text input keyboard", IsBrowsable = true)]
        public double InputLocationY
        {
            get
            {
                return m_refInputLocationY;
            }
            set
            {
                double refOldValue = m_refInputLocationY;
                if (ValidateInputLocationYChange(refOldValue, value))
                {
                    m_refInputLocationY = value;
                    HandleInputLocationYChanged(refOldValue, m_refInputLocationY);
                    NotifyPropertyChanged("InputLocationY");
                    RaiseInputLocationYChanged(refOldValue, m_refInputLocationY);

                }

            }
        }
        /// <summary>
        /// The composer constraint declares 0 to 10 in 0.1 steps for the editor. The default
        /// validator in the setter only checks that the new value differs from the current one.
        /// </summary>
        [IFWComposer(Description = "Indicates the scale factor for input control", DisplayedName = "Scale factor", Category = "Text input keyboard", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 10, Precision = 0.1)]
        [IFWViewModelInterfaceProperty]
        public double ScaleFactorInputControl
        {
            get
            {
                return m_refScaleFactorInputControl;
            }
            set
            {
                double refOldValue = m_refScaleFactorInputControl;
                if (ValidateScaleFactorInputControlChange(refOldValue, value))
                {
                    m_refScaleFactorInputControl = value;
                    HandleScaleFactorInputControlChanged(refOldValue, m_refScaleFactorInputControl);
                    NotifyPropertyChanged("ScaleFactorInputControl");
                    RaiseScaleFactorInputControlChanged(refOldValue, m_refScaleFactorInputControl);

                }

            }
        }
        /// <summary>
        /// Whether the keyboard may be rotated. Boolean properties compare with ==, so only a real
        /// true/false flip passes validation.
        /// </summary>
        [IFWComposer(Description = "Indicates if input control can be rotated", DisplayedName = "Allow rotate", Category = "Text input keyboard", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public bool AllowRotateInputControl
        {
            get
            {
                return m_refAllowRotateInputControl;
            }
            set
            {
                bool refOldValue = m_refAllowRotateInputControl;
                if (ValidateAllowRotateInputControlChange(refOldValue, value))
                {
                    m_refAllowRotateInputControl = value;
                    HandleAllowRotateInputControlChanged(refOldValue, m_refAllowRotateInputControl);
                    NotifyPropertyChanged("AllowRotateInputControl");
                    RaiseAllowRotateInputControlChanged(refOldValue, m_refAllowRotateInputControl);

                }

            }
        }

        /// <summary>
        /// Movement flag for the keyboard. Assigning true while it is already true triggers
        /// nothing.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if input control can be moved", DisplayedName = "Allow move", Category = "Text input keyboard", IsBrowsable = true)]
        public bool AllowMoveInputControl
        {
            get
            {
                return m_refAllowMoveInputControl;
            }
            set
            {
                bool refOldValue = m_refAllowMoveInputControl;
                if (ValidateAllowMoveInputControlChange(refOldValue, value))
                {
                    m_refAllowMoveInputControl = value;
                    HandleAllowMoveInputControlChanged(refOldValue, m_refAllowMoveInputControl);
                    NotifyPropertyChanged("AllowMoveInputControl");
                    RaiseAllowMoveInputControlChanged(refOldValue, m_refAllowMoveInputControl);

                }

            }
        }

        /// <summary>
        /// Close flag for the keyboard, with the same flip-only validation as the other two flags.
        /// </summary>
        [IFWComposer(Description = "Indicates if input control can be closed", DisplayedName = "Allow close", Category = "Text input keyboard", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public bool AllowCloseInputControl
        {
            get
            {
                return m_refAllowCloseInputControl;
            }
            set
            {
                bool refOldValue = m_refAllowCloseInputControl;
                if (ValidateAllowCloseInputControlChange(refOldValue, value))
                {
                    m_refAllowCloseInputControl = value;
                    HandleAllowCloseInputControlChanged(refOldValue, m_refAllowCloseInputControl);
                    NotifyPropertyChanged("AllowCloseInputControl");
                    RaiseAllowCloseInputControlChanged(refOldValue, m_refAllowCloseInputControl);

                }

            }
        }

        /// <summary>
        /// Background color of the keyboard, shown under the Style subgroup. Validation goes
        /// through ValidateColorChange, so a null request, or one whose text fails the color
        /// pattern, is refused and the previous color stays.
        /// </summary>
        [IFWComposer(DisplayedName = "Background color", IsBrowsable = true, Category = "Text input keyboard", SubCategory = "Style")]
        [IFWViewModelInterfaceProperty]
        public virtual IFWColor InputBackgroundColor
        {
            get
            {
                return m_refInputBackgroundColor;
            }
            set
            {
                IFWColor refOldValue = m_refInputBackgroundColor;
                if (ValidateInputBackgroundColorChange(refOldValue, value))
                {
                    m_refInputBackgroundColor = value;
                    NotifyPropertyChanged("InputBackgroundColor");
                    RaiseInputBackgroundColorChanged(refOldValue, m_refInputBackgroundColor);
                }

            }
        }

        /// <summary>
        /// Fill color for the display buttons. IsBrowsable is false and the display name and
        /// category are blank, so it is hidden from the composer browser, yet it remains a view
        /// model interface property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the display buttons fill color", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public IFWColor DisplayButtonsFillColor
        {
            get
            {
                return m_refDisplayButtonsFillColor;
            }
            set
            {
                IFWColor refOldValue = m_refDisplayButtonsFillColor;
                // Accepts the request only when the default validator's == reports the old and new
                // color as different.
                if (ValidateDisplayButtonsFillColorChange(refOldValue, value))
                {
                    m_refDisplayButtonsFillColor = value;
                    HandleDisplayButtonsFillColorChanged(refOldValue, m_refDisplayButtonsFillColor);
                    NotifyPropertyChanged("DisplayButtonsFillColor");
                    RaiseDisplayButtonsFillColorChanged(refOldValue, m_refDisplayButtonsFillColor);

                }

            }
        }
        #endregion Injected Properties

        #region Handled and Raised Events

        /// <summary>
        /// Raised when DrawingToolIconWidth property is changed.
        /// </summary> 
        public event IFWPropertyChangedEventHandler<double> DrawingToolIconWidthChanged;
        /// <summary>
        /// Raises DrawingToolIconWidthChanged with the old and new width. The null check skips the
        /// call when no handler is attached, avoiding a NullReferenceException.
        /// </summary>
        protected void RaiseDrawingToolIconWidthChanged(double refOldValue, double refNewValue)
        {
            if (DrawingToolIconWidthChanged != null)
            {
                DrawingToolIconWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The default rule accepts any width that Equal does not match to the current one.
        /// Overrides can veto further values by returning false.
        /// </summary>
        protected virtual bool ValidateDrawingToolIconWidthChange(double refOldValue, double refRequestedValue)
        {
            return !(refOldValue.Equal(refRequestedValue));



        }
        /// <summary>
        /// Empty by default. Overrides receive the previous and new width.
        /// </summary>
        protected virtual void HandleDrawingToolIconWidthChanged(double refOldValue, double refNewValue)
        {

        }

        /// <summary>
        /// Raised when DrawingToolIconHeight property is changed.
        /// </summary> 
        public event IFWPropertyChangedEventHandler<double> DrawingToolIconHeightChanged;
        /// <summary>
        /// Fires DrawingToolIconHeightChanged as the last step of the height setter, passing this
        /// as sender and an args object carrying both values.
        /// </summary>
        protected void RaiseDrawingToolIconHeightChanged(double refOldValue, double refNewValue)
        {
            if (DrawingToolIconHeightChanged != null)
            {
                DrawingToolIconHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Returning false vetoes the whole assignment. The default vetoes only values that Equal
        /// matches to the current height.
        /// </summary>
        protected virtual bool ValidateDrawingToolIconHeightChange(double refOldValue, double refRequestedValue)
        {
            return !(refOldValue.Equal(refRequestedValue));



        }
        /// <summary>
        /// Empty extension point, invoked by the height setter between storing the field and
        /// calling NotifyPropertyChanged.
        /// </summary>
        protected virtual void HandleDrawingToolIconHeightChanged(double refOldValue, double refNewValue)
        {

        }

        /// <summary>
        /// Raised when InputLocationX property is changed.
        /// </summary> 
        public event IFWPropertyChangedEventHandler<double> InputLocationXChanged;
        /// <summary>
        /// Private, unlike most raisers here, so subclasses can override X validation and handling
        /// but cannot fire InputLocationXChanged themselves.
        /// </summary>
        private void RaiseInputLocationXChanged(double refOldValue, double refNewValue)
        {
            if (InputLocationXChanged != null)
            {
                InputLocationXChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The default acceptance rule for X: the new coordinate must not be Equal to the old one.
        /// </summary>
        protected virtual bool ValidateInputLocationXChange(double refOldValue, double refRequestedValue)
        {
            return !(refOldValue.Equal(refRequestedValue));



        }
        /// <summary>
        /// Runs after the field already holds refNewValue and before bindings are notified.
        /// </summary>
        protected virtual void HandleInputLocationXChanged(double refOldValue, double refNewValue)
        {

        }

        /// <summary>
        /// Raised when InputLocationY property is changed.
        /// </summary> 
        public event IFWPropertyChangedEventHandler<double> InputLocationYChanged;
        /// <summary>
        /// Also private, so InputLocationYChanged is raised only from the Y setter.
        /// </summary>
        private void RaiseInputLocationYChanged(double refOldValue, double refNewValue)
        {
            if (InputLocationYChanged != null)
            {
                InputLocationYChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Same default as for X: an unchanged Y is refused.
        /// </summary>
        protected virtual bool ValidateInputLocationYChange(double refOldValue, double refRequestedValue)
        {
            return !(refOldValue.Equal(refRequestedValue));



        }
        /// <summary>
        /// Empty hook for Y, called with the field already updated.
        /// </summary>
        protected virtual void HandleInputLocationYChanged(double refOldValue, double refNewValue)
        {

        }

        /// <summary>
        /// Raised when ScaleFactorInputControl property is changed.
        /// </summary> 
        public event IFWPropertyChangedEventHandler<double> ScaleFactorInputControlChanged;
        /// <summary>
        /// Raises ScaleFactorInputControlChanged. Subscribers receive the old and new scale, for
        /// example 1.0 and 1.5.
        /// </summary>
        protected void RaiseScaleFactorInputControlChanged(double refOldValue, double refNewValue)
        {
            if (ScaleFactorInputControlChanged != null)
            {
                ScaleFactorInputControlChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The place to enforce range limits. Returning false leaves the scale as it was and
        /// suppresses all notifications.
        /// </summary>
        protected virtual bool ValidateScaleFactorInputControlChange(double refOldValue, double refRequestedValue)
        {
            return !(refOldValue.Equal(refRequestedValue));



        }
        /// <summary>
        /// Empty hook, called after the scale field is stored.
        /// </summary>
        protected virtual void HandleScaleFactorInputControlChanged(double refOldValue, double refNewValue)
        {

        }

        /// <summary>
        /// Raised when AllowRotateInputControl property is changed.
        /// </summary> 
        public event IFWPropertyChangedEventHandler<bool> AllowRotateInputControlChanged;
        /// <summary>
        /// Passes the rotate flag's previous and new state in the event args.
        /// </summary>
        protected void RaiseAllowRotateInputControlChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowRotateInputControlChanged != null)
            {
                AllowRotateInputControlChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAllowRotateInputControlChange(bool refOldValue, bool refRequestedValue)
        {
            // For booleans the rule reduces to a flip test. (false, true) and (true, false) pass;
            // (true, true) and (false, false) are refused.
            return !(refOldValue == refRequestedValue);



        }
        protected virtual void HandleAllowRotateInputControlChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Raised when AllowMoveInputControl property is changed.
        /// </summary> 
        public event IFWPropertyChangedEventHandler<bool> AllowMoveInputControlChanged;
        /// <summary>
        /// Passes the move flag's previous and new state to subscribers.
        /// </summary>
        protected void RaiseAllowMoveInputControlChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowMoveInputControlChanged != null)
            {
                AllowMoveInputControlChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Same flip-only default as the rotate flag.
        /// </summary>
        protected virtual bool ValidateAllowMoveInputControlChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);



        }
        protected virtual void HandleAllowMoveInputControlChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Raised when AllowCloseInputControl property is changed.
        /// </summary> 
        public event IFWPropertyChangedEventHandler<bool> AllowCloseInputControlChanged;
        /// <summary>
        /// Passes the close flag's previous and new state to subscribers.
        /// </summary>
        protected void RaiseAllowCloseInputControlChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowCloseInputControlChanged != null)
            {
                AllowCloseInputControlChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Same flip-only default as the other flags.
        /// </summary>
        protected virtual bool ValidateAllowCloseInputControlChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);



        }
        protected virtual void HandleAllowCloseInputControlChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Raised when InputBackgroundColor property is changed.
        /// </summary> 
        public event IFWPropertyChangedEventHandler<IFWColor> InputBackgroundColorChanged;
        /// <summary>
        /// Fired after bindings are notified of a background color change that passed validation.
        /// </summary>
        protected void RaiseInputBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (InputBackgroundColorChanged != null)
            {
                InputBackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Delegates to the shared color check, passing "Background color" so any warning names the
        /// property in readable terms.
        /// </summary>
        protected virtual bool ValidateInputBackgroundColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return ValidateColorChange(refOldValue, refRequestedValue, "Background color");



        }
        /// <summary>
        /// Shared color validator usable by any color property. It returns false for a null request
        /// without logging. It returns false with a logged warning when the color's string form
        /// does not match IFWColor.ColorRegex. Otherwise it returns true.
        /// </summary>
        protected bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue, string strPropertyName)
        {
            // Null is checked first so ToString below is never called on a null color.
            if (refRequestedValue == null)
            {
                return false;
            }

            else if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                // The warning is written through the logger helper with this view model's
                // ServicesLocator and is prefixed with the caller-supplied name.
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, strPropertyName + " is not within the interval [#00000000, #FFFFFFFF]");
                return false;
            }


            // Reaching here means the request is non-null and its text matches the color pattern.
            return true;

        }

        /// <summary>
        /// Raised when DisplayButtonsFillColor property is changed.
        /// </summary> 
        public event IFWPropertyChangedEventHandler<IFWColor> DisplayButtonsFillColorChanged;
        /// <summary>
        /// Raises DisplayButtonsFillColorChanged after the fill color setter has stored the value
        /// and notified bindings.
        /// </summary>
        protected void RaiseDisplayButtonsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (DisplayButtonsFillColorChanged != null)
            {
                DisplayButtonsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateDisplayButtonsFillColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // Whether two separate color objects with equal components count as the same depends
            // on how IFWColor defines ==.
            return !(refOldValue == refRequestedValue);



        }
        /// <summary>
        /// Empty hook, run by the fill color setter between storing the new color and calling
        /// NotifyPropertyChanged.
        /// </summary>
        protected virtual void HandleDisplayButtonsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {

        }
        #endregion Handled and Raised Events
        #endregion Properties
    }
}
