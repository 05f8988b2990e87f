/*
 * Keeps the size and margin of an on-screen keyboard key as bindable view-model state, with keys
 * starting at 45 by 45 and a uniform margin of 5. Width, Height and Margin all run one pipeline in
 * their setters: a virtual validation decides whether to accept the value, then the field is
 * stored, a virtual handler hook runs, a property-changed notification goes out, and finally a
 * typed event carries the old and new values. Derived key view models can use the protected static
 * widths for system and space keys, and can override the validation and handler hooks.
 */
namespace SellaNex.Controls.Common
{
    using SellaNex.Attributes;
    using SellaNex.Maths;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using System.Windows;

    #region Classes

    /// <summary>
    /// Abstract base for key view models, so a concrete subclass must supply the actual key
    /// behaviour.
    /// </summary>
    public abstract class IFWAbstractKeyboardButtonViewModel : IFWViewModel
    {
        #region Members

        /// <summary>
        /// The standard width of a keyboard's key.
        /// </summary>
        protected static double s_KEY_WIDTH = 45;

        /// <summary>
        /// The standard heigth of a keyboard's key.
        /// </summary>
        protected static double s_KEY_HEIGHT = 45;

        /// <summary>
        /// The standard width of a keyboard's system key.
        /// </summary>
        protected static double s_SYSTEM_KEY_WIDTH = 100;

        /// <summary>
        /// The standard width of a keyboard's space key.
        /// </summary>
        protected static double s_SPACE_KEY_WIDTH = 405;

        /// <summary>
        /// The witdh of the key.
        /// </summary>
        protected double m_refWidth = s_KEY_WIDTH;

        /// <summary>
        /// The height of the key.
        /// </summary>
        protected double m_refHeight = s_KEY_HEIGHT;

        /// <summary>
        /// The margin arround the key.
        /// </summary>
        protected Thickness m_refMargin = new Thickness(5);
        #endregion

        #region WidthChanged

        /// <summary>
        /// Gets or sets the width of the key.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the width of this key button", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public double Width
        {
            get
            {
                return m_refWidth;
            }
            set
            {
                // The old value is captured before any change so the hook and the event can both
                // report it.
                double refOldValue = m_refWidth;
                // If validation rejects the value, the field stays unchanged and no hook,
                // notification or event fires.
                if (ValidateWidthChange(refOldValue, value))
                {
                    m_refWidth = value;
                    // The hook runs after the field holds the new value but before listeners are
                    // told, so a subclass can update dependent state first.
                    HandleWidthChanged(refOldValue, m_refWidth);
                    NotifyPropertyChanged("Width");
                    // For example, changing Width from 45 to 100 raises WidthChanged with old 45
                    // and new 100. Setting 100 again is rejected by validation and raises nothing.
                    RaiseWidthChanged(refOldValue, m_refWidth);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> WidthChanged;
        protected void RaiseWidthChanged(double refOldValue, double refNewValue)
        {
            // With no subscribers the event is null, and this check skips the invocation.
            if (WidthChanged != null)
            {
                WidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// By default, a change counts only when IFWMathHelper.Equal finds the two doubles
        /// different, so reassigning the same width is a no-op. Overrides can add range checks.
        /// </summary>
        protected virtual bool ValidateWidthChange(double refOldValue, double refRequestedValue)
        {
            return (!IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }
        /// <summary>
        /// Empty by default; override it to react to an accepted width change.
        /// </summary>
        protected virtual void HandleWidthChanged(double refOldValue, double refNewValue) { }
        #endregion

        #region HeightChanged
        /// <summary>
        /// Gets or sets the height of the key.
        /// </summary>
        [IFWComposer(Description = "Indicates the height of this key button", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public double Height
        {
            get
            {
                return m_refHeight;
            }
            set
            {
                double refOldValue = m_refHeight;
                // Follows the same validate, store, hook, notify, raise order as Width.
                if (ValidateHeightChange(refOldValue, value))
                {
                    m_refHeight = value;
                    HandleHeightChanged(refOldValue, m_refHeight);
                    NotifyPropertyChanged("Height");
                    RaiseHeightChanged(refOldValue, m_refHeight);
                }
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
        /// Same default rule as for width: values that IFWMathHelper.Equal considers equal are
        /// rejected.
        /// </summary>
        protected virtual bool ValidateHeightChange(double refOldValue, double refRequestedValue)
        {
            return (!IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }
        protected virtual void HandleHeightChanged(double refOldValue, double refNewValue) { }
        #endregion

        #region MarginChanged
        /// <summary>
        /// Gets or sets the margin around the key.
        /// </summary>
        [IFWComposer(Description = "Indicates the margin of this button", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public Thickness Margin
        {
            get
            {
                return m_refMargin;
            }
            set
            {
                Thickness refOldValue = m_refMargin;
                // Margin uses the same pipeline, with Thickness values in place of doubles.
                if (ValidateMarginChange(refOldValue, value))
                {
                    m_refMargin = value;
                    HandleMarginChanged(refOldValue, m_refMargin);
                    NotifyPropertyChanged("Margin");
                    RaiseMarginChanged(refOldValue, m_refMargin);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Thickness> MarginChanged;
        protected void RaiseMarginChanged(Thickness refOldValue, Thickness refNewValue)
        {
            if (MarginChanged != null)
            {
                MarginChanged(this, new IFWPropertyChangedEventArgs<Thickness>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateMarginChange(Thickness refOldValue, Thickness refRequestedValue)
        {
            // Thickness inequality compares all four sides, so changing any one side is accepted.
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Empty by default; it receives the accepted margin and the previous one.
        /// </summary>
        protected virtual void HandleMarginChanged(Thickness refOldValue, Thickness refNewValue) { }
        #endregion

    }
    #endregion
}
