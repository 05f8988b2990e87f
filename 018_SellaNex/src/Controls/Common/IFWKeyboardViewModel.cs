/*
 * Holds the state of an on-screen keyboard: its rows of key view models, its size and margin, its
 * modifier flags and its long-press and click settings, each exposed through the same setter chain
 * of Validate, Handle, NotifyPropertyChanged and a typed changed event. Setting
 * UseKeyboardLanguage or KeyboardLanguage rebuilds the layout. A JSON description from
 * IFWKeyboardLanguageHelper is turned into rows of keys in four passes (normal, shift, alt,
 * alt-shift) that share keys by row and column, and Width and Height are then recomputed. Changes
 * to Shift, Alt or CapsLock state call ManageShiftAndAltKeysActivation, which enables or disables
 * the opposite modifier when the layout has no alt-shift layer.
 */
using SellaNex.Common;
using SellaNex.Controls.Common.Enums;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using Newtonsoft.Json.Linq;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Key view models live in KeysByRows, and every other property is a flag or setting for views
    /// to bind to. The only Handle hooks with logic here are those of the Shift, Alt and CapsLock
    /// pressed flags and of the two language properties.
    /// </summary>
    public class IFWKeyboardViewModel : IFWViewModel, IIFWKeyboardSystemButtonViewModel
    {
        #region Properties

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets Languages
        /// </summary>
        [IFWComposer(Description = "Indicates the list of supported languages by this keyboard", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public IFWObservableCollection<string> Languages
        {
            get
            {
                return m_refLanguages;
            }
            set
            {
                // The old value is captured before assignment so that Handle and the event both
                // receive the two sides of the change.
                IFWObservableCollection<string> refOldValue = m_refLanguages;
                // ValidateLanguagesChange compares references. Assigning a new collection
                // therefore always counts as a change, even with identical contents, while adding
                // to the current collection in place raises nothing from this setter.
                if (ValidateLanguagesChange(refOldValue, value))
                {
                    m_refLanguages = value;

                    // Handle runs before NotifyPropertyChanged and the typed event, so an override
                    // sees the field already updated and can cascade other property changes before
                    // listeners hear of this one.
                    HandleLanguagesChanged(refOldValue, m_refLanguages);
                    NotifyPropertyChanged("Languages");
                    // The typed event comes after the plain property notification and carries both
                    // the old and the new value.
                    RaiseLanguagesChanged(refOldValue, m_refLanguages);
                }
            }
        }
        #endregion
        /// <summary>
        /// Null until the first layout rebuild. After that GenerateKeysFromJsonObject replaces it
        /// wholesale with a new collection on every rebuild.
        /// </summary>
        protected IFWObservableCollection<string> m_refLanguages;

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<string>> LanguagesChanged;

        /// <summary>
        /// Raises the event only when there is at least one subscriber, because with none the
        /// delegate is null and invoking it would throw. Every Raise method in this class follows
        /// this pattern.
        /// </summary>
        protected void RaiseLanguagesChanged(IFWObservableCollection<string> refOldValue, IFWObservableCollection<string> refNewValue)
        {
            if (LanguagesChanged != null)
            {
                LanguagesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<string>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Virtual so that a subclass can veto a change by returning false. The base rule is only
        /// that the reference differs.
        /// </summary>
        protected virtual bool ValidateLanguagesChange(IFWObservableCollection<string> refOldValue, IFWObservableCollection<string> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty hook for subclasses. It is called with the field already holding refNewValue.
        /// </summary>
        protected virtual void HandleLanguagesChanged(IFWObservableCollection<string> refOldValue, IFWObservableCollection<string> refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets KeysByRows
        /// </summary>
        [IFWComposer(Description = "Indicates the keys by rows", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public IFWKeyboardRowsCollection KeysByRows
        {
            get
            {
                return m_refKeysByRows;
            }
            // Outside code can read the rows but cannot assign this property. The constructor
            // assigns the collection once, and later rebuilds clear and refill that same instance.
            private set
            {
                IFWKeyboardRowsCollection refOldValue = m_refKeysByRows;
                if (ValidateKeysByRowsChange(refOldValue, value))
                {
                    m_refKeysByRows = value;

                    HandleKeysByRowsChanged(refOldValue, m_refKeysByRows);
                    NotifyPropertyChanged("KeysByRows");
                    RaiseKeysByRowsChanged(refOldValue, m_refKeysByRows);
                }
            }
        }
        #endregion
        /// <summary>
        /// Outer list of rows. Each row is an IFWKeysCollection of key view models, indexed by
        /// column in token order.
        /// </summary>
        protected IFWKeyboardRowsCollection m_refKeysByRows;

        public event IFWPropertyChangedEventHandler<IFWKeyboardRowsCollection> KeysByRowsChanged;

        protected void RaiseKeysByRowsChanged(IFWKeyboardRowsCollection refOldValue, IFWKeyboardRowsCollection refNewValue)
        {
            if (KeysByRowsChanged != null)
            {
                KeysByRowsChanged(this, new IFWPropertyChangedEventArgs<IFWKeyboardRowsCollection>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateKeysByRowsChange(IFWKeyboardRowsCollection refOldValue, IFWKeyboardRowsCollection refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleKeysByRowsChanged(IFWKeyboardRowsCollection refOldValue, IFWKeyboardRowsCollection refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets Width
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the width of the keyboard", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public double Width
        {
            get
            {
                return m_refWidth;
            }
            set
            {
                double refOldValue = m_refWidth;
                // ComputeKeyboardSize writes here after every successful layout rebuild, so a
                // width set by hand lasts only until the next language change.
                if (ValidateWidthChange(refOldValue, value))
                {
                    m_refWidth = value;

                    HandleWidthChanged(refOldValue, m_refWidth);
                    NotifyPropertyChanged("Width");
                    RaiseWidthChanged(refOldValue, m_refWidth);
                }
            }
        }
        #endregion
        /// <summary>
        /// Starting width, used until a layout is loaded and measured.
        /// </summary>
        protected double m_refWidth = 768;

        public event IFWPropertyChangedEventHandler<double> WidthChanged;

        protected void RaiseWidthChanged(double refOldValue, double refNewValue)
        {
            if (WidthChanged != null)
            {
                WidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateWidthChange(double refOldValue, double refRequestedValue)
        {
            // Compares through IFWMathHelper.Equal rather than ==, so that helper decides whether
            // a tiny difference counts as a change.
            return IFWMathHelper.Equal(refOldValue, refRequestedValue) == false;
        }

        protected virtual void HandleWidthChanged(double refOldValue, double refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets Height
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the height of the keyboard", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public double Height
        {
            get
            {
                return m_refHeight;
            }
            set
            {
                double refOldValue = m_refHeight;
                if (ValidateHeightChange(refOldValue, value))
                {
                    m_refHeight = value;

                    HandleHeightChanged(refOldValue, m_refHeight);
                    NotifyPropertyChanged("Height");
                    RaiseHeightChanged(refOldValue, m_refHeight);
                }
            }
        }
        #endregion
        /// <summary>
        /// Starting height, used until ComputeKeyboardSize replaces it with the summed row heights
        /// plus Margin.
        /// </summary>
        protected double m_refHeight = 330;

        public event IFWPropertyChangedEventHandler<double> HeightChanged;

        protected void RaiseHeightChanged(double refOldValue, double refNewValue)
        {
            if (HeightChanged != null)
            {
                HeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateHeightChange(double refOldValue, double refRequestedValue)
        {
            return IFWMathHelper.Equal(refOldValue, refRequestedValue) == false;
        }

        protected virtual void HandleHeightChanged(double refOldValue, double refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets Margin
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the margin of the keyboard", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public Thickness Margin
        {
            get
            {
                return m_refMargin;
            }
            set
            {
                Thickness refOldValue = m_refMargin;
                if (ValidateMarginChange(refOldValue, value))
                {
                    m_refMargin = value;

                    HandleMarginChanged(refOldValue, m_refMargin);
                    NotifyPropertyChanged("Margin");
                    RaiseMarginChanged(refOldValue, m_refMargin);
                }
            }
        }
        #endregion
        /// <summary>
        /// Uniform margin of 5 on each side. ComputeKeyboardSize adds Left plus Right to the widest
        /// row and Top plus Bottom to the stacked row heights, so rows 640 wide give a Width of
        /// 650.
        /// </summary>
        protected Thickness m_refMargin = new Thickness(5);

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
            // Thickness inequality compares all four sides, so changing any single side counts as
            // a change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// The hook is empty, so a new margin shows up in Width and Height only when the next
        /// layout rebuild calls ComputeKeyboardSize.
        /// </summary>
        protected virtual void HandleMarginChanged(Thickness refOldValue, Thickness refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets ExistsAltShiftMode
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if Alt-Shift mode exists", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool ExistsAltShiftMode
        {
            get
            {
                return m_refExistsAltShiftMode;
            }
            // FillKeysByRows assigns this on every AltShift pass. It becomes true when the layout
            // has an "alt-shift" array and false when it does not.
            private set
            {
                bool refOldValue = m_refExistsAltShiftMode;
                if (ValidateExistsAltShiftModeChange(refOldValue, value))
                {
                    m_refExistsAltShiftMode = value;

                    HandleExistsAltShiftModeChanged(refOldValue, m_refExistsAltShiftMode);
                    NotifyPropertyChanged("ExistsAltShiftMode");
                    RaiseExistsAltShiftModeChanged(refOldValue, m_refExistsAltShiftMode);
                }
            }
        }
        #endregion
        /// <summary>
        /// Starts false, so before any layout is loaded the Shift and Alt enable flags restrict
        /// each other.
        /// </summary>
        protected bool m_refExistsAltShiftMode;

        public event IFWPropertyChangedEventHandler<bool> ExistsAltShiftModeChanged;

        protected void RaiseExistsAltShiftModeChanged(bool refOldValue, bool refNewValue)
        {
            if (ExistsAltShiftModeChanged != null)
            {
                ExistsAltShiftModeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateExistsAltShiftModeChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Nothing re-runs ManageShiftAndAltKeysActivation here, so IsMajEnabled and IsAltEnabled
        /// keep the values they had when this flag changes.
        /// </summary>
        protected virtual void HandleExistsAltShiftModeChanged(bool refOldValue, bool refNewValue)
        {
        }


        /// <summary>
        /// Row index of the last shift-type key met while filling rows, with -1 meaning none. It is
        /// reset at the start of GenerateKeysFromJsonObject and read by ChangeAltKeyPosition.
        /// </summary>
        private int m_nRowIndex4ShiftKey = -1;
        /// <summary>
        /// Row index of the last Alt key met, with -1 meaning none. Both this and the shift row
        /// must be found before the alt row is padded.
        /// </summary>
        private int m_nRowIndex4AltKey = -1;

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets IsShiftPressed
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the shift button is currently pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsShiftPressed
        {
            get
            {
                return m_refIsShiftPressed;
            }
            set
            {
                bool refOldValue = m_refIsShiftPressed;
                if (ValidateIsShiftPressedChange(refOldValue, value))
                {
                    m_refIsShiftPressed = value;

                    HandleIsShiftPressedChanged(refOldValue, m_refIsShiftPressed);
                    NotifyPropertyChanged("IsShiftPressed");
                    RaiseIsShiftPressedChanged(refOldValue, m_refIsShiftPressed);
                }
            }
        }
        #endregion
        protected bool m_refIsShiftPressed;

        public event IFWPropertyChangedEventHandler<bool> IsShiftPressedChanged;

        protected void RaiseIsShiftPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsShiftPressedChanged != null)
            {
                IsShiftPressedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsShiftPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsShiftPressedChanged(bool refOldValue, bool refNewValue)
        {
            // Because Handle runs first in the setter, IsMajEnabled and IsAltEnabled raise their
            // own notifications before IsShiftPressed does.
            ManageShiftAndAltKeysActivation();
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets IsCtrlPressed
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the Ctrl Button is currently pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsCtrlPressed
        {
            get
            {
                return m_refIsCtrlPressed;
            }
            set
            {
                bool refOldValue = m_refIsCtrlPressed;
                if (ValidateIsCtrlPressedChange(refOldValue, value))
                {
                    m_refIsCtrlPressed = value;

                    HandleIsCtrlPressedChanged(refOldValue, m_refIsCtrlPressed);
                    NotifyPropertyChanged("IsCtrlPressed");
                    RaiseIsCtrlPressedChanged(refOldValue, m_refIsCtrlPressed);
                }
            }
        }
        #endregion
        protected bool m_refIsCtrlPressed;

        public event IFWPropertyChangedEventHandler<bool> IsCtrlPressedChanged;

        protected void RaiseIsCtrlPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsCtrlPressedChanged != null)
            {
                IsCtrlPressedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsCtrlPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Ctrl takes no part in the Shift/Alt exclusion, so this hook stays empty.
        /// </summary>
        protected virtual void HandleIsCtrlPressedChanged(bool refOldValue, bool refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets IsAltPressed
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the Alt Button is currently pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsAltPressed
        {
            get
            {
                return m_refIsAltPressed;
            }
            set
            {
                bool refOldValue = m_refIsAltPressed;
                if (ValidateIsAltPressedChange(refOldValue, value))
                {
                    m_refIsAltPressed = value;

                    HandleIsAltPressedChanged(refOldValue, m_refIsAltPressed);
                    NotifyPropertyChanged("IsAltPressed");
                    RaiseIsAltPressedChanged(refOldValue, m_refIsAltPressed);
                }
            }
        }
        #endregion
        protected bool m_refIsAltPressed;

        public event IFWPropertyChangedEventHandler<bool> IsAltPressedChanged;

        protected void RaiseIsAltPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsAltPressedChanged != null)
            {
                IsAltPressedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsAltPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsAltPressedChanged(bool refOldValue, bool refNewValue)
        {
            // Alt state drives IsMajEnabled. Pressing Alt turns IsMajEnabled off unless the layout
            // has an alt-shift layer.
            ManageShiftAndAltKeysActivation();
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets IsAltGrPressed
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the AltGrButton is currently pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsAltGrPressed
        {
            get
            {
                return m_refIsAltGrPressed;
            }
            set
            {
                bool refOldValue = m_refIsAltGrPressed;
                if (ValidateIsAltGrPressedChange(refOldValue, value))
                {
                    m_refIsAltGrPressed = value;

                    HandleIsAltGrPressedChanged(refOldValue, m_refIsAltGrPressed);
                    NotifyPropertyChanged("IsAltGrPressed");
                    RaiseIsAltGrPressedChanged(refOldValue, m_refIsAltGrPressed);
                }
            }
        }
        #endregion
        protected bool m_refIsAltGrPressed;

        public event IFWPropertyChangedEventHandler<bool> IsAltGrPressedChanged;

        protected void RaiseIsAltGrPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsAltGrPressedChanged != null)
            {
                IsAltGrPressedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsAltGrPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// AltGr is not considered by ManageShiftAndAltKeysActivation.
        /// </summary>
        protected virtual void HandleIsAltGrPressedChanged(bool refOldValue, bool refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets IsMajPressed
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the CapsLock Button is currently activated or not", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsMajPressed
        {
            get
            {
                return m_refIsMajPressed;
            }
            set
            {
                bool refOldValue = m_refIsMajPressed;
                if (ValidateIsMajPressedChange(refOldValue, value))
                {
                    m_refIsMajPressed = value;

                    HandleIsMajPressedChanged(refOldValue, m_refIsMajPressed);
                    NotifyPropertyChanged("IsMajPressed");
                    RaiseIsMajPressedChanged(refOldValue, m_refIsMajPressed);
                }
            }
        }
        #endregion
        protected bool m_refIsMajPressed;

        public event IFWPropertyChangedEventHandler<bool> IsMajPressedChanged;

        protected void RaiseIsMajPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsMajPressedChanged != null)
            {
                IsMajPressedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsMajPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsMajPressedChanged(bool refOldValue, bool refNewValue)
        {
            // CapsLock counts the same as Shift when IsAltEnabled is decided. With either one on
            // and no alt-shift layer, Alt is disabled.
            ManageShiftAndAltKeysActivation();
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets IsMajEnabled
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the shift key is enabled", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsMajEnabled
        {
            get
            {
                return m_refIsMajEnabled;
            }
            set
            {
                bool refOldValue = m_refIsMajEnabled;
                if (ValidateIsMajEnabledChange(refOldValue, value))
                {
                    m_refIsMajEnabled = value;

                    HandleIsMajEnabledChanged(refOldValue, m_refIsMajEnabled);
                    NotifyPropertyChanged("IsMajEnabled");
                    RaiseIsMajEnabledChanged(refOldValue, m_refIsMajEnabled);
                }
            }
        }
        #endregion
        /// <summary>
        /// Starts true, so Shift can be used before any modifier changes. After that,
        /// ManageShiftAndAltKeysActivation writes it whenever no alt-shift layer exists.
        /// </summary>
        protected bool m_refIsMajEnabled = true;

        public event IFWPropertyChangedEventHandler<bool> IsMajEnabledChanged;

        protected void RaiseIsMajEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsMajEnabledChanged != null)
            {
                IsMajEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsMajEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsMajEnabledChanged(bool refOldValue, bool refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets IsAltEnabled
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the Alt key is enabled", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsAltEnabled
        {
            get
            {
                return m_refIsAltEnabled;
            }
            set
            {
                bool refOldValue = m_refIsAltEnabled;
                if (ValidateIsAltEnabledChange(refOldValue, value))
                {
                    m_refIsAltEnabled = value;

                    HandleIsAltEnabledChanged(refOldValue, m_refIsAltEnabled);
                    NotifyPropertyChanged("IsAltEnabled");
                    RaiseIsAltEnabledChanged(refOldValue, m_refIsAltEnabled);
                }
            }
        }
        #endregion
        /// <summary>
        /// Starts true. It is written alongside IsMajEnabled by ManageShiftAndAltKeysActivation.
        /// </summary>
        protected bool m_refIsAltEnabled = true;

        public event IFWPropertyChangedEventHandler<bool> IsAltEnabledChanged;

        protected void RaiseIsAltEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsAltEnabledChanged != null)
            {
                IsAltEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsAltEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsAltEnabledChanged(bool refOldValue, bool refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets IsLongPressEnabled
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates when Long press in enabled on the Keyboard. WARNING : It is only possible when ClickMode is Equals to Press", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsLongPressEnabled
        {
            get
            {
                return m_refIsLongPressEnabled;
            }
            set
            {
                bool refOldValue = m_refIsLongPressEnabled;
                if (ValidateIsLongPressEnabledChange(refOldValue, value))
                {
                    m_refIsLongPressEnabled = value;

                    HandleIsLongPressEnabledChanged(refOldValue, m_refIsLongPressEnabled);
                    NotifyPropertyChanged("IsLongPressEnabled");
                    RaiseIsLongPressEnabledChanged(refOldValue, m_refIsLongPressEnabled);
                }
            }
        }
        #endregion
        /// <summary>
        /// Starts false, and KeyboardClickMode starts as ClickMode.Press.
        /// </summary>
        protected bool m_refIsLongPressEnabled;

        public event IFWPropertyChangedEventHandler<bool> IsLongPressEnabledChanged;

        protected void RaiseIsLongPressEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsLongPressEnabledChanged != null)
            {
                IsLongPressEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsLongPressEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsLongPressEnabledChanged(bool refOldValue, bool refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets KeyboardClickMode
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates ClickMode for all the keyboard Button", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public ClickMode KeyboardClickMode
        {
            get
            {
                return m_refKeyboardClickMode;
            }
            set
            {
                ClickMode refOldValue = m_refKeyboardClickMode;
                if (ValidateKeyboardClickModeChange(refOldValue, value))
                {
                    m_refKeyboardClickMode = value;

                    HandleKeyboardClickModeChanged(refOldValue, m_refKeyboardClickMode);
                    NotifyPropertyChanged("KeyboardClickMode");
                    RaiseKeyboardClickModeChanged(refOldValue, m_refKeyboardClickMode);
                }
            }
        }
        #endregion
        /// <summary>
        /// Starts as ClickMode.Press, one of the WPF ClickMode values applied to the keyboard's
        /// buttons.
        /// </summary>
        protected ClickMode m_refKeyboardClickMode = ClickMode.Press;

        public event IFWPropertyChangedEventHandler<ClickMode> KeyboardClickModeChanged;

        protected void RaiseKeyboardClickModeChanged(ClickMode refOldValue, ClickMode refNewValue)
        {
            if (KeyboardClickModeChanged != null)
            {
                KeyboardClickModeChanged(this, new IFWPropertyChangedEventArgs<ClickMode>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateKeyboardClickModeChange(ClickMode refOldValue, ClickMode refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleKeyboardClickModeChanged(ClickMode refOldValue, ClickMode refNewValue)
        {
        }


        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets IntervalBetweenRepeat
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the interval at which the IFWKeyboardInputButton will repeat the emission of the event press when IsLongPressEnabled is True", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public double IntervalBetweenRepeat
        {
            get
            {
                return m_refIntervalBetweenRepeat;
            }
            set
            {
                double refOldValue = m_refIntervalBetweenRepeat;
                if (ValidateIntervalBetweenRepeatChange(refOldValue, value))
                {
                    m_refIntervalBetweenRepeat = value;

                    HandleIntervalBetweenRepeatChanged(refOldValue, m_refIntervalBetweenRepeat);
                    NotifyPropertyChanged("IntervalBetweenRepeat");
                    RaiseIntervalBetweenRepeatChanged(refOldValue, m_refIntervalBetweenRepeat);
                }
            }
        }
        #endregion
        /// <summary>
        /// Starts from a static default on IFWKeyboard rather than from a literal.
        /// </summary>
        protected double m_refIntervalBetweenRepeat = IFWKeyboard.s_dDEFAULT_INTERVAL_BETWEEN_REPEAT;

        public event IFWPropertyChangedEventHandler<double> IntervalBetweenRepeatChanged;

        protected void RaiseIntervalBetweenRepeatChanged(double refOldValue, double refNewValue)
        {
            if (IntervalBetweenRepeatChanged != null)
            {
                IntervalBetweenRepeatChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIntervalBetweenRepeatChange(double refOldValue, double refRequestedValue)
        {
            // Uses IFWMathHelper.Equal, like Width and Height.
            return IFWMathHelper.Equal(refOldValue, refRequestedValue) == false;
        }

        protected virtual void HandleIntervalBetweenRepeatChanged(double refOldValue, double refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets FirstIntervalBeforeLongPress
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates in millisecond the first timer interval that will considered that there is really a long press action on an IFWKeyboardInputButton (will be taken into account only is IsLongPressEnabled equals True", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public double FirstIntervalBeforeLongPress
        {
            get
            {
                return m_refFirstIntervalBeforeLongPress;
            }
            set
            {
                double refOldValue = m_refFirstIntervalBeforeLongPress;
                if (ValidateFirstIntervalBeforeLongPressChange(refOldValue, value))
                {
                    m_refFirstIntervalBeforeLongPress = value;

                    HandleFirstIntervalBeforeLongPressChanged(refOldValue, m_refFirstIntervalBeforeLongPress);
                    NotifyPropertyChanged("FirstIntervalBeforeLongPress");
                    RaiseFirstIntervalBeforeLongPressChanged(refOldValue, m_refFirstIntervalBeforeLongPress);
                }
            }
        }
        #endregion
        protected double m_refFirstIntervalBeforeLongPress = IFWKeyboard.s_dDEFAULT_FIRST_INTERVAL_BEFORE_LONG_PRESS;

        public event IFWPropertyChangedEventHandler<double> FirstIntervalBeforeLongPressChanged;

        protected void RaiseFirstIntervalBeforeLongPressChanged(double refOldValue, double refNewValue)
        {
            if (FirstIntervalBeforeLongPressChanged != null)
            {
                FirstIntervalBeforeLongPressChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateFirstIntervalBeforeLongPressChange(double refOldValue, double refRequestedValue)
        {
            // Uses exact double inequality here, so any difference at all, however small, counts
            // as a change and raises the events.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleFirstIntervalBeforeLongPressChanged(double refOldValue, double refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets UseSystemInput
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if we use real system input for simulate keys", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool UseSystemInput
        {
            get
            {
                return m_refUseSystemInput;
            }
            set
            {
                bool refOldValue = m_refUseSystemInput;
                if (ValidateUseSystemInputChange(refOldValue, value))
                {
                    m_refUseSystemInput = value;

                    HandleUseSystemInputChanged(refOldValue, m_refUseSystemInput);
                    NotifyPropertyChanged("UseSystemInput");
                    RaiseUseSystemInputChanged(refOldValue, m_refUseSystemInput);
                }
            }
        }
        #endregion
        protected bool m_refUseSystemInput = true;

        public event IFWPropertyChangedEventHandler<bool> UseSystemInputChanged;

        protected void RaiseUseSystemInputChanged(bool refOldValue, bool refNewValue)
        {
            if (UseSystemInputChanged != null)
            {
                UseSystemInputChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateUseSystemInputChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleUseSystemInputChanged(bool refOldValue, bool refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets IsPressOnEnterEnabled
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates ...", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsPressOnEnterEnabled
        {
            get
            {
                return m_refIsPressOnEnterEnabled;
            }
            set
            {
                bool refOldValue = m_refIsPressOnEnterEnabled;
                if (ValidateIsPressOnEnterEnabledChange(refOldValue, value))
                {
                    m_refIsPressOnEnterEnabled = value;

                    HandleIsPressOnEnterEnabledChanged(refOldValue, m_refIsPressOnEnterEnabled);
                    NotifyPropertyChanged("IsPressOnEnterEnabled");
                    RaiseIsPressOnEnterEnabledChanged(refOldValue, m_refIsPressOnEnterEnabled);
                }
            }
        }
        #endregion
        protected bool m_refIsPressOnEnterEnabled;

        public event IFWPropertyChangedEventHandler<bool> IsPressOnEnterEnabledChanged;

        protected void RaiseIsPressOnEnterEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsPressOnEnterEnabledChanged != null)
            {
                IsPressOnEnterEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsPressOnEnterEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsPressOnEnterEnabledChanged(bool refOldValue, bool refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets DiacriticBuffer
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates ...", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public Char? DiacriticBuffer
        {
            get
            {
                return m_refDiacriticBuffer;
            }
            set
            {
                Char? refOldValue = m_refDiacriticBuffer;
                if (ValidateDiacriticBufferChange(refOldValue, value))
                {
                    m_refDiacriticBuffer = value;

                    HandleDiacriticBufferChanged(refOldValue, m_refDiacriticBuffer);
                    NotifyPropertyChanged("DiacriticBuffer");
                    RaiseDiacriticBufferChanged(refOldValue, m_refDiacriticBuffer);
                }
            }
        }
        #endregion
        /// <summary>
        /// Starts as null, meaning no character is held.
        /// </summary>
        protected Char? m_refDiacriticBuffer = null;

        public event IFWPropertyChangedEventHandler<Char?> DiacriticBufferChanged;

        protected void RaiseDiacriticBufferChanged(Char? refOldValue, Char? refNewValue)
        {
            if (DiacriticBufferChanged != null)
            {
                DiacriticBufferChanged(this, new IFWPropertyChangedEventArgs<Char?>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateDiacriticBufferChange(Char? refOldValue, Char? refRequestedValue)
        {
            // Uses lifted nullable comparison. Null to null is no change, null to a character or
            // back again is a change, and two characters compare by value.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleDiacriticBufferChanged(Char? refOldValue, Char? refNewValue)
        {
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets UseKeyboardLanguage
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if we use localized layout or not", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool UseKeyboardLanguage
        {
            get
            {
                return m_refUseKeyboardLanguage;
            }
            set
            {
                bool refOldValue = m_refUseKeyboardLanguage;
                if (ValidateUseKeyboardLanguageChange(refOldValue, value))
                {
                    m_refUseKeyboardLanguage = value;

                    HandleUseKeyboardLanguageChanged(refOldValue, m_refUseKeyboardLanguage);
                    NotifyPropertyChanged("UseKeyboardLanguage");
                    RaiseUseKeyboardLanguageChanged(refOldValue, m_refUseKeyboardLanguage);
                }
            }
        }
        #endregion
        /// <summary>
        /// Starts false, so the constructor's call to ChangeKeyboardLanguage returns early and no
        /// keys exist until this flag is set to true.
        /// </summary>
        protected bool m_refUseKeyboardLanguage;

        public event IFWPropertyChangedEventHandler<bool> UseKeyboardLanguageChanged;

        protected void RaiseUseKeyboardLanguageChanged(bool refOldValue, bool refNewValue)
        {
            if (UseKeyboardLanguageChanged != null)
            {
                UseKeyboardLanguageChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateUseKeyboardLanguageChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleUseKeyboardLanguageChanged(bool refOldValue, bool refNewValue)
        {
            // Rebuilds on every change, including a change to false. In that case
            // ChangeKeyboardLanguage returns at once and the existing rows stay as they were.
            ChangeKeyboardLanguage();
        }

        #region MODIFY - BindingFlag.Public - IFWKeyboard has Public binding flag
        /// <summary>
        /// Gets or sets KeyboardLanguage
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the layout of this keyboard", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public IFWKeyboardLanguage KeyboardLanguage
        {
            get
            {
                return m_refKeyboardLanguage;
            }
            set
            {
                IFWKeyboardLanguage refOldValue = m_refKeyboardLanguage;
                if (ValidateKeyboardLanguageChange(refOldValue, value))
                {
                    m_refKeyboardLanguage = value;

                    HandleKeyboardLanguageChanged(refOldValue, m_refKeyboardLanguage);
                    NotifyPropertyChanged("KeyboardLanguage");
                    RaiseKeyboardLanguageChanged(refOldValue, m_refKeyboardLanguage);
                }
            }
        }
        #endregion
        /// <summary>
        /// Passed to IFWKeyboardLanguageHelper.GetJsonObjectFromKeyboardLanguage on every rebuild
        /// to obtain the layout JSON.
        /// </summary>
        protected IFWKeyboardLanguage m_refKeyboardLanguage;

        public event IFWPropertyChangedEventHandler<IFWKeyboardLanguage> KeyboardLanguageChanged;

        protected void RaiseKeyboardLanguageChanged(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refNewValue)
        {
            if (KeyboardLanguageChanged != null)
            {
                KeyboardLanguageChanged(this, new IFWPropertyChangedEventArgs<IFWKeyboardLanguage>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateKeyboardLanguageChange(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleKeyboardLanguageChanged(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refNewValue)
        {
            // A new language only rebuilds while UseKeyboardLanguage is true. Setting the language
            // first and then the flag ends in one rebuild with the chosen language. Setting the
            // flag first rebuilds once with the previous language and then again with the new one.
            ChangeKeyboardLanguage();
        }

        #endregion


        #region Constructor

        public IFWKeyboardViewModel()
        {
            // The rows collection must exist before ChangeKeyboardLanguage, because the cleanup
            // and filling steps index into it.
            KeysByRows = new IFWKeyboardRowsCollection();

            // With UseKeyboardLanguage still false, this returns immediately and leaves the rows
            // empty.
            ChangeKeyboardLanguage();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Keeps Shift and Alt from being combined when the layout has no alt-shift layer. It is
        /// called from the Handle hooks of IsShiftPressed, IsAltPressed and IsMajPressed.
        /// </summary>
        private void ManageShiftAndAltKeysActivation()
        {
            // With an alt-shift layer the enable flags are left untouched. Without one: Shift
            // pressed and Alt not gives IsMajEnabled true and IsAltEnabled false, while Alt
            // pressed with Shift and CapsLock off gives IsMajEnabled false and IsAltEnabled true.
            if (!ExistsAltShiftMode)
            {
                IsMajEnabled = !IsAltPressed;
                IsAltEnabled = !IsShiftPressed && !IsMajPressed;
            }

        }

        /// <summary>
        /// Rebuilds the keyboard from KeyboardLanguage by checking the flag, fetching the JSON,
        /// emptying the rows, regenerating keys and remeasuring. The order matters because sizing
        /// reads the new keys' widths, heights and margins.
        /// </summary>
        private void ChangeKeyboardLanguage()
        {
            if (!UseKeyboardLanguage)
            {
                return;
            }

            JObject jsonKeyboardLanguage = IFWKeyboardLanguageHelper.GetJsonObjectFromKeyboardLanguage(KeyboardLanguage);

            // A null JSON result leaves the existing keys, Languages, Width and Height unchanged.
            if (jsonKeyboardLanguage == null)
            {
                return;
            }

            // The old keys must be gone before generation. FillKeysByRows reuses any key it finds
            // at a row and column position, so leftovers would mix the previous layout into the
            // new one.
            CleanUpKeysByRows();
            GenerateKeysFromJsonObject(jsonKeyboardLanguage);
            ComputeKeyboardSize();
        }

        /// <summary>
        /// Calls ClearDisposingItems on every row first and on the outer list last, so each row is
        /// handled while it is still reachable through KeysByRows.
        /// </summary>
        private void CleanUpKeysByRows()
        {
            for (int nI = 0; nI < KeysByRows.Count; nI++)
            {
                IFWObservableCollection<IFWAbstractKeyboardButtonViewModel> refRow = KeysByRows[nI];

                refRow.ClearDisposingItems();
            }

            KeysByRows.ClearDisposingItems();
        }

        /// <summary>
        /// Layout tokens that get no key. Each is removed from a row string as a plain substring
        /// before the split, so "q w {tab} e" becomes "q w  e".
        /// </summary>
        private static List<string> s_IGNORED_KEYS = new List<string>()
        {
            "{tab}", 
            "{t}",
            "{accept}",
            "{cancel}",
            "{meta1}",
            "{meta1:Kana}",
            "{meta2}",
            "{meta3}",
            "{meta4}",
            "{meta5}"
        };

        /// <summary>
        /// Runs once per mode. It reads that mode's array of row strings, splits each row into
        /// tokens and, by row and column, either creates a key or updates the one an earlier pass
        /// left there. Input keys receive this mode's value, and system keys receive their type and
        /// caption.
        /// </summary>
        private void FillKeysByRows(JObject jsonKeyboardLanguage, IFWKeyboardLanguageMode refKeyboardMode)
        {
            JArray jsonValues = null;
            switch (refKeyboardMode)
            {
                case IFWKeyboardLanguageMode.Shift:
                    jsonValues = (JArray)jsonKeyboardLanguage["shift"];
                    break;
                case IFWKeyboardLanguageMode.Alt:
                    jsonValues = (JArray)jsonKeyboardLanguage["alt"];
                    break;
                case IFWKeyboardLanguageMode.AltShift:
                    jsonValues = (JArray)jsonKeyboardLanguage["alt-shift"];
                    // This runs on every AltShift pass, so a layout without "alt-shift" resets the
                    // flag to false and turns the Shift/Alt exclusion back on.
                    ExistsAltShiftMode = jsonValues != null;
                    break;
                case IFWKeyboardLanguageMode.Normal:
                default:
                    // Normal and any unlisted mode both read the "normal" array.
                    jsonValues = (JArray)jsonKeyboardLanguage["normal"];
                    break;
            }

            // A missing array skips the whole mode. The JObject indexer yields null, and casting
            // null to JArray stays null, so keys then get no value for this mode.
            if (jsonValues == null)
            {
                return;
            }

            #region Parse data from json

            for (int nI = 0; nI < jsonValues.Count; nI++)
            {
                // Each array element is one keyboard row, written as space-separated tokens.
                string strRowValues = (string)jsonValues[nI];

                // remove ignored keys
                for (int nJ = 0; nJ < s_IGNORED_KEYS.Count; nJ++)
                {
                    // Every ignored token is stripped wherever it occurs in the row, including in
                    // the middle of it.
                    strRowValues = strRowValues.Replace(s_IGNORED_KEYS[nJ], "");
                }

                // TrimWhiteSpace runs after the removals and before the split on single spaces.
                // Each resulting piece becomes one key at column nJ.
                strRowValues = IFWStringHelper.TrimWhiteSpace(strRowValues);

                // String.Split always returns at least one element, even for an empty string, so
                // every row gets at least one key. ComputeKeyboardSize relies on this when it
                // reads refRow[0].
                List<string> values = strRowValues.Split(' ').ToList();

                // The normal pass creates the rows and later passes reuse them. A mode with more
                // rows than exist appends new rows at the end.
                IFWKeysCollection refRow = GetRow(nI);

                if (refRow == null)
                {
                    refRow = new IFWKeysCollection();
                    // New rows are appended, so their index matches nI only when the rows before
                    // them already exist. That holds because rows are visited in order from 0.
                    KeysByRows.Add(refRow);
                }

                for (int nJ = 0; nJ < values.Count; nJ++)
                {
                    string refValue = values[nJ];
                    // Modes line up by position: the key at (nI, nJ) left by an earlier pass is
                    // the one this token describes.
                    IFWAbstractKeyboardButtonViewModel refKey = GetKey(nI, nJ);
                    // Only a key made for an empty position is added to the row. When a key
                    // already sits there the row is left as it is, so the values set below reach
                    // the row only if that existing key has the matching view-model type.
                    bool refKeyExisted = refKey != null;
                    bool bIsSystemKey = false;

                    // Braced tokens listed here become system keys. Every other token, {empty}
                    // included, leaves bIsSystemKey false and goes to the input-key branch below.
                    switch (refValue)
                    {
                        case "{shift}":
                        case "{s}":
                        case "{shift-empty}":
                        case "{alt}":
                            {
                                bIsSystemKey = true;

                                // An existing toggle at this position is reused, and otherwise a
                                // new one is made.
                                IFWKeyboardSystemToggleButtonViewModel keyboardButton = refKey as IFWKeyboardSystemToggleButtonViewModel;
                                if (keyboardButton == null)
                                {
                                    keyboardButton = new IFWKeyboardSystemToggleButtonViewModel();
                                    refKey = keyboardButton;
                                }

                                // All three shift spellings produce the same Shift toggle.
                                // m_nRowIndex4ShiftKey ends as the row of the last one found
                                // across all rows and passes.
                                if (refValue == "{shift}" || refValue == "{shift-empty}" || refValue == "{s}")
                                {
                                    m_nRowIndex4ShiftKey = nI;
                                    keyboardButton.ButtonType = IFWKeyboardSystemKey.Shift;

                                    if (refValue == "{shift-empty}")
                                    {
                                        // HideInDefaultMode is only ever set to true here. A later
                                        // pass with a plain {shift} at the same position does not
                                        // clear it.
                                        keyboardButton.HideInDefaultMode = true;
                                    }

                                    keyboardButton.Content = "⇧";
                                }
                                else if (refValue == "{alt}")
                                {
                                    // Records the Alt row for ChangeAltKeyPosition, which pads
                                    // this row when both outer keys are Alt toggles.
                                    m_nRowIndex4AltKey = nI;
                                    keyboardButton.ButtonType = IFWKeyboardSystemKey.Alt;
                                    keyboardButton.Content = "Alt";
                                }
                            }
                            break;

                        case "{enter}":
                        case "{bksp}":
                        case "{b}":
                        case "{space}":
                            {
                                bIsSystemKey = true;

                                // Enter, backspace and space are plain system buttons rather than
                                // toggles. An existing one at this position is reused.
                                IFWKeyboardSystemButtonViewModel keyboardButton = refKey as IFWKeyboardSystemButtonViewModel;
                                if (keyboardButton == null)
                                {
                                    keyboardButton = new IFWKeyboardSystemButtonViewModel();
                                    refKey = keyboardButton;
                                }

                                if (refValue == "{enter}")
                                {
                                    keyboardButton.ButtonType = IFWKeyboardSystemKey.Return;
                                    keyboardButton.Content = "Enter";
                                }
                                else if (refValue == "{bksp}" || refValue == "{b}")
                                {
                                    keyboardButton.ButtonType = IFWKeyboardSystemKey.Backspace;
                                    keyboardButton.Content = "←";
                                }
                                else if (refValue == "{space}")
                                {
                                    keyboardButton.ButtonType = IFWKeyboardSystemKey.Space;
                                    // Space gets an empty caption.
                                    keyboardButton.Content = "";
                                }
                            }
                            break;


                        // {empty} is not a system key. The branch below turns it into an input key
                        // with an empty value, so it still takes up a column.
                        case "{empty}":
                            break;
                    }

                    if (!bIsSystemKey)
                    {
                        IFWKeyboardInputButtonViewModel keyboardInputButton = refKey as IFWKeyboardInputButtonViewModel;
                        if (keyboardInputButton == null)
                        {
                            keyboardInputButton = new IFWKeyboardInputButtonViewModel();
                            refKey = keyboardInputButton;
                        }

                        if (refValue == "{empty}")
                        {
                            refValue = "";
                        }
                        else if (refValue == "@" || refValue == "'")
                        {
                            // "@" and "'" are marked IgnoreDiacritic. The test runs before the
                            // colon suffix is stripped, so only the bare tokens match.
                            keyboardInputButton.IgnoreDiacritic = true;
                        }


                        // Text from the first colon on is dropped, so "e:x" gives "e". The length
                        // check keeps a lone ":" as its own key, since stripping would otherwise
                        // leave it empty.
                        int nColonIndex = refValue.IndexOf(":");
                        if (nColonIndex != -1 && refValue.Length > 1)
                        {
                            refValue = refValue.Substring(0, nColonIndex);
                        }

                        // The same key object collects one value per mode across the four passes.
                        switch (refKeyboardMode)
                        {
                            case IFWKeyboardLanguageMode.Shift:
                                keyboardInputButton.ShiftKeyValue = refValue;
                                break;
                            case IFWKeyboardLanguageMode.Alt:
                                keyboardInputButton.AltKeyValue = refValue;
                                break;
                            case IFWKeyboardLanguageMode.AltShift:
                                keyboardInputButton.AltShiftKeyValue = refValue;
                                break;
                            case IFWKeyboardLanguageMode.Normal:
                            default:
                                keyboardInputButton.DefaultKeyValue = refValue;
                                break;
                        }
                    }

                    if (!refKeyExisted)
                    {
                        refRow.Add(refKey);
                    }
                }


                // On the second row of the normal pass, an extra "@" input key is added at the
                // end, or just before Enter when Enter is last. With 11 tokens ending in {enter},
                // it goes in at index 10 and Enter moves to 11, so later passes meet that row's
                // keys shifted one place from there on.
                if (nI == 1 && refKeyboardMode == IFWKeyboardLanguageMode.Normal)
                {
                    // values is never empty, because Split returns at least one element.
                    string strLastValue = values[values.Count - 1];
                    int nIndex = values.Count;
                    if (strLastValue == "{enter}")
                    {
                        nIndex = values.Count - 1;
                    }
                    // The index is in range because, after cleanup, this normal-pass row was just
                    // filled with exactly values.Count keys.
                    refRow.Insert(nIndex, new IFWKeyboardInputButtonViewModel() { DefaultKeyValue = "@" });
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the key at a row and column, or null for any out-of-range index. FillKeysByRows
        /// treats null as "no key yet".
        /// </summary>
        private IFWAbstractKeyboardButtonViewModel GetKey(int rowIndex, int columnIndex)
        {
            IFWKeysCollection refRow = GetRow(rowIndex);

            if (refRow == null)
            {
                return null;
            }

            if (columnIndex < 0 || columnIndex >= refRow.Count)
            {
                return null;
            }

            return refRow.ElementAt(columnIndex);
        }

        /// <summary>
        /// Returns null for an index outside KeysByRows, which lets FillKeysByRows create the row.
        /// </summary>
        private IFWKeysCollection GetRow(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= KeysByRows.Count)
            {
                return null;
            }

            return KeysByRows.ElementAt(rowIndex);
        }

        /// <summary>
        /// Resets the tracked shift and alt rows, publishes the layout's language list, fills the
        /// four modes in order and then balances the alt row.
        /// </summary>
        private void GenerateKeysFromJsonObject(JObject jsonKeyboardLanguage)
        {
            // Reset so that a layout without shift or alt keys does not reuse row indices from the
            // previous one.
            m_nRowIndex4ShiftKey = -1;
            m_nRowIndex4AltKey = -1;

            #region Parse languages property

            var strLanguages = IFWKeyboardLanguageHelper.GetLanguagesFromJsonObject(jsonKeyboardLanguage);

            // A new collection is made on every rebuild, so the reference check in
            // ValidateLanguagesChange always sees a change and LanguagesChanged fires each time.
            Languages = new IFWObservableCollection<string>(strLanguages);


            #endregion

            #region Parse normal values property

            // Normal comes first because it creates the rows, the keys and the extra "@" that the
            // later passes find by position.
            FillKeysByRows(jsonKeyboardLanguage, IFWKeyboardLanguageMode.Normal);

            #endregion

            #region Parse shifted values property

            FillKeysByRows(jsonKeyboardLanguage, IFWKeyboardLanguageMode.Shift);

            #endregion

            #region Parse alt values property

            FillKeysByRows(jsonKeyboardLanguage, IFWKeyboardLanguageMode.Alt);

            #endregion

            #region Parse alt-shifted values property

            // AltShift comes last. This pass also sets ExistsAltShiftMode.
            FillKeysByRows(jsonKeyboardLanguage, IFWKeyboardLanguageMode.AltShift);

            #endregion

            // Runs after all passes, so both tracked rows hold their final keys.
            ChangeAltKeyPosition();
        }

        /// <summary>
        /// Widens the alt row to the shift row's width by splitting the difference across the inner
        /// margins of its outer Alt keys. With a shift row of 700 and an alt row of 600, the first
        /// key gains 50 of right margin and the last gains 50 of left margin. GetRowWidth counts
        /// exactly those two margins, so the alt row then measures 700.
        /// </summary>
        private void ChangeAltKeyPosition()
        {
            if (m_nRowIndex4ShiftKey == -1 || m_nRowIndex4AltKey == -1)
            {
                return;
            }

            double rowShiftWidth = GetRowWidth(m_nRowIndex4ShiftKey);
            double rowAltWidth = GetRowWidth(m_nRowIndex4AltKey);

            // A row already at least as wide as the shift row is left alone.
            if (rowAltWidth < rowShiftWidth)
            {
                double spaceToAdd = rowShiftWidth - rowAltWidth;
                double spaceToAddPerAltKey = spaceToAdd / 2;

                IFWKeysCollection refRow = GetRow(m_nRowIndex4AltKey);

                IFWKeyboardSystemToggleButtonViewModel firstAltKeyModel = GetKey(m_nRowIndex4AltKey, 0) as IFWKeyboardSystemToggleButtonViewModel;
                IFWKeyboardSystemToggleButtonViewModel lastAltKeyModel = GetKey(m_nRowIndex4AltKey, refRow.Count - 1) as IFWKeyboardSystemToggleButtonViewModel;

                // Padding applies only when the row both starts and ends with an Alt toggle.
                // Otherwise no margin changes.
                if (firstAltKeyModel != null && firstAltKeyModel.ButtonType == IFWKeyboardSystemKey.Alt
                    && lastAltKeyModel != null && lastAltKeyModel.ButtonType == IFWKeyboardSystemKey.Alt)
                {
                    // Thickness is a struct, so a new value is built and assigned instead of one
                    // side being edited in place.
                    firstAltKeyModel.Margin = new Thickness(
                        firstAltKeyModel.Margin.Left,
                        firstAltKeyModel.Margin.Top,
                        firstAltKeyModel.Margin.Right + spaceToAddPerAltKey,
                        firstAltKeyModel.Margin.Bottom);

                    lastAltKeyModel.Margin = new Thickness(
                        lastAltKeyModel.Margin.Left + spaceToAddPerAltKey,
                        lastAltKeyModel.Margin.Top,
                        lastAltKeyModel.Margin.Right,
                        lastAltKeyModel.Margin.Bottom);
                }
            }
        }

        /// <summary>
        /// Measures a row between the outer edges of its end keys. It adds every key width, the
        /// right margin of the first key, the left margin of the last and both margins of the keys
        /// between. Three keys 40 wide with margins of 2 give 42 + 44 + 42 = 128, and a one-key row
        /// counts only its right margin.
        /// </summary>
        private double GetRowWidth(int nRowIndex)
        {
            IFWKeysCollection refRow = GetRow(nRowIndex);

            double dComputedWidth = 0;

            for (int nI = 0; nI < refRow.Count; nI++)
            {
                IFWAbstractKeyboardButtonViewModel refLetterKey = refRow[nI];

                dComputedWidth += refLetterKey.Width;

                if (nI == 0)
                {
                    dComputedWidth += refLetterKey.Margin.Right;
                }
                else if (nI == refRow.Count - 1)
                {
                    dComputedWidth += refLetterKey.Margin.Left;
                }
                else
                {
                    dComputedWidth += refLetterKey.Margin.Left + refLetterKey.Margin.Right;
                }
            }

            return dComputedWidth;
        }

        /// <summary>
        /// Sets Width to the widest row, with all key margins, plus the keyboard's Left and Right
        /// margin. Sets Height to the sum over rows of the first key's height and vertical margins,
        /// plus the keyboard's Top and Bottom margin.
        /// </summary>
        private void ComputeKeyboardSize()
        {
            #region Computing Width

            double dMaxWidth = 0;

            for (int nRow = 0; nRow < KeysByRows.Count; nRow++)
            {
                double dComputedWidth = 0;

                IFWKeysCollection refRow = KeysByRows[nRow];

                for (int nColumn = 0; nColumn < refRow.Count; nColumn++)
                {
                    IFWAbstractKeyboardButtonViewModel refKey = refRow[nColumn];
                    // Unlike GetRowWidth, both margins of every key count here. Ten keys of 60
                    // with 2 on each side make 640.
                    dComputedWidth += refKey.Width + refKey.Margin.Left + refKey.Margin.Right;
                }

                dMaxWidth = Math.Max(dMaxWidth, dComputedWidth);
            }

            // With the default Margin, 640 becomes 640 + 5 + 5 = 650.
            dMaxWidth += Margin.Left + Margin.Right;
            #endregion

            #region Computing Height

            double dComputedHeight = 0;

            for (int nRow = 0; nRow < KeysByRows.Count; nRow++)
            {
                IFWKeysCollection refRow = KeysByRows[nRow];

                // A row's height is taken from its first key alone. FillKeysByRows gives every row
                // at least one key.
                IFWAbstractKeyboardButtonViewModel refKey = refRow[0];

                // Four rows of keys 70 high with 3 above and below give 4 × 76 = 304, plus 10 of
                // default margin for 314.
                dComputedHeight += refKey.Height + refKey.Margin.Top + refKey.Margin.Bottom;
            }

            dComputedHeight += Margin.Top + Margin.Bottom;

            #endregion

            // Assigned through the setters, so WidthChanged and HeightChanged fire whenever the
            // value differs by IFWMathHelper.Equal.
            Width = dMaxWidth;
            Height = dComputedHeight;
        }

        #endregion
    }
}
