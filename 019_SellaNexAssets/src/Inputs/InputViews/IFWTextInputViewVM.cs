namespace SellaNex.Assets.Inputs.InputViews
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using SellaNex.Attributes;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.AssetViews;
    using SellaNex.Assets.Inputs.Commands;
    using SellaNex.Assets.Inputs.Contracts;
    using SellaNex.Assets.Inputs.EventArgs;
    using SellaNex.Common;
    using SellaNex.Events;
    using SellaNex.Helpers;
    using SellaNex.Maths;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using SellaNex.ServicesLocator.Interfaces.Timers;

    /// <summary>
    /// This class is to build a text input asset, a input based on keyboard
    /// </summary>    
    [IFWAssetViewDefinition(Name = "Text input", ContractType = typeof(IIFWTextInputRequestorActivityContract))]
    [IFWComposer(DisplayedName = "Text Input", IsBrowsable = true)]
    public class IFWTextInputViewVM : IFWAssetViewVM<IIFWTextInputRequestorActivityContract>, IIFWInputRequestor
    {
        #region constants

        /// <summary>
        /// Bounds shared by FontSize and InstructionFontSize, used both in composer range
        /// attributes and in the setters' validation.
        /// </summary>
        private const int c_FONTSIZE_MINIMUM = 1;
        private const int c_FONTSIZE_MAXIMUM = 1638;
        /// <summary>
        /// Bounds shared by BorderThickness and EditionBorderThickness, enforced in both
        /// validators.
        /// </summary>
        private const double c_BORDER_THICKNESS_MINIMUM = 0.0;
        private const double c_BORDER_THICKNESS_MAXIMUM = 10.0;
        #endregion

        #region members

        /// <summary>
        /// Process again text input command handle to true if text input is updating text display else false (to allow
        /// text manipulation like AutoCompleter dealing with lowercase and uppercase, or with character input input
        /// like numbers
        /// </summary>
        protected bool m_bInternalChangeTextToDisplay;

        /// <summary>
        /// Timer to know elapsed time displaying replacement char
        /// </summary>
        protected IIFWTimer m_refPasswordReplacementCharTimer;
        #endregion

        #region IsInEdition
        /// <summary>
        /// Changed only through StartEdition and StopEdition inside this class; those methods also
        /// raise the request, release and editing events.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposer(Description = "Indicates whether the text is being edited",
            DisplayedName = "IsInEdition", Category = " ", IsBrowsable = false)]
        public bool IsInEdition
        {
            get
            {
                return this.m_refIsInEdition;
            }

            set
            {
                bool refOldValue = this.m_refIsInEdition;
                // Every property in this class follows the same order: validate against the old
                // value, store the field, run the Handle hook, raise PropertyChanged, then raise
                // the typed event. Hooks therefore read the new value through the property.
                if (this.ValidateIsInEditionChange(refOldValue, value))
                {
                    this.m_refIsInEdition = value;
                    this.HandleIsInEditionChanged(refOldValue, this.m_refIsInEdition);
                    this.NotifyPropertyChanged("IsInEdition");
                    this.RaiseIsInEditionChanged(refOldValue, this.m_refIsInEdition);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="IsInEdition"/>
        /// </summary>
        protected bool m_refIsInEdition;

        /// <summary>
        /// Raised when <see cref="IsInEdition"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsInEditionChanged;

        /// <summary>
        /// Raises the <see cref="IsInEditionChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseIsInEditionChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsInEditionChanged != null)
            {
                this.IsInEditionChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="IsInEdition"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateIsInEditionChange(bool refOldValue, bool refRequestedValue)
        {
            // Only real changes pass, so setting the same value raises no events.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="IsInEdition"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleIsInEditionChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region Keyboard
        /// <summary>
        /// Layout requested from the input system. Any value other than UNDEFINED also sets
        /// ForceKeyboard.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposer(Description = "Type of keyboard",
            DisplayedName = "Keyboard layout", Category = "Characters", IsBrowsable = true)]
        public IFWKeyboardType Keyboard
        {
            get
            {
                return this.m_refKeyboard;
            }

            set
            {
                IFWKeyboardType refOldValue = this.m_refKeyboard;
                if (this.ValidateKeyboardChange(refOldValue, value))
                {
                    this.m_refKeyboard = value;
                    this.HandleKeyboardChanged(refOldValue, this.m_refKeyboard);
                    this.NotifyPropertyChanged("Keyboard");
                    this.RaiseKeyboardChanged(refOldValue, this.m_refKeyboard);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="Keyboard"/>
        /// </summary>
        protected IFWKeyboardType m_refKeyboard;

        /// <summary>
        /// Raised when <see cref="Keyboard"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWKeyboardType> KeyboardChanged;

        /// <summary>
        /// Raises the <see cref="KeyboardChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseKeyboardChanged(IFWKeyboardType refOldValue, IFWKeyboardType refNewValue)
        {
            if (this.KeyboardChanged != null)
            {
                this.KeyboardChanged(this, new IFWPropertyChangedEventArgs<IFWKeyboardType>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="Keyboard"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateKeyboardChange(IFWKeyboardType refOldValue, IFWKeyboardType refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="Keyboard"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleKeyboardChanged(IFWKeyboardType refOldValue, IFWKeyboardType refNewValue)
        {
            // Choosing any concrete keyboard switches ForceKeyboard on. Setting UNDEFINED directly
            // leaves ForceKeyboard as it is.
            if (refNewValue != IFWKeyboardType.UNDEFINED)
            {
                // No endless loop: the Keyboard field is already stored before this handler runs,
                // and ForceKeyboard's handler only writes Keyboard when it is UNDEFINED or must
                // become UNDEFINED, so the equality checks stop the recursion.
                this.ForceKeyboard = true;
            }

            // Every keyboard change re-sends the input request, so an open keyboard can switch
            // layout.
            this.NotifyInputRequest();
        }
        #endregion

        #region ForceKeyboard
        /// <summary>
        /// Works as a pair with Keyboard: on means a layout is chosen, off means Keyboard is
        /// UNDEFINED.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposer(Description = "Indicates if we force Keyboard, look Keyboard property",
            DisplayedName = "Specify keyboard layout", Category = "Characters",  IsBrowsable = true)]
        public bool ForceKeyboard
        {
            get
            {
                return this.m_refForceKeyboard;
            }

            set
            {
                bool refOldValue = this.m_refForceKeyboard;
                if (this.ValidateForceKeyboardChange(refOldValue, value))
                {
                    this.m_refForceKeyboard = value;
                    this.HandleForceKeyboardChanged(refOldValue, this.m_refForceKeyboard);
                    this.NotifyPropertyChanged("ForceKeyboard");
                    this.RaiseForceKeyboardChanged(refOldValue, this.m_refForceKeyboard);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="ForceKeyboard"/>
        /// </summary>
        protected bool m_refForceKeyboard;

        /// <summary>
        /// Raised when <see cref="ForceKeyboard"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ForceKeyboardChanged;

        /// <summary>
        /// Raises the <see cref="ForceKeyboardChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseForceKeyboardChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ForceKeyboardChanged != null)
            {
                this.ForceKeyboardChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="ForceKeyboard"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateForceKeyboardChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="ForceKeyboard"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleForceKeyboardChanged(bool refOldValue, bool refNewValue)
        {
            // Turning forcing on with no layout chosen falls back to ALPHANUMERIC. An existing
            // layout is kept.
            if (refNewValue)
            {
                if (this.Keyboard == IFWKeyboardType.UNDEFINED)
                {
                    // Assigning here runs HandleKeyboardChanged. That tries to set ForceKeyboard
                    // to true, which already holds, so the call is rejected.
                    this.Keyboard = IFWKeyboardType.ALPHANUMERIC;
                }
            }
            else
            {
                // Turning forcing off always clears the layout, and clearing it also re-sends the
                // input request.
                this.Keyboard = IFWKeyboardType.UNDEFINED;
            }
        }
        #endregion

        #region KeyboardLanguage
        [IFWComposer(Description = "Indicates the language for the associated keyboard",
            DisplayedName = " ", Category = " ", IsBrowsable = false),]
        [IFWViewModelInterfaceProperty]
        public IFWKeyboardLanguage KeyboardLanguage
        {
            get
            {
                return this.m_refKeyboardLanguage;
            }

            set
            {
                IFWKeyboardLanguage refOldValue = this.m_refKeyboardLanguage;
                if (this.ValidateKeyboardLanguageChange(refOldValue, value))
                {
                    this.m_refKeyboardLanguage = value;
                    this.HandleKeyboardLanguageChanged(refOldValue, this.m_refKeyboardLanguage);
                    this.NotifyPropertyChanged("KeyboardLanguage");
                    this.RaiseKeyboardLanguageChanged(refOldValue, this.m_refKeyboardLanguage);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="KeyboardLanguage"/>
        /// </summary>
        protected IFWKeyboardLanguage m_refKeyboardLanguage;

        /// <summary>
        /// Raised when <see cref="KeyboardLanguage"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWKeyboardLanguage> KeyboardLanguageChanged;

        /// <summary>
        /// Raises the <see cref="KeyboardLanguageChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseKeyboardLanguageChanged(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refNewValue)
        {
            if (this.KeyboardLanguageChanged != null)
            {
                this.KeyboardLanguageChanged(this, new IFWPropertyChangedEventArgs<IFWKeyboardLanguage>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="KeyboardLanguage"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateKeyboardLanguageChange(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="KeyboardLanguage"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleKeyboardLanguageChanged(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refNewValue)
        {
            // A language change re-sends the input request so the keyboard language follows.
            this.NotifyInputRequest();
        }
        #endregion

        #region FlowDirection
        [IFWComposer(Description = "Indicates the flow direction for this input",
            DisplayedName = " ", Category = " ", IsBrowsable = false),]
        [IFWViewModelInterfaceProperty]
        public IFWFlowDirection FlowDirection
        {
            get
            {
                return this.m_refFlowDirection;
            }

            set
            {
                IFWFlowDirection refOldValue = this.m_refFlowDirection;
                if (this.ValidateFlowDirectionChange(refOldValue, value))
                {
                    this.m_refFlowDirection = value;
                    this.HandleFlowDirectionChanged(refOldValue, this.m_refFlowDirection);
                    this.NotifyPropertyChanged("FlowDirection");
                    this.RaiseFlowDirectionChanged(refOldValue, this.m_refFlowDirection);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="FlowDirection"/>
        /// </summary>
        protected IFWFlowDirection m_refFlowDirection;

        /// <summary>
        /// Raised when <see cref="FlowDirection"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWFlowDirection> FlowDirectionChanged;

        /// <summary>
        /// Raises the <see cref="FlowDirectionChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseFlowDirectionChanged(IFWFlowDirection refOldValue, IFWFlowDirection refNewValue)
        {
            if (this.FlowDirectionChanged != null)
            {
                this.FlowDirectionChanged(this, new IFWPropertyChangedEventArgs<IFWFlowDirection>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="FlowDirection"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateFlowDirectionChange(IFWFlowDirection refOldValue, IFWFlowDirection refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="FlowDirection"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleFlowDirectionChanged(IFWFlowDirection refOldValue, IFWFlowDirection refNewValue)
        {
        }
        #endregion

        #region FontSize

        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = c_FONTSIZE_MINIMUM, Max = c_FONTSIZE_MAXIMUM, Precision=1)]
        [IFWComposer(DisplayedName = "Font size", IsBrowsable = true, Category = "Text Input")]
        public int FontSize
        {
            get
            {
                return this.m_refFontSize;
            }

            set
            {
                var refOldValue = this.m_refFontSize;
                if (this.ValidateFontSizeChange(refOldValue, value))
                {
                    this.m_refFontSize = value;
                    this.NotifyPropertyChanged("FontSize");
                    this.RaiseFontSizeChanged(refOldValue, this.m_refFontSize);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="FontSize"/>
        /// </summary>
        protected int m_refFontSize = 18;

        /// <summary>
        /// Raised when <see cref="FontSize"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> FontSizeChanged;

        /// <summary>
        /// Raises the <see cref="FontSizeChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseFontSizeChanged(int refOldValue, int refNewValue)
        {
            if (this.FontSizeChanged != null)
            {
                this.FontSizeChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="FontSize"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateFontSizeChange(double refOldValue, double refRequestedValue)
        {
            // The int value is widened to double. Values outside [1, 1638] are logged as errors
            // and rejected, and the old size is kept. Example: 0 or 2000 leaves FontSize
            // unchanged.
            if (refRequestedValue < c_FONTSIZE_MINIMUM || refRequestedValue > c_FONTSIZE_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Font size is not within the interval [" + c_FONTSIZE_MINIMUM + "," + c_FONTSIZE_MAXIMUM + "]", IFWLogPriority.High);
            }

            // No equality check is made here, so setting the current size again still raises
            // PropertyChanged and FontSizeChanged.
            return refRequestedValue >= c_FONTSIZE_MINIMUM && refRequestedValue <= c_FONTSIZE_MAXIMUM;
        }
        #endregion

        #region FontColor
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Font color", IsBrowsable = true, Category = "Text Input")]
        public IFWColor FontColor
        {
            get
            {
                return this.m_refFontColor;
            }

            set
            {
                IFWColor refOldValue = this.m_refFontColor;
                if (this.m_refFontColor != value)
                {
                    this.m_refFontColor = value;

                    if (this.ValidateFontColorChange(refOldValue, value))
                    {
                        this.NotifyPropertyChanged("FontColor");
                        this.RaiseFontColorChanged(refOldValue, this.m_refFontColor);
                    }
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="FontColor"/>
        /// </summary>
        protected IFWColor m_refFontColor = new IFWColor("#FFFFFFFF");

        /// <summary>
        /// Raised when <see cref="FontColor"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> FontColorChanged;

        /// <summary>
        /// Raises the <see cref="FontColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseFontColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.FontColorChanged != null)
            {
                this.FontColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="FontColor"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateFontColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // Format-only validation through ValidateColorChange.
            return this.ValidateColorChange(refOldValue, refRequestedValue, "Font color");
        }
        #endregion

        #region Font
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the font of the text input",
            DisplayedName = "Font", Category = "Text", IsBrowsable = true)]
        public IFWTypeface Font
        {
            get
            {
                return this.m_refFont;
            }

            set
            {
                IFWTypeface refOldValue = this.m_refFont;
                if (this.ValidateFontChange(refOldValue, value))
                {
                    this.m_refFont = value;
                    this.HandleFontChanged(refOldValue, this.m_refFont);
                    this.NotifyPropertyChanged("Font");
                    this.RaiseFontChanged(refOldValue, this.m_refFont);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="Font"/>
        /// </summary>
        protected IFWTypeface m_refFont = IFWFontHelper.DefaultTypeface;

        /// <summary>
        /// Raised when <see cref="Font"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWTypeface> FontChanged;

        /// <summary>
        /// Raises the <see cref="FontChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            if (this.FontChanged != null)
            {
                this.FontChanged(this, new IFWPropertyChangedEventArgs<IFWTypeface>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="Font"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateFontChange(IFWTypeface refOldValue, IFWTypeface refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="Font"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            // The typeface's own weight and style feed both computed values, so both are refreshed
            // together.
            this.ComputeFontWeight();
            this.ComputeFontStyle();
        }
        #endregion

        #region ResultingFontWeight
        /// <summary>
        /// Derived from Font and Bold; it is set only through ComputeFontWeight, never by callers.
        /// </summary>
        public FontWeight ResultingFontWeight
        {
            get
            {
                return this.m_refResultingFontWeight;
            }

            protected set
            {
                FontWeight refOldValue = this.m_refResultingFontWeight;
                if (this.ValidateResultingFontWeightChange(refOldValue, value))
                {
                    this.m_refResultingFontWeight = value;
                    this.HandleResultingFontWeightChanged(refOldValue, this.m_refResultingFontWeight);
                    this.NotifyPropertyChanged("ResultingFontWeight");
                    this.RaiseResultingFontWeightChanged(refOldValue, this.m_refResultingFontWeight);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="ResultingFontWeight"/>
        /// </summary>
        protected FontWeight m_refResultingFontWeight = FontWeights.Normal;

        /// <summary>
        /// Raised when <see cref="ResultingFontWeight"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<FontWeight> ResultingFontWeightChanged;

        /// <summary>
        /// Raises the <see cref="ResultingFontWeightChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseResultingFontWeightChanged(FontWeight refOldValue, FontWeight refNewValue)
        {
            if (this.ResultingFontWeightChanged != null)
            {
                this.ResultingFontWeightChanged(this, new IFWPropertyChangedEventArgs<FontWeight>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="ResultingFontWeight"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateResultingFontWeightChange(FontWeight refOldValue, FontWeight refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="ResultingFontWeight"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleResultingFontWeightChanged(FontWeight refOldValue, FontWeight refNewValue)
        {
        }
        #endregion

        #region ResultingFontStyle
        /// <summary>
        /// Derived from Font and Italic; it is set only through ComputeFontStyle.
        /// </summary>
        public FontStyle ResultingFontStyle
        {
            get
            {
                return this.m_refResultingFontStyle;
            }

            protected set
            {
                FontStyle refOldValue = this.m_refResultingFontStyle;
                if (this.ValidateResultingFontStyleChange(refOldValue, value))
                {
                    this.m_refResultingFontStyle = value;
                    this.HandleResultingFontStyleChanged(refOldValue, this.m_refResultingFontStyle);
                    this.NotifyPropertyChanged("ResultingFontStyle");
                    this.RaiseResultingFontStyleChanged(refOldValue, this.m_refResultingFontStyle);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="ResultingFontStyle"/>
        /// </summary>
        protected FontStyle m_refResultingFontStyle = FontStyles.Normal;

        /// <summary>
        /// Raised when <see cref="ResultingFontStyle"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<FontStyle> ResultingFontStyleChanged;

        /// <summary>
        /// Raises the <see cref="ResultingFontStyleChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseResultingFontStyleChanged(FontStyle refOldValue, FontStyle refNewValue)
        {
            if (this.ResultingFontStyleChanged != null)
            {
                this.ResultingFontStyleChanged(this, new IFWPropertyChangedEventArgs<FontStyle>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="ResultingFontStyle"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateResultingFontStyleChange(FontStyle refOldValue, FontStyle refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="ResultingFontStyle"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleResultingFontStyleChanged(FontStyle refOldValue, FontStyle refNewValue)
        {
        }
        #endregion

        #region Bold

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Bold", Category = "Text", IsBrowsable = true)]
        public bool Bold
        {
            get
            {
                return this.m_refBold;
            }

            set
            {
                bool refOldValue = this.m_refBold;
                if (this.ValidateBoldChange(refOldValue, value))
                {
                    this.m_refBold = value;
                    this.HandleBoldChanged(refOldValue, this.m_refBold);
                    this.NotifyPropertyChanged("Bold");
                    this.RaiseBoldChanged(refOldValue, this.m_refBold);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="Bold"/>
        /// </summary>
        protected bool m_refBold;

        /// <summary>
        /// Raised when <see cref="Bold"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> BoldChanged;

        /// <summary>
        /// Raises the <see cref="BoldChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseBoldChanged(bool refOldValue, bool refNewValue)
        {
            if (this.BoldChanged != null)
            {
                this.BoldChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="Bold"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateBoldChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="Bold"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleBoldChanged(bool refOldValue, bool refNewValue)
        {
            // Only the weight depends on Bold.
            this.ComputeFontWeight();
        }
        #endregion

        #region Italic
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Italic", Category = "Text", IsBrowsable = true)]
        public bool Italic
        {
            get
            {
                return this.m_refItalic;
            }

            set
            {
                bool refOldValue = this.m_refItalic;
                if (this.ValidateItalicChange(refOldValue, value))
                {
                    this.m_refItalic = value;
                    this.HandleItalicChanged(refOldValue, this.m_refItalic);
                    this.NotifyPropertyChanged("Italic");
                    this.RaiseItalicChanged(refOldValue, this.m_refItalic);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="Italic"/>
        /// </summary>
        protected bool m_refItalic;

        /// <summary>
        /// Raised when <see cref="Italic"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ItalicChanged;

        /// <summary>
        /// Raises the <see cref="ItalicChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseItalicChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ItalicChanged != null)
            {
                this.ItalicChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="Italic"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateItalicChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="Italic"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleItalicChanged(bool refOldValue, bool refNewValue)
        {
            // Only the style depends on Italic.
            this.ComputeFontStyle();
        }
        #endregion

        #region Underline

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Under line", IsBrowsable = false, Category = "Text Input")]
        public bool Underline
        {
            get
            {
                return this.m_refUnderline;
            }

            set
            {
                bool refOldValue = this.m_refUnderline;
                if (this.m_refUnderline != value)
                {
                    this.m_refUnderline = value;
                    this.NotifyPropertyChanged("Underline");
                    this.RaiseUnderlineChanged(refOldValue, this.m_refUnderline);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="Underline"/>
        /// </summary>
        protected bool m_refUnderline;

        /// <summary>
        /// Raised when <see cref="Underline"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> UnderlineChanged;

        /// <summary>
        /// Raises the <see cref="UnderlineChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseUnderlineChanged(bool refOldValue, bool refNewValue)
        {
            if (this.UnderlineChanged != null)
            {
                this.UnderlineChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region LineWrap

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Line wrap", IsBrowsable = true, Category = "Text Input")]
        public bool LineWrap
        {
            get
            {
                return this.m_refLineWrap;
            }

            set
            {
                bool refOldValue = this.m_refLineWrap;
                if (this.m_refLineWrap != value)
                {
                    this.m_refLineWrap = value;
                    this.NotifyPropertyChanged("LineWrap");
                    this.RaiseLineWrapChanged(refOldValue, this.m_refLineWrap);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="LineWrap"/>
        /// </summary>
        protected bool m_refLineWrap;

        /// <summary>
        /// Raised when <see cref="LineWrap"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> LineWrapChanged;

        /// <summary>
        /// Raises the <see cref="LineWrapChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseLineWrapChanged(bool refOldValue, bool refNewValue)
        {
            if (this.LineWrapChanged != null)
            {
                this.LineWrapChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region TextAlignment
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Horizontal alignment", IsBrowsable = true, Category = "Text Input")]
        public IFWTextAlignment TextAlignment
        {
            get
            {
                return this.m_refTextAlignment;
            }

            set
            {
                IFWTextAlignment refOldValue = this.m_refTextAlignment;
                if (this.ValidateTextAlignmentChange(refOldValue, value))
                {
                    this.m_refTextAlignment = value;
                    this.HandleTextAlignmentChanged(refOldValue, this.m_refTextAlignment);
                    this.NotifyPropertyChanged("TextAlignment");
                    this.RaiseTextAlignmentChanged(refOldValue, this.m_refTextAlignment);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="TextAlignment"/>
        /// </summary>
        protected IFWTextAlignment m_refTextAlignment;

        /// <summary>
        /// Raised when <see cref="TextAlignment"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWTextAlignment> TextAlignmentChanged;

        /// <summary>
        /// Raises the <see cref="TextAlignmentChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseTextAlignmentChanged(IFWTextAlignment refOldValue, IFWTextAlignment refNewValue)
        {
            if (this.TextAlignmentChanged != null)
            {
                this.TextAlignmentChanged(this, new IFWPropertyChangedEventArgs<IFWTextAlignment>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="TextAlignment"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateTextAlignmentChange(IFWTextAlignment refOldValue, IFWTextAlignment refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="TextAlignment"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleTextAlignmentChanged(IFWTextAlignment refOldValue, IFWTextAlignment refNewValue)
        {
        }
        #endregion

        #region TextVerticalAlignment
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates vertical alignment for text",
            DisplayedName = "Vertical alignment", Category = "Text Input", IsBrowsable = true)]
        public IFWVerticalAlignment TextVerticalAlignment
        {
            get
            {
                return this.m_refTextVerticalAlignment;
            }

            set
            {
                IFWVerticalAlignment refOldValue = this.m_refTextVerticalAlignment;
                if (this.ValidateTextVerticalAlignmentChange(refOldValue, value))
                {
                    this.m_refTextVerticalAlignment = value;
                    this.HandleTextVerticalAlignmentChanged(refOldValue, this.m_refTextVerticalAlignment);
                    this.NotifyPropertyChanged("TextVerticalAlignment");
                    this.RaiseTextVerticalAlignmentChanged(refOldValue, this.m_refTextVerticalAlignment);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="TextVerticalAlignment"/>
        /// </summary>
        protected IFWVerticalAlignment m_refTextVerticalAlignment = IFWVerticalAlignment.Center;

        /// <summary>
        /// Raised when <see cref="TextVerticalAlignment"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWVerticalAlignment> TextVerticalAlignmentChanged;

        /// <summary>
        /// Raises the <see cref="TextVerticalAlignmentChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseTextVerticalAlignmentChanged(IFWVerticalAlignment refOldValue, IFWVerticalAlignment refNewValue)
        {
            if (this.TextVerticalAlignmentChanged != null)
            {
                this.TextVerticalAlignmentChanged(this, new IFWPropertyChangedEventArgs<IFWVerticalAlignment>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="TextVerticalAlignment"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateTextVerticalAlignmentChange(IFWVerticalAlignment refOldValue, IFWVerticalAlignment refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="TextVerticalAlignment"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleTextVerticalAlignmentChanged(IFWVerticalAlignment refOldValue, IFWVerticalAlignment refNewValue)
        {
        }
        #endregion

        #region TextMargin
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Margin", IsBrowsable = true, Category = "Text Input")]
        [IFWComposerRangeConstraint()]
        public int TextMargin
        {
            get
            {
                return this.m_refTextMargin;
            }

            set
            {
                int refOldValue = this.m_refTextMargin;
                // The setter has no range check; any int, negative included, is stored.
                if (this.m_refTextMargin != value)
                {
                    this.m_refTextMargin = value;
                    this.NotifyPropertyChanged("TextMargin");
                    this.RaiseTextMarginChanged(refOldValue, this.m_refTextMargin);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="TextMargin"/>
        /// </summary>
        protected int m_refTextMargin = 4;

        /// <summary>
        /// Raised when <see cref="TextMargin"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> TextMarginChanged;

        /// <summary>
        /// Raises the <see cref="TextMarginChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseTextMarginChanged(int refOldValue, int refNewValue)
        {
            if (this.TextMarginChanged != null)
            {
                this.TextMarginChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region BackgroundColor
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = true, Category = "Text Input", SubCategory = "Normal state")]
        public virtual IFWColor BackgroundColor
        {
            get
            {
                return this.m_refBackgroundColor;
            }

            set
            {
                IFWColor refOldValue = this.m_refBackgroundColor;
                if (this.ValidateBackgroundColorChange(refOldValue, value))
                {
                    this.m_refBackgroundColor = value;
                    this.NotifyPropertyChanged("BackgroundColor");
                    this.RaiseBackgroundColorChanged(refOldValue, this.m_refBackgroundColor);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="BackgroundColor"/>
        /// </summary>
        protected IFWColor m_refBackgroundColor = new IFWColor("#FF585858");

        /// <summary>
        /// Raised when <see cref="BackgroundColor"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged;

        /// <summary>
        /// Raises the <see cref="BackgroundColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.BackgroundColorChanged != null)
            {
                this.BackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="BackgroundColor"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateBackgroundColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // Validation is format-only, so setting the same background colour again still
            // notifies.
            return this.ValidateColorChange(refOldValue, refRequestedValue, "Background color");
        }
        #endregion

        #region BorderColor
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the color of the border",
            DisplayedName = "Outline color", Category = "Text Input", SubCategory = "Normal state", IsBrowsable = true)]
        public IFWColor BorderColor
        {
            get
            {
                return this.m_refBorderColor;
            }

            set
            {
                IFWColor refOldValue = this.m_refBorderColor;
                if (this.ValidateBorderColorChange(refOldValue, value))
                {
                    this.m_refBorderColor = value;
                    this.HandleBorderColorChanged(refOldValue, this.m_refBorderColor);
                    this.NotifyPropertyChanged("BorderColor");
                    this.RaiseBorderColorChanged(refOldValue, this.m_refBorderColor);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="BorderColor"/>
        /// </summary>
        protected IFWColor m_refBorderColor = new IFWColor("#FFC6C7C8");

        /// <summary>
        /// Raised when <see cref="BorderColor"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> BorderColorChanged;

        /// <summary>
        /// Raises the <see cref="BorderColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseBorderColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.BorderColorChanged != null)
            {
                this.BorderColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="BorderColor"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateBorderColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="BorderColor"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleBorderColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }
        #endregion

        #region BorderThickness
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = c_BORDER_THICKNESS_MINIMUM, Max = c_BORDER_THICKNESS_MAXIMUM, Precision=1)]
        [IFWComposer(Description = "Indicates the thickness of the border",
            DisplayedName = "Outline thickness", Category = "Text Input", SubCategory = "Normal state", IsBrowsable = true)]
        public double BorderThickness
        {
            get
            {
                return this.m_refBorderThickness;
            }

            set
            {
                double refOldValue = this.m_refBorderThickness;
                if (this.ValidateBorderThicknessChange(refOldValue, value))
                {
                    this.m_refBorderThickness = value;
                    this.HandleBorderThicknessChanged(refOldValue, this.m_refBorderThickness);
                    this.NotifyPropertyChanged("BorderThickness");
                    this.RaiseBorderThicknessChanged(refOldValue, this.m_refBorderThickness);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="BorderThickness"/>
        /// </summary>
        protected double m_refBorderThickness = 1;

        /// <summary>
        /// Raised when <see cref="BorderThickness"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> BorderThicknessChanged;

        /// <summary>
        /// Raises the <see cref="BorderThicknessChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseBorderThicknessChanged(double refOldValue, double refNewValue)
        {
            if (this.BorderThicknessChanged != null)
            {
                this.BorderThicknessChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="BorderThickness"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateBorderThicknessChange(double refOldValue, double refRequestedValue)
        {
            // Rejected when equal within IFWMathHelper.Equal's tolerance, or when outside [0, 10].
            // A rejected value is not logged. Example: 10.5 leaves the old thickness.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue) && (refRequestedValue >= c_BORDER_THICKNESS_MINIMUM && refRequestedValue <= c_BORDER_THICKNESS_MAXIMUM);
        }

        /// <summary>
        /// Handler of <see cref="BorderThickness"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleBorderThicknessChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region BorderRadius
        [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Outline radius", IsBrowsable = true, Category = "Text Input", SubCategory = "Normal state")]
        public double BorderRadius
        {
            get
            {
                return this.m_refBorderRadius;
            }

            set
            {
                double refOldValue = this.m_refBorderRadius;
                // The setter checks only for a change. The 0..50 range in the attribute is not
                // enforced here.
                if (!IFWMathHelper.Equal(this.m_refBorderRadius, value))
                {
                    this.m_refBorderRadius = value;
                    this.NotifyPropertyChanged("BorderRadius");
                    this.RaiseBorderRadiusChanged(refOldValue, this.m_refBorderRadius);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="BorderRadius"/>
        /// </summary>
        protected double m_refBorderRadius = 0;

        /// <summary>
        /// Raised when <see cref="BorderRadius"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> BorderRadiusChanged;

        /// <summary>
        /// Raises the <see cref="BorderRadiusChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseBorderRadiusChanged(double refOldValue, double refNewValue)
        {
            if (this.BorderRadiusChanged != null)
            {
                this.BorderRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region EditionBackgroundColor
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Edit fill color", IsBrowsable = true, Category = "Text Input", SubCategory = "Edit state")]
        public virtual IFWColor EditionBackgroundColor
        {
            get
            {
                return this.m_refEditionBackgroundColor;
            }

            set
            {
                IFWColor refOldValue = this.m_refEditionBackgroundColor;
                if (this.ValidateEditionBackgroundColorChange(refOldValue, value))
                {
                    this.m_refEditionBackgroundColor = value;
                    this.NotifyPropertyChanged("EditionBackgroundColor");
                    this.RaiseEditionBackgroundColorChanged(refOldValue, this.m_refEditionBackgroundColor);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="EditionBackgroundColor"/>
        /// </summary>
        protected IFWColor m_refEditionBackgroundColor = new IFWColor("#FF9E9E9E");

        /// <summary>
        /// Raised when <see cref="EditionBackgroundColor"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> EditionBackgroundColorChanged;

        /// <summary>
        /// Raises the <see cref="EditionBackgroundColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseEditionBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.EditionBackgroundColorChanged != null)
            {
                this.EditionBackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="EditionBackgroundColor"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateEditionBackgroundColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // Format-only validation, as for BackgroundColor.
            return this.ValidateColorChange(refOldValue, refRequestedValue, "Edition background color");
        }
        #endregion

        #region EditionBorderColor
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the border color in edition state",
            DisplayedName = "Edit outline color", Category = "Text Input", SubCategory = "Edit state", IsBrowsable = true)]
        public IFWColor EditionBorderColor
        {
            get
            {
                return this.m_refEditionBorderColor;
            }

            set
            {
                IFWColor refOldValue = this.m_refEditionBorderColor;
                if (this.ValidateEditionBorderColorChange(refOldValue, value))
                {
                    this.m_refEditionBorderColor = value;
                    this.HandleEditionBorderColorChanged(refOldValue, this.m_refEditionBorderColor);
                    this.NotifyPropertyChanged("EditionBorderColor");
                    this.RaiseEditionBorderColorChanged(refOldValue, this.m_refEditionBorderColor);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="EditionBorderColor"/>
        /// </summary>
        protected IFWColor m_refEditionBorderColor = new IFWColor("#FFC6C7C8");

        /// <summary>
        /// Raised when <see cref="EditionBorderColor"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> EditionBorderColorChanged;

        /// <summary>
        /// Raises the <see cref="EditionBorderColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseEditionBorderColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.EditionBorderColorChanged != null)
            {
                this.EditionBorderColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="EditionBorderColor"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateEditionBorderColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="EditionBorderColor"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleEditionBorderColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }
        #endregion

        #region EditionBorderThickness
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the thickness of the border in edition state",
            DisplayedName = "Edit outline thickness", Category = "Text Input", SubCategory = "Edit state", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = c_BORDER_THICKNESS_MINIMUM, Max = c_BORDER_THICKNESS_MAXIMUM, Precision=1)]
        public double EditionBorderThickness
        {
            get
            {
                return this.m_refEditionBorderThickness;
            }

            set
            {
                double refOldValue = this.m_refEditionBorderThickness;
                if (this.ValidateEditionBorderThicknessChange(refOldValue, value))
                {
                    this.m_refEditionBorderThickness = value;
                    this.HandleEditionBorderThicknessChanged(refOldValue, this.m_refEditionBorderThickness);
                    this.NotifyPropertyChanged("EditionBorderThickness");
                    this.RaiseEditionBorderThicknessChanged(refOldValue, this.m_refEditionBorderThickness);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="EditionBorderThickness"/>
        /// </summary>
        protected double m_refEditionBorderThickness = 3;

        /// <summary>
        /// Raised when <see cref="EditionBorderThickness"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> EditionBorderThicknessChanged;

        /// <summary>
        /// Raises the <see cref="EditionBorderThicknessChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseEditionBorderThicknessChanged(double refOldValue, double refNewValue)
        {
            if (this.EditionBorderThicknessChanged != null)
            {
                this.EditionBorderThicknessChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="EditionBorderThickness"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateEditionBorderThicknessChange(double refOldValue, double refRequestedValue)
        {
            // Same rule as BorderThickness: a real change within [0, 10].
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue) && (refRequestedValue >= c_BORDER_THICKNESS_MINIMUM && refRequestedValue <= c_BORDER_THICKNESS_MAXIMUM);
        }

        /// <summary>
        /// Handler of <see cref="EditionBorderThickness"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleEditionBorderThicknessChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region EditionBorderRadius

        [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Edit outline radius", IsBrowsable = true, Category = "Text Input", SubCategory = "Edit state")]
        public double EditionBorderRadius
        {
            get
            {
                return this.m_refEditionBorderRadius;
            }

            set
            {
                double refOldValue = this.m_refEditionBorderRadius;
                // As with BorderRadius, the 0..50 range is not enforced by the setter.
                if (!IFWMathHelper.Equal(this.m_refEditionBorderRadius, value))
                {
                    this.m_refEditionBorderRadius = value;
                    this.NotifyPropertyChanged("EditionBorderRadius");
                    this.RaiseEditionBorderRadiusChanged(refOldValue, this.m_refEditionBorderRadius);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="EditionBorderRadius"/>
        /// </summary>
        protected double m_refEditionBorderRadius = 0;

        /// <summary>
        /// Raised when <see cref="EditionBorderRadius"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> EditionBorderRadiusChanged;

        /// <summary>
        /// Raises the <see cref="EditionBorderRadiusChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseEditionBorderRadiusChanged(double refOldValue, double refNewValue)
        {
            if (this.EditionBorderRadiusChanged != null)
            {
                this.EditionBorderRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region CaretColor
        [IFWComposer(Description = "Indicates the color for the caret",
            DisplayedName = "Caret color", Category = "Style", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public IFWColor CaretColor
        {
            get
            {
                return this.m_refCaretColor;
            }

            set
            {
                IFWColor refOldValue = this.m_refCaretColor;
                if (this.ValidateCaretColorChange(refOldValue, value))
                {
                    this.m_refCaretColor = value;
                    this.HandleCaretColorChanged(refOldValue, this.m_refCaretColor);
                    this.NotifyPropertyChanged("CaretColor");
                    this.RaiseCaretColorChanged(refOldValue, this.m_refCaretColor);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="CaretColor"/>
        /// </summary>
        protected IFWColor m_refCaretColor = new IFWColor("#FF000000");

        /// <summary>
        /// Raised when <see cref="CaretColor"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> CaretColorChanged;

        /// <summary>
        /// Raises the <see cref="CaretColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseCaretColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.CaretColorChanged != null)
            {
                this.CaretColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="CaretColor"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateCaretColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="CaretColor"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleCaretColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }
        #endregion

        #region SelectionAreaColor
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the color for the selection area.",
            DisplayedName = "Selection area color", Category = "Text Input", SubCategory = "Selection state", IsBrowsable = true)]
        public IFWColor SelectionAreaColor
        {
            get
            {
                return this.m_refSelectionAreaColor;
            }

            set
            {
                IFWColor refOldValue = this.m_refSelectionAreaColor;
                if (this.ValidateSelectionAreaColorChange(refOldValue, value))
                {
                    this.m_refSelectionAreaColor = value;
                    this.HandleSelectionAreaColorChanged(refOldValue, this.m_refSelectionAreaColor);
                    this.NotifyPropertyChanged("SelectionAreaColor");
                    this.RaiseSelectionAreaColorChanged(refOldValue, this.m_refSelectionAreaColor);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="SelectionAreaColor"/>
        /// </summary>
        protected IFWColor m_refSelectionAreaColor = new IFWColor("#FF585858");

        /// <summary>
        /// Raised when <see cref="SelectionAreaColor"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> SelectionAreaColorChanged;

        /// <summary>
        /// Raises the <see cref="SelectionAreaColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseSelectionAreaColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.SelectionAreaColorChanged != null)
            {
                this.SelectionAreaColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="SelectionAreaColor"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateSelectionAreaColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="SelectionAreaColor"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleSelectionAreaColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }
        #endregion

        #region SelectionTextColor
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the color for the selected text",
            DisplayedName = "Selection text color", Category = "Style", IsBrowsable = false)]
        public IFWColor SelectionTextColor
        {
            get
            {
                return this.m_refSelectionTextColor;
            }

            set
            {
                IFWColor refOldValue = this.m_refSelectionTextColor;
                if (this.ValidateSelectionTextColorChange(refOldValue, value))
                {
                    this.m_refSelectionTextColor = value;
                    this.HandleSelectionTextColorChanged(refOldValue, this.m_refSelectionTextColor);
                    this.NotifyPropertyChanged("SelectionTextColor");
                    this.RaiseSelectionTextColorChanged(refOldValue, this.m_refSelectionTextColor);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="SelectionTextColor"/>
        /// </summary>
        protected IFWColor m_refSelectionTextColor = new IFWColor("#FFFFFFFF");

        /// <summary>
        /// Raised when <see cref="SelectionTextColor"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> SelectionTextColorChanged;

        /// <summary>
        /// Raises the <see cref="SelectionTextColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseSelectionTextColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.SelectionTextColorChanged != null)
            {
                this.SelectionTextColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="SelectionTextColor"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateSelectionTextColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="SelectionTextColor"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleSelectionTextColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }
        #endregion

        #region IsPasswordModeEnabled

        /// <summary>
        /// Masking changes only the displayed text; DomainComponent.Text always keeps the real
        /// characters.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if password mode is enabled",
            DisplayedName = "Mask", Category = "Behavior", SubCategory = "Password", IsBrowsable = true)]
        public bool IsPasswordModeEnabled
        {
            get
            {
                return this.m_refIsPasswordModeEnabled;
            }

            set
            {
                bool refOldValue = this.m_refIsPasswordModeEnabled;
                if (this.ValidateIsPasswordModeEnabledChange(refOldValue, value))
                {
                    this.m_refIsPasswordModeEnabled = value;
                    this.HandleIsPasswordModeEnabledChanged(refOldValue, this.m_refIsPasswordModeEnabled);
                    this.NotifyPropertyChanged("IsPasswordModeEnabled");
                    this.RaiseIsPasswordModeEnabledChanged(refOldValue, this.m_refIsPasswordModeEnabled);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="IsPasswordModeEnabled"/>
        /// </summary>
        protected bool m_refIsPasswordModeEnabled;

        /// <summary>
        /// Raised when <see cref="IsPasswordModeEnabled"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsPasswordModeEnabledChanged;

        /// <summary>
        /// Raises the <see cref="IsPasswordModeEnabledChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseIsPasswordModeEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsPasswordModeEnabledChanged != null)
            {
                this.IsPasswordModeEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="IsPasswordModeEnabled"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateIsPasswordModeEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="IsPasswordModeEnabled"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleIsPasswordModeEnabledChanged(bool refOldValue, bool refNewValue)
        {
            // Turning masking on hides the whole text at once, and turning it off shows the domain
            // text in clear. Both rebuild from the domain text.
            this.StopPasswordReplacementTimer();
            this.UpdateTextToDisplay();
        }
        #endregion

        #region PasswordReplacementChar
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the replacement char for password",
            DisplayedName = "Mask character", Category = "Behavior", SubCategory = "Password", IsBrowsable = true)]
        public char PasswordReplacementChar
        {
            get
            {
                return this.m_refPasswordReplacementChar;
            }

            set
            {
                char refOldValue = this.m_refPasswordReplacementChar;
                if (this.ValidatePasswordReplacementCharChange(refOldValue, value))
                {
                    this.m_refPasswordReplacementChar = value;
                    this.HandlePasswordReplacementCharChanged(refOldValue, this.m_refPasswordReplacementChar);
                    this.NotifyPropertyChanged("PasswordReplacementChar");
                    this.RaisePasswordReplacementCharChanged(refOldValue, this.m_refPasswordReplacementChar);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="PasswordReplacementChar"/>
        /// </summary>
        protected char m_refPasswordReplacementChar = '*';

        /// <summary>
        /// Raised when <see cref="PasswordReplacementChar"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<char> PasswordReplacementCharChanged;

        /// <summary>
        /// Raises the <see cref="PasswordReplacementCharChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaisePasswordReplacementCharChanged(char refOldValue, char refNewValue)
        {
            if (this.PasswordReplacementCharChanged != null)
            {
                this.PasswordReplacementCharChanged(this, new IFWPropertyChangedEventArgs<char>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="PasswordReplacementChar"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidatePasswordReplacementCharChange(char refOldValue, char refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="PasswordReplacementChar"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandlePasswordReplacementCharChanged(char refOldValue, char refNewValue)
        {
            // A new mask character is applied to the current display only in password mode. Any
            // character still shown in clear is masked immediately.
            if (this.IsPasswordModeEnabled)
            {
                this.ReplacePasswordCharacters();
            }
        }
        #endregion

        #region PasswordReplacementCharDisplayTime
        /// <summary>
        /// Time in milliseconds that the last typed character stays unmasked, read when each mask
        /// timer starts.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the elapsed time (in milliseconds) when we display password replacement char",
            DisplayedName = "Visibility time (ms)", Category = "Behavior", SubCategory = "Password", IsBrowsable = true)]
        public double PasswordReplacementCharDisplayTime
        {
            get
            {
                return this.m_refPasswordReplacementCharDisplayTime;
            }

            set
            {
                double refOldValue = this.m_refPasswordReplacementCharDisplayTime;
                if (this.ValidatePasswordReplacementCharDisplayTimeChange(refOldValue, value))
                {
                    this.m_refPasswordReplacementCharDisplayTime = value;
                    this.HandlePasswordReplacementCharDisplayTimeChanged(refOldValue, this.m_refPasswordReplacementCharDisplayTime);
                    this.NotifyPropertyChanged("PasswordReplacementCharDisplayTime");
                    this.RaisePasswordReplacementCharDisplayTimeChanged(refOldValue, this.m_refPasswordReplacementCharDisplayTime);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="PasswordReplacementCharDisplayTime"/>
        /// </summary>
        protected double m_refPasswordReplacementCharDisplayTime = 2000;

        /// <summary>
        /// Raised when <see cref="PasswordReplacementCharDisplayTime"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> PasswordReplacementCharDisplayTimeChanged;

        /// <summary>
        /// Raises the <see cref="PasswordReplacementCharDisplayTimeChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaisePasswordReplacementCharDisplayTimeChanged(double refOldValue, double refNewValue)
        {
            if (this.PasswordReplacementCharDisplayTimeChanged != null)
            {
                this.PasswordReplacementCharDisplayTimeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="PasswordReplacementCharDisplayTime"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidatePasswordReplacementCharDisplayTimeChange(double refOldValue, double refRequestedValue)
        {
            // Any real change is accepted; negative or zero times are not rejected here.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handler of <see cref="PasswordReplacementCharDisplayTime"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandlePasswordReplacementCharDisplayTimeChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region TextToDisplay
        /// <summary>
        /// The string actually shown, which may be masked. The real value lives in
        /// DomainComponent.Text.
        /// </summary>
        public string TextToDisplay
        {
            get
            {
                return this.m_refTextToDisplay;
            }

            protected set
            {
                string refOldValue = this.m_refTextToDisplay;
                if (this.ValidateTextToDisplayChange(refOldValue, value))
                {
                    this.m_refTextToDisplay = value;
                    this.HandleTextToDisplayChanged(refOldValue, this.m_refTextToDisplay);
                    this.NotifyPropertyChanged("TextToDisplay");
                    this.RaiseTextToDisplayChanged(refOldValue, this.m_refTextToDisplay);
                }
            }
        }

        /// <summary>
        /// Read-only view of the guard, so code outside the class can tell whether the current
        /// TextToDisplay change was made by this class.
        /// </summary>
        public bool IsInternalChangeTextToDisplay
        {
            get
            {
                return this.m_bInternalChangeTextToDisplay;
            }
        }

        /// <summary>
        /// Rebuilds TextToDisplay from the domain text and ignores any partial display state. In
        /// password mode every character is masked at once, so a character briefly left visible is
        /// hidden again.
        /// </summary>
        protected void UpdateTextToDisplay()
        {
            // Skipped while this class is already writing TextToDisplay, so the echo of its own
            // DomainComponent.Text writes does not re-mask the display.
            if (!this.m_bInternalChangeTextToDisplay)
            {
                this.m_bInternalChangeTextToDisplay = true;

                // A missing domain component and a null domain text both display as an empty
                // string.
                string strText = this.DomainComponent != null ? (this.DomainComponent.Text ?? string.Empty) : string.Empty;
                if (this.IsPasswordModeEnabled)
                {
                    // One mask character per source character, so the display keeps the real
                    // length. Example: "abc" with '*' gives "***".
                    this.TextToDisplay = strText.Aggregate(string.Empty, (current, t) => current + this.PasswordReplacementChar);
                }
                else
                {
                    this.TextToDisplay = strText;
                }

                // Restored to false rather than to a saved value; this path runs only when the
                // flag was false on entry.
                this.m_bInternalChangeTextToDisplay = false;
            }
        }

        /// <summary>
        /// Backing field of <see cref="TextToDisplay"/>
        /// </summary>
        protected string m_refTextToDisplay = string.Empty;

        /// <summary>
        /// Raised when <see cref="TextToDisplay"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> TextToDisplayChanged;

        /// <summary>
        /// Raises the <see cref="TextToDisplayChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseTextToDisplayChanged(string refOldValue, string refNewValue)
        {
            if (this.TextToDisplayChanged != null)
            {
                this.TextToDisplayChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="TextToDisplay"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateTextToDisplayChange(string refOldValue, string refRequestedValue)
        {
            // String equality compares content, so rebuilding an identical display raises no
            // events.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="TextToDisplay"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleTextToDisplayChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

        #region Instructions

        #region InstructionText,InstructionFontSize, InstructionFontColor, InstructionFont, InstructionBold, InstructionItalic, InstructionUnderline

        #region InstructionText
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the instruction text",
            DisplayedName = "Instruction Text", SubCategory = "Guidance", Category = "Behavior", IsBrowsable = true)]
        public string InstructionText
        {
            get
            {
                return this.m_refInstructionText;
            }

            set
            {
                string refOldValue = this.m_refInstructionText;
                if (this.ValidateInstructionTextChange(refOldValue, value))
                {
                    this.m_refInstructionText = value;
                    this.HandleInstructionTextChanged(refOldValue, this.m_refInstructionText);
                    this.NotifyPropertyChanged("InstructionText");
                    this.RaiseInstructionTextChanged(refOldValue, this.m_refInstructionText);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="InstructionText"/>
        /// </summary>
        protected string m_refInstructionText = string.Empty;

        /// <summary>
        /// Raised when <see cref="InstructionText"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> InstructionTextChanged;

        /// <summary>
        /// Raises the <see cref="InstructionTextChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseInstructionTextChanged(string refOldValue, string refNewValue)
        {
            if (this.InstructionTextChanged != null)
            {
                this.InstructionTextChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="InstructionText"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateInstructionTextChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="InstructionText"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleInstructionTextChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

        #region InstructionFontSize
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = c_FONTSIZE_MINIMUM, Max = c_FONTSIZE_MAXIMUM, Precision=1)]
        [IFWComposer(DisplayedName = "Font size", IsBrowsable = true, SubCategory = "Guidance", Category = "Behavior")]
        public int InstructionFontSize
        {
            get
            {
                return this.m_refInstructionFontSize;
            }

            set
            {
                var refOldValue = this.m_refInstructionFontSize;
                if (this.ValidateInstructionFontSizeChange(refOldValue, value))
                {
                    this.m_refInstructionFontSize = value;
                    this.NotifyPropertyChanged("InstructionFontSize");
                    this.RaiseInstructionFontSizeChanged(refOldValue, this.m_refInstructionFontSize);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="InstructionFontSize"/>
        /// </summary>
        protected int m_refInstructionFontSize = 38;

        /// <summary>
        /// Raised when <see cref="InstructionFontSize"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> InstructionFontSizeChanged;

        /// <summary>
        /// Raises the <see cref="InstructionFontSizeChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseInstructionFontSizeChanged(int refOldValue, int refNewValue)
        {
            if (this.InstructionFontSizeChanged != null)
            {
                this.InstructionFontSizeChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="InstructionFontSize"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateInstructionFontSizeChange(double refOldValue, double refRequestedValue)
        {
            // Same range rule as FontSize: values outside [1, 1638] are logged and rejected.
            if (refRequestedValue < c_FONTSIZE_MINIMUM || refRequestedValue > c_FONTSIZE_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Font size is not within the interval [" + c_FONTSIZE_MINIMUM + "," + c_FONTSIZE_MAXIMUM + "]", IFWLogPriority.High);
            }

            return refRequestedValue >= c_FONTSIZE_MINIMUM && refRequestedValue <= c_FONTSIZE_MAXIMUM;
        }
        #endregion

        #region InstructionFontColor

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Font color", IsBrowsable = true, SubCategory = "Guidance", Category = "Behavior")]
        public IFWColor InstructionFontColor
        {
            get
            {
                return this.m_refInstructionFontColor;
            }

            set
            {
                IFWColor refOldValue = this.m_refInstructionFontColor;
                if (this.m_refInstructionFontColor != value)
                {
                    this.m_refInstructionFontColor = value;

                    if (this.ValidateInstructionFontColorChange(refOldValue, value))
                    {
                        this.NotifyPropertyChanged("InstructionFontColor");
                        this.RaiseInstructionFontColorChanged(refOldValue, this.m_refInstructionFontColor);
                    }
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="InstructionFontColor"/>
        /// </summary>
        protected IFWColor m_refInstructionFontColor = new IFWColor("#FFC6C7C8");

        /// <summary>
        /// Raised when <see cref="InstructionFontColor"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> InstructionFontColorChanged;

        /// <summary>
        /// Raises the <see cref="InstructionFontColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseInstructionFontColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.InstructionFontColorChanged != null)
            {
                this.InstructionFontColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="InstructionFontColor"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateInstructionFontColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // Format-only validation through ValidateColorChange.
            return this.ValidateColorChange(refOldValue, refRequestedValue, "Font color");
        }
        #endregion

        #region InstructionFont
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Font", IsBrowsable = true, SubCategory = "Guidance", Category = "Behavior")]
        public IFWTypeface InstructionFont
        {
            get
            {
                return this.m_refInstructionFont;
            }

            set
            {
                IFWTypeface refOldValue = this.m_refInstructionFont;
                if (this.ValidateInstructionFontChange(refOldValue, value))
                {
                    this.m_refInstructionFont = value;
                    this.HandleInstructionFontChanged(refOldValue, this.m_refInstructionFont);
                    this.NotifyPropertyChanged("InstructionFont");
                    this.RaiseInstructionFontChanged(refOldValue, this.m_refInstructionFont);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="InstructionFont"/>
        /// </summary>
        protected IFWTypeface m_refInstructionFont = IFWFontHelper.DefaultTypeface;

        /// <summary>
        /// Raised when <see cref="InstructionFont"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWTypeface> InstructionFontChanged;

        /// <summary>
        /// Raises the <see cref="InstructionFontChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseInstructionFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            if (this.InstructionFontChanged != null)
            {
                this.InstructionFontChanged(this, new IFWPropertyChangedEventArgs<IFWTypeface>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="InstructionFont"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateInstructionFontChange(IFWTypeface refOldValue, IFWTypeface refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="InstructionFont"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleInstructionFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            // Same dependency as Font, applied to the instruction text.
            this.ComputeInstructionFontWeight();
            this.ComputeInstructionFontStyle();
        }
        #endregion

        #region ResultingInstructionFontWeight
        /// <summary>
        /// Derived from InstructionFont and InstructionBold.
        /// </summary>
        public FontWeight ResultingInstructionFontWeight
        {
            get
            {
                return this.m_refResultingInstructionFontWeight;
            }

            protected set
            {
                FontWeight refOldValue = this.m_refResultingInstructionFontWeight;
                if (this.ValidateResultingInstructionFontWeightChange(refOldValue, value))
                {
                    this.m_refResultingInstructionFontWeight = value;
                    this.HandleResultingInstructionFontWeightChanged(refOldValue, this.m_refResultingInstructionFontWeight);
                    this.NotifyPropertyChanged("ResultingInstructionFontWeight");
                    this.RaiseResultingInstructionFontWeightChanged(refOldValue, this.m_refResultingInstructionFontWeight);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="ResultingInstructionFontWeight"/>
        /// </summary>
        protected FontWeight m_refResultingInstructionFontWeight = FontWeights.Normal;

        /// <summary>
        /// Raised when <see cref="ResultingInstructionFontWeight"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<FontWeight> ResultingInstructionFontWeightChanged;

        /// <summary>
        /// Raises the <see cref="ResultingInstructionFontWeightChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseResultingInstructionFontWeightChanged(FontWeight refOldValue, FontWeight refNewValue)
        {
            if (this.ResultingInstructionFontWeightChanged != null)
            {
                this.ResultingInstructionFontWeightChanged(this, new IFWPropertyChangedEventArgs<FontWeight>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="ResultingInstructionFontWeight"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateResultingInstructionFontWeightChange(FontWeight refOldValue, FontWeight refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="ResultingInstructionFontWeight"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleResultingInstructionFontWeightChanged(FontWeight refOldValue, FontWeight refNewValue)
        {
        }
        #endregion

        #region ResultingInstructionFontStyle
        /// <summary>
        /// Derived from InstructionFont and InstructionItalic.
        /// </summary>
        public FontStyle ResultingInstructionFontStyle
        {
            get
            {
                return this.m_refResultingInstructionFontStyle;
            }

            protected set
            {
                FontStyle refOldValue = this.m_refResultingInstructionFontStyle;
                if (this.ValidateResultingInstructionFontStyleChange(refOldValue, value))
                {
                    this.m_refResultingInstructionFontStyle = value;
                    this.HandleResultingInstructionFontStyleChanged(refOldValue, this.m_refResultingInstructionFontStyle);
                    this.NotifyPropertyChanged("ResultingInstructionFontStyle");
                    this.RaiseResultingInstructionFontStyleChanged(refOldValue, this.m_refResultingInstructionFontStyle);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="ResultingInstructionFontStyle"/>
        /// </summary>
        protected FontStyle m_refResultingInstructionFontStyle = FontStyles.Normal;

        /// <summary>
        /// Raised when <see cref="ResultingInstructionFontStyle"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<FontStyle> ResultingInstructionFontStyleChanged;

        /// <summary>
        /// Raises the <see cref="ResultingInstructionFontStyleChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseResultingInstructionFontStyleChanged(FontStyle refOldValue, FontStyle refNewValue)
        {
            if (this.ResultingInstructionFontStyleChanged != null)
            {
                this.ResultingInstructionFontStyleChanged(this, new IFWPropertyChangedEventArgs<FontStyle>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="ResultingInstructionFontStyle"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateResultingInstructionFontStyleChange(FontStyle refOldValue, FontStyle refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="ResultingInstructionFontStyle"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleResultingInstructionFontStyleChanged(FontStyle refOldValue, FontStyle refNewValue)
        {
        }
        #endregion

        #region InstructionBold

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Bold", SubCategory = "Guidance", Category = "Behavior", IsBrowsable = true)]
        public bool InstructionBold
        {
            get
            {
                return this.m_refInstructionBold;
            }

            set
            {
                bool refOldValue = this.m_refInstructionBold;
                if (this.ValidateInstructionBoldChange(refOldValue, value))
                {
                    this.m_refInstructionBold = value;
                    this.HandleInstructionBoldChanged(refOldValue, this.m_refInstructionBold);
                    this.NotifyPropertyChanged("InstructionBold");
                    this.RaiseInstructionBoldChanged(refOldValue, this.m_refInstructionBold);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="InstructionBold"/>
        /// </summary>
        protected bool m_refInstructionBold;

        /// <summary>
        /// Raised when <see cref="InstructionBold"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> InstructionBoldChanged;

        /// <summary>
        /// Raises the <see cref="InstructionBoldChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseInstructionBoldChanged(bool refOldValue, bool refNewValue)
        {
            if (this.InstructionBoldChanged != null)
            {
                this.InstructionBoldChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="InstructionBold"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateInstructionBoldChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="InstructionBold"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleInstructionBoldChanged(bool refOldValue, bool refNewValue)
        {
            // Only the instruction weight depends on InstructionBold.
            this.ComputeInstructionFontWeight();
        }
        #endregion

        #region InstructionItalic

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Italic", SubCategory = "Guidance", Category = "Behavior", IsBrowsable = true)]
        public bool InstructionItalic
        {
            get
            {
                return this.m_refInstructionItalic;
            }

            set
            {
                bool refOldValue = this.m_refInstructionItalic;
                if (this.ValidateInstructionItalicChange(refOldValue, value))
                {
                    this.m_refInstructionItalic = value;
                    this.HandleInstructionItalicChanged(refOldValue, this.m_refInstructionItalic);
                    this.NotifyPropertyChanged("InstructionItalic");
                    this.RaiseInstructionItalicChanged(refOldValue, this.m_refInstructionItalic);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="InstructionItalic"/>
        /// </summary>
        protected bool m_refInstructionItalic;

        /// <summary>
        /// Raised when <see cref="InstructionItalic"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> InstructionItalicChanged;

        /// <summary>
        /// Raises the <see cref="InstructionItalicChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseInstructionItalicChanged(bool refOldValue, bool refNewValue)
        {
            if (this.InstructionItalicChanged != null)
            {
                this.InstructionItalicChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="InstructionItalic"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateInstructionItalicChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="InstructionItalic"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleInstructionItalicChanged(bool refOldValue, bool refNewValue)
        {
            // Only the instruction style depends on InstructionItalic.
            this.ComputeInstructionFontStyle();
        }
        #endregion

        #region InstructionUnderline

        [IFWComposer(DisplayedName = "Under line", IsBrowsable = false, SubCategory = "Guidance", Category = "Behavior")]
        [IFWViewModelInterfaceProperty]
        public bool InstructionUnderline
        {
            get
            {
                return this.m_refInstructionUnderline;
            }

            set
            {
                bool refOldValue = this.m_refInstructionUnderline;
                if (this.m_refInstructionUnderline != value)
                {
                    this.m_refInstructionUnderline = value;
                    this.NotifyPropertyChanged("InstructionUnderline");
                    this.RaiseInstructionUnderlineChanged(refOldValue, this.m_refInstructionUnderline);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="InstructionUnderline"/>
        /// </summary>
        protected bool m_refInstructionUnderline;

        /// <summary>
        /// Raised when <see cref="InstructionUnderline"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> InstructionUnderlineChanged;

        /// <summary>
        /// Raises the <see cref="InstructionUnderlineChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseInstructionUnderlineChanged(bool refOldValue, bool refNewValue)
        {
            if (this.InstructionUnderlineChanged != null)
            {
                this.InstructionUnderlineChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));

            }
        }
        #endregion

        #endregion

        #region HideInstruction

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates when the instruction will be hidden",
            DisplayedName = "Hide instruction", Category = "Behavior", SubCategory = "Guidance", IsBrowsable = true)]
        public IFWTextInputHideInstruction HideInstruction
        {
            get
            {
                return this.m_refHideInstruction;
            }

            set
            {
                IFWTextInputHideInstruction refOldValue = this.m_refHideInstruction;
                if (this.ValidateHideInstructionChange(refOldValue, value))
                {
                    this.m_refHideInstruction = value;
                    this.HandleHideInstructionChanged(refOldValue, this.m_refHideInstruction);
                    this.NotifyPropertyChanged("HideInstruction");
                    this.RaiseHideInstructionChanged(refOldValue, this.m_refHideInstruction);
                }
            }
        }

        /// <summary>
        /// Backing field of <see cref="HideInstruction"/>
        /// </summary>
        protected IFWTextInputHideInstruction m_refHideInstruction;

        /// <summary>
        /// Raised when <see cref="HideInstruction"/> changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWTextInputHideInstruction> HideInstructionChanged;

        /// <summary>
        /// Raises the <see cref="HideInstructionChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected void RaiseHideInstructionChanged(IFWTextInputHideInstruction refOldValue, IFWTextInputHideInstruction refNewValue)
        {
            if (this.HideInstructionChanged != null)
            {
                this.HideInstructionChanged(this, new IFWPropertyChangedEventArgs<IFWTextInputHideInstruction>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates change for <see cref="HideInstruction"/>
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">Requested new value of the property</param>
        /// <returns>True if property change can occur, else false</returns>
        protected virtual bool ValidateHideInstructionChange(IFWTextInputHideInstruction refOldValue, IFWTextInputHideInstruction refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler of <see cref="HideInstruction"/> state change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleHideInstructionChanged(IFWTextInputHideInstruction refOldValue, IFWTextInputHideInstruction refNewValue)
        {
        }
        #endregion
        #endregion
        #region Public
        #region Events

        #region InputRequested
        /// <summary>
        /// Raised when an input is requested
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Event raised when an input is requested")]        
        public event IFWTreeEventHandler InputRequested
        {
            add
            {
                // Handlers are stored in the tree event system under the shared
                // InputRequestedEvent identifier, not in a local delegate field.
                this.AddTreeEventHandler(IFWInputRequestedEventArgs.InputRequestedEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(IFWInputRequestedEventArgs.InputRequestedEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="InputRequested"/>
        /// </summary>
        /// <param name="refRequestContext">Request context</param>
        public void RaiseInputRequested(IFWInputRequestContext refRequestContext)
        {
            // The request travels as a broadcast tree event, with this instance as both source and
            // requestor in the context.
            this.RaiseEvent(new IFWInputRequestedEventArgs(this, refRequestContext));
        }
        #endregion

        #region InputReleased

        /// <summary>
        /// Raised when an input is released
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Event raised when an input is Released")]        
        public event IFWTreeEventHandler InputReleased
        {
            add
            {
                this.AddTreeEventHandler(IFWInputReleasedEventArgs.InputReleasedEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(IFWInputReleasedEventArgs.InputReleasedEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="InputReleased"/>
        /// </summary>
        protected void RaiseInputReleased()
        {
            // Release also passes this instance as the released requestor, so listeners can match
            // it with the earlier request.
            this.RaiseEvent(new IFWInputReleasedEventArgs(this, this));
        }
        #endregion

        #region EnterKeyPressed
        /// <summary>
        /// Raised when enter key is pressed
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Enter key pressed")]        
        [IFWComposer(Category = "Text Input", SubCategory = " ", Family = " ",
            DisplayedName = "Enter key is pressed", Description = "Raised when this Text Input asset has focus and the Enter key is pressed on the keyboard.", IsBrowsable = true)]
        public event IFWTreeEventHandler EnterKeyPressed
        {
            add
            {
                this.AddTreeEventHandler(EnterKeyPressedTreeEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(EnterKeyPressedTreeEvent, value);
            }
        }

        /// <summary>
        /// Event tree identifier for <see cref="EnterKeyPressed"/>
        /// </summary>
        public static IFWTreeEvent EnterKeyPressedTreeEvent = new IFWTreeEvent("EnterKeyPressed", IFWRoutingMode.Cascading);

        /// <summary>
        /// Raises the <see cref="EnterKeyPressed"/>
        /// </summary>
        public void RaiseEnterKeyPressed()
        {
            // The static EnterKeyPressedTreeEvent identifies the event. Add, remove and raise must
            // all use this same instance.
            this.RaiseEvent(new IFWTreeEventArgs(IFWTextInputViewVM.EnterKeyPressedTreeEvent, this));
        }
        #endregion

        #region StartEditing
        /// <summary>
        /// Raised when edition mode begin
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "In editing mode")]
        [IFWComposer(Category = "Text Input", SubCategory = " ", Family = " ",
            DisplayedName = "Is given focus", Description = "Raised when this Text Input asset is selected for text entry.", IsBrowsable = true)]
        public event IFWTreeEventHandler StartEditing
        {
            add
            {
                this.AddTreeEventHandler(StartEditingTreeEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(StartEditingTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="StartEditing"/>
        /// </summary>
        protected void RaiseStartEditing()
        {
            this.RaiseEvent(new IFWTreeEventArgs(IFWTextInputViewVM.StartEditingTreeEvent, this));
        }
        #endregion

        #region StopEditing
        /// <summary>
        /// Raised when edition mode ends
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Out of editing mode")]        
        [IFWComposer(Category = "Text Input", SubCategory = " ", Family = " ",
            DisplayedName = "Loses focus", Description = "Raised when focus moves to a different asset in the scene.", IsBrowsable = true)]
        public event IFWTreeEventHandler StopEditing
        {
            add
            {
                this.AddTreeEventHandler(StopEditingTreeEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(StopEditingTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="StopEditing"/>
        /// </summary>
        protected void RaiseStopEditing()
        {
            this.RaiseEvent(new IFWTreeEventArgs(IFWTextInputViewVM.StopEditingTreeEvent, this));
        }
        #endregion

        /// <summary>
        /// Event tree identifier for <see cref="StartEditing"/>
        /// </summary>
        public static IFWTreeEvent StartEditingTreeEvent = new IFWTreeEvent("StartEditing", IFWRoutingMode.Cascading);

        /// <summary>
        /// Event tree identifier for <see cref="StopEditing"/>
        /// </summary>
        public static IFWTreeEvent StopEditingTreeEvent = new IFWTreeEvent("StopEditing", IFWRoutingMode.Cascading);

        /// <summary>
        /// When string is given as input
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string>> StringInputCommandHandling;

        /// <summary>
        /// Raises the <see cref="StringInputCommandHandling"/> event
        /// </summary>
        /// <param name="refArgument">Event arguments</param>
        protected void RaiseStringInputCommandHandling(string refArgument)
        {
            if (StringInputCommandHandling != null)
            {
                // Subscribers perform the actual insertion of the string.
                StringInputCommandHandling(this, new IFWGenericEventArgs<string>(refArgument));
            }
        }

        /// <summary>
        /// Raised when input text has to be cleared
        /// </summary>
        public event EventHandler InputClearCommandHandling;

        /// <summary>
        /// Raises the <see cref="InputClearCommandHandling"/> event
        /// </summary>
        protected void RaiseInputClearCommandHandling()
        {
            if (this.InputClearCommandHandling != null)
            {
                // Subscribers receive null event arguments and must not read from them.
                this.InputClearCommandHandling(this, null);
            }
        }

        /// <summary>
        /// When a new key has to input the text input
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string>> KeyInputCommandHandling;

        /// <summary>
        /// Raises the <see cref="KeyInputCommandHandling"/> event
        /// </summary>
        /// <param name="refArgument">Argument to raise</param>
        protected void RaiseKeyInputCommandHandling(string refArgument)
        {
            if (this.KeyInputCommandHandling != null)
            {
                // Subscribers receive the key name string, including Return.
                this.KeyInputCommandHandling(this, new IFWGenericEventArgs<string>(refArgument));
            }
        }
        #endregion

        #region Input requestor

        /// <summary>
        /// Handler of <see cref="IFWAssetViewVM.DomainComponent"/> state changed
        /// </summary>
        /// <param name="refOldValue">OldValue</param>
        /// <param name="refNewValue">New value</param>
        protected override void HandleDomainComponentChanged(IIFWTextInputRequestorActivityContract refOldValue, IIFWTextInputRequestorActivityContract refNewValue)
        {
            if (refOldValue != null)
            {
                // The old component is detached before the base swaps components, so its text
                // changes no longer update this display.
                refOldValue.TextChanged -= this.OnDomainComponentTextChanged;
            }

            base.HandleDomainComponentChanged(refOldValue, refNewValue);

            // When the new component is null, the display keeps its previous text.
            if (refNewValue != null)
            {
                // Attached only after the base handler has run, then the display is refreshed from
                // the new text at once.
                refNewValue.TextChanged += this.OnDomainComponentTextChanged;

                this.UpdateTextToDisplay();
            }
        }

        protected void OnDomainComponentTextChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<string, string> refArgs)
        {
            // Any domain text change rebuilds the display, unless this class caused it (see the
            // guard in UpdateTextToDisplay).
            this.UpdateTextToDisplay();
        }

        /// <summary>
        /// Handling input commands to modify text of the text input
        /// </summary>
        /// <param name="refCommand">Input command to handle</param>
        /// <returns>If command has been handled or not</returns>
        public bool HandleInputCommand(IIFWInputCommand refCommand)
        {
            // Insert commands carry a string. Clear and keyboard commands are tried only when the
            // insert path did not return.
            IFWInputInsertStringCommand refInputInsertStringCommand = refCommand as IFWInputInsertStringCommand;

            if (refInputInsertStringCommand != null)
            {
                string strValue = refInputInsertStringCommand.Value;
                // For numeric inputs, a leading diacritic character is dropped from
                // multi-character strings so that only the following characters are inserted.
                // Example: a two-character value whose first char is diacritic keeps only its
                // second char.
                if (this.DomainComponent != null && this.DomainComponent.CharacterType == IFWTextInputCharacterType.Numeric)
                {
                    if (strValue.Length > 1 && IFWStringHelper.IsDiacriticChar(strValue[0]))
                    {
                        strValue = strValue.Remove(0, 1);
                    }
                }

                bool bInputValide = true;
                char cRes;

                // char.TryParse succeeds only for strings of exactly one character. Longer strings
                // skip IsCharacterValid and are always forwarded; a one-character string is
                // forwarded only if the domain accepts it.
                if (this.DomainComponent != null && char.TryParse(strValue, out cRes))
                {
                    bInputValide = DomainComponent.IsCharacterValid(cRes);
                }

                // Only insert the character if it can be put into the text. if this is not the case, the character is either a space or an undisplayable one.
                if (bInputValide)
                {
                    // The text is not inserted here. Subscribers of StringInputCommandHandling
                    // perform the insertion.
                    this.RaiseStringInputCommandHandling(strValue);

                    return true;
                }
            }

            // A rejected insert command is not a clear or keyboard command either, so it ends at
            // the final return false.
            if (refCommand is IFWInputClearCommand)
            {
                this.RaiseInputClearCommandHandling();

                return true;
            }

            IFWKeyboardInputCommand refKeyboardInputCommand = refCommand as IFWKeyboardInputCommand;

            if (refKeyboardInputCommand != null)
            {
                string key = refKeyboardInputCommand.Key;

                // The key is compared by its enum name as text, so the command's Key string must
                // use the same spelling as Key.Return.ToString().
                if (key == Key.Return.ToString())
                {
                    // Enter raises EnterKeyPressed and is then still forwarded as a normal key
                    // input below. Both handlers see it.
                    this.RaiseEnterKeyPressed();
                }

                this.RaiseKeyInputCommandHandling(key);

                return true;
            }

            // false tells the caller that this input did not consume the command.
            return false;
        }
        #endregion

        #region Method

        /// <summary>
        /// Makes the text input asset goes in edition mode
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Enter editing mode")]
        [IFWComposer(Category = "Text Input", SubCategory = " ", Family = " ",
        DisplayedName = "Enter editing mode", Description = "Enter editing mode", IsBrowsable = true)]
        public void StartEdition()
        {
            // A second call while already editing does nothing and raises no duplicate request or
            // event.
            if (!this.IsInEdition)
            {
                // IsInEdition is set before the input request, so handlers of either one already
                // see the input as editing.
                this.IsInEdition = true;
                this.NotifyInputRequest();
                this.RaiseStartEditing();
            }
        }

        /// <summary>
        /// Makes the textinput goes out of edition mode
        /// </summary>
        [IFWComposer(Category = "Text Input", SubCategory = " ", Family = " ",
        DisplayedName = "Exit editing mode", Description = "Exit editing mode", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Exit editing mode")]
        public void StopEdition()
        {
            if (this.IsInEdition)
            {
                // The order is: leave edition, release the input, announce StopEditing, then check
                // the text.
                this.IsInEdition = false;
                this.RaiseInputReleased();
                this.RaiseStopEditing();

                if (this.DomainComponent != null)
                {
                    // The validity result is not used here. The call is made only for what
                    // IsTextValid does itself.
                    this.DomainComponent.IsTextValid();
                }
            }
        }

        /// <summary>
        /// Notifies the input management that we need an input
        /// </summary>
        protected void NotifyInputRequest()
        {
            // The default context has data type None, used for keyboard values not handled below.
            IFWInputRequestContext context = new IFWInputRequestContext(this, IFWInputDataType.None);

            switch (this.Keyboard)
            {
                case IFWKeyboardType.ALPHANUMERIC:
                    // An alphanumeric keyboard on a numeric field asks for numeric data while
                    // keeping the on-screen keyboard type as None, so a full keyboard is shown but
                    // the data is marked numeric.
                    if (this.DomainComponent != null && this.DomainComponent.CharacterType == IFWTextInputCharacterType.Numeric)
                    {
                        context = new IFWInputRequestContext(this, IFWInputDataType.Number);
                        context.DesiredInputKeyboardDataType = IFWInputDataType.None;
                    }

                    // ALPHANUMERIC and UNDEFINED request English; NUMPAD sets no DesiredLanguage.
                    context.DesiredLanguage = "en";

                    break;
                case IFWKeyboardType.NUMPAD:
                    // NUMPAD always asks for numeric data, whatever the domain component's
                    // character type.
                    context = new IFWInputRequestContext(this, IFWInputDataType.Number);
                    break;
                case IFWKeyboardType.UNDEFINED:
                    {
                        // With no domain component, UNDEFINED keeps the None context but still
                        // requests English.
                        if (this.DomainComponent != null)
                        {
                            // Character types not listed here keep the default None context.
                            switch (this.DomainComponent.CharacterType)
                            {
                                case IFWTextInputCharacterType.Alphabetic:
                                    context = new IFWInputRequestContext(this, IFWInputDataType.None);
                                    break;
                                case IFWTextInputCharacterType.Alphanumeric:
                                    context = new IFWInputRequestContext(this, IFWInputDataType.None);
                                    break;
                                case IFWTextInputCharacterType.Email:
                                    context = new IFWInputRequestContext(this, IFWInputDataType.Email);
                                    break;
                                case IFWTextInputCharacterType.Numeric:
                                    context = new IFWInputRequestContext(this, IFWInputDataType.Number);
                                    break;
                            }
                        }
                        context.DesiredLanguage = "en";
                        break;

                    }
            }

            // Keyboard language and flow direction are copied last, so they apply to whichever
            // context was built above.
            context.DesiredKeyboardLanguage = KeyboardLanguage;
            context.DesiredFlowDirection = FlowDirection;

            // The request is broadcast every time, even when the input is not in edition; keyboard
            // and language changes therefore also reach the input system outside editing.
            this.RaiseInputRequested(context);
        }
        #endregion

        #region Protected

        /// <summary>
        /// Validates the color change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">Requested value</param>
        /// <param name="strPropertyName">Name of the property</param>
        /// <returns>True if valid, otherwise false</returns>
        protected bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue, string strPropertyName)
        {
            // A null colour is rejected without a log entry.
            if (refRequestedValue == null)
            {
                return false;
            }

            // The colour is checked through its string form against IFWColor.ColorRegex. A
            // mismatch is logged under the given property name and rejected.
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, strPropertyName + " is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.High);

                return false;
            }

            // The old value is not compared, so assigning an equal valid colour still passes and
            // raises change events.
            return true;
        }
        #endregion

        #region Private

        /// <summary>
        /// Starts the password replacement timer
        /// </summary>
        protected void StartPasswordReplacementTimer()
        {
            // Any earlier timer is stopped and detached first, so at most one mask timer exists
            // and only the latest keystroke decides when masking happens.
            this.StopPasswordReplacementTimer();
            // The timer service is resolved on each start. ServicesLocator must be able to supply
            // IIFWTimerService whenever password mode is on and text is edited.
            IIFWTimerService timerService = this.ServicesLocator.Resolve<IIFWTimerService>();
            // The display time is read when the timer is created. A change to
            // PasswordReplacementCharDisplayTime takes effect from the next edit, not on a timer
            // already running.
            this.m_refPasswordReplacementCharTimer = timerService.CreateTimer(this.PasswordReplacementCharDisplayTime, 1);
            // The handler is attached before StartTimer so that an early elapse is not missed.
            this.m_refPasswordReplacementCharTimer.TimerElapsed += this.OnPasswordReplacementCharTimerElapsed;
            this.m_refPasswordReplacementCharTimer.StartTimer();
        }

        /// <summary>
        /// Stops the password replacement timer
        /// </summary>
        protected void StopPasswordReplacementTimer()
        {
            if (this.m_refPasswordReplacementCharTimer != null)
            {
                // The handler is detached before stopping, so no elapse is delivered after this
                // call. The field is then cleared so the next start sees no timer.
                this.m_refPasswordReplacementCharTimer.TimerElapsed -= this.OnPasswordReplacementCharTimerElapsed;
                this.m_refPasswordReplacementCharTimer.StopTimer();
                this.m_refPasswordReplacementCharTimer = null;
            }
        }

        /// <summary>
        /// Method that replace typed char by replacement char once elapsed time occured
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arfuments</param>
        protected void OnPasswordReplacementCharTimerElapsed(object sender, EventArgs e)
        {
            // The timer is released before masking. A new edit during masking then starts a fresh
            // timer instead of reusing this one.
            this.StopPasswordReplacementTimer();
            this.ReplacePasswordCharacters();
        }

        /// <summary>
        /// Replaces every displayed character by the password replacement char
        /// </summary>
        protected void ReplacePasswordCharacters()
        {
            // An empty display has nothing to mask, and this return avoids a useless property
            // write.
            if (this.TextToDisplay.Length == 0)
            {
                return;
            }

            // The previous guard value is saved and restored so that a call made from inside
            // another guarded update does not clear that caller's guard early.
            bool bOldValue = this.m_bInternalChangeTextToDisplay;
            this.m_bInternalChangeTextToDisplay = true;

            // Masks every displayed character, including the one the timer was keeping visible.
            // The length is unchanged.
            this.TextToDisplay = this.TextToDisplay.Aggregate(string.Empty, (current, t) => current + this.PasswordReplacementChar);

            this.m_bInternalChangeTextToDisplay = bOldValue;
        }
        #endregion

        #region Internal
        /// <summary>
        /// Updates text to display
        /// </summary>
        /// <param name="strText">Text to display</param>
        /// <param name="nOffset">cursor offset, from 0</param>
        /// <param name="nAddedLength">size of added text, 0 if nothing added</param>
        /// <param name="nRemovedLength">size of removed text, 0 if nothing removed</param>
        public void UpdateTextToDisplay(string strText, int nOffset = 0, int nAddedLength = 0, int nRemovedLength = 0)
        {
            // If we are going to modify text to display which is either text or password
            // while we update ourselves, it creates unwanted behavior.
            // So we will do nothing if we modify text internally.
            // Typicaly usecase : AutoCompleter wants to force text input with autocomplete
            // after typing characters.
            if (this.m_bInternalChangeTextToDisplay)
            {
                // A nested call made while this instance is already rewriting TextToDisplay is
                // ignored. The outer call's result is the one that stands.
                return;
            }

            // Raise the guard before any domain text is written. Writing DomainComponent.Text
            // raises TextChanged, which calls the parameterless UpdateTextToDisplay. That method
            // sees the flag set and returns, so it cannot overwrite the partly masked string built
            // below with a fully masked one.
            this.m_bInternalChangeTextToDisplay = true;

            // In password mode, DomainComponent holds the real characters and TextToDisplay holds
            // the masked form. The two are edited separately from the offset and length arguments.
            if (this.IsPasswordModeEnabled)
            {
                // Each edit restarts the mask timer, so the last typed character stays visible
                // until PasswordReplacementCharDisplayTime passes with no further edit.
                this.StartPasswordReplacementTimer();

                if (this.DomainComponent != null)
                {
                    // With no added or removed length, the edit is treated as a full replacement.
                    // strText becomes the new domain text as it is.
                    if (nAddedLength == 0 && nRemovedLength == 0)
                    {
                        this.DomainComponent.Text = strText;
                    }
                    else
                    {
                        // nStart and nEnd both equal nOffset. Removal and insertion happen at the
                        // same position, which is what replacing a selection needs.
                        int nStart = nOffset;
                        int nEnd = nOffset;
                        bool bAddedText = (nAddedLength == 0) ? false : true;
                        bool bRemovedText = (nRemovedLength == 0) ? false : true;
                        // Removal runs before insertion, so a replaced selection is handled in one
                        // call. Example: domain "abcd", offset 1, removed 2, added 1, strText
                        // "*x*". Remove(1,2) gives "ad", then Insert(1,"x") gives "axd".
                        if (bRemovedText)
                        {
                            DomainComponent.Text = DomainComponent.Text.Remove(nEnd, nRemovedLength);
                        }

                        // The inserted characters are taken from strText at the same offset. This
                        // assumes strText already contains the new characters at [nOffset, nOffset
                        // + nAddedLength).
                        if (bAddedText)
                        {
                            // Work on 'DOMAIN' text
                            string strTextAdded = strText.Substring(nStart, nAddedLength);
                            DomainComponent.Text = DomainComponent.Text.Insert(nStart, strTextAdded);

                            // Work on 'Password' one
                            string strPreviousValue = string.Empty;

                            // Rebuilds the display string: a mask character for every position
                            // before the insertion point, then strText as is from that point on.
                            // Example: displayed "***", 'x' typed at offset 3 gives strText
                            // "***x". Domain "abc" becomes "abcx", and the display stays "***x"
                            // until the timer masks it as "****".
                            for (int i = 0; i < strText.Length && i < nStart; i++)
                            {
                                strPreviousValue += this.PasswordReplacementChar;
                            }

                            // Characters after the inserted ones are copied from strText
                            // unchanged. Earlier positions are always masked here, whatever
                            // strText held at them.
                            strPreviousValue += strText.Substring(nStart, strText.Length - nStart);
                            strText = strPreviousValue;
                        }
                    }
                }
            }
            else if (this.DomainComponent != null)
            {
                // Outside password mode the domain text and the displayed text are the same
                // string.
                this.DomainComponent.Text = strText;
            }

            // Set last, so that TextToDisplay and its change event reflect the final string while
            // the guard is still raised.
            this.TextToDisplay = strText;

            // Lowered at the end so the next external edit is handled normally. An exception
            // thrown above would leave the guard raised.
            this.m_bInternalChangeTextToDisplay = false;
        }
        #endregion

        #region Destructor

        /// <summary>
        /// Destruction of the text input
        /// </summary>
        public override void Dispose()
        {
            // Leaving edition first lets InputReleased and StopEditing be raised while the base
            // object is still alive.
            this.StopEdition();
            // The timer is stopped so no mask callback reaches a disposed instance.
            this.StopPasswordReplacementTimer();

            base.Dispose();
        }
        #endregion
        #endregion
        #region Private
        #region Computers
        /// <summary>
        /// Computes font style from the current typeface and italic state
        /// </summary>
        protected void ComputeFontStyle()
        {
            // A null typeface counts as Normal style, and the Italic flag is then combined with it
            // by IFWFontHelper.
            FontStyle refTypefaceFontStyle = this.Font != null ? this.Font.Style : FontStyles.Normal;
            this.ResultingFontStyle = IFWFontHelper.ComputeFontStyle(refTypefaceFontStyle, this.Italic);
        }

        /// <summary>
        /// Computes font weight from the current typeface and bold state
        /// </summary>
        protected void ComputeFontWeight()
        {
            // A null typeface counts as Normal weight before the Bold flag is applied.
            var refTypefaceFontWeight = this.Font != null ? this.Font.Weight : FontWeights.Normal;
            this.ResultingFontWeight = IFWFontHelper.ComputeFontWeight(refTypefaceFontWeight, this.Bold);
        }

        /// <summary>
        /// Computes instruction font style from the current instruction typeface and italic state
        /// </summary>
        protected void ComputeInstructionFontStyle()
        {
            // Same rule for the instruction font: null counts as Normal style.
            FontStyle refTypefaceFontStyle = this.InstructionFont != null ? this.InstructionFont.Style : FontStyles.Normal;
            this.ResultingInstructionFontStyle = IFWFontHelper.ComputeFontStyle(refTypefaceFontStyle, this.InstructionItalic);
        }

        /// <summary>
        /// Computes instruction font weight from the current instruction typeface and bold state
        /// </summary>
        protected void ComputeInstructionFontWeight()
        {
            // Same rule for the instruction font: null counts as Normal weight.
            var refTypefaceFontWeight = this.InstructionFont != null ? this.InstructionFont.Weight : FontWeights.Normal;
            this.ResultingInstructionFontWeight = IFWFontHelper.ComputeFontWeight(refTypefaceFontWeight, this.InstructionBold);
        }

        #endregion
        #endregion
		#region SellaNex base architecture

        /// <summary>
        /// All defaults come from the field initializers: font size 18, margin 4, border 1, edit
        /// border 3, mask '*', display time 2000 ms.
        /// </summary>
        public IFWTextInputViewVM() :
            base()
        {
        }
        #endregion
    }
}
