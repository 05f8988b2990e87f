/*
 * View model for a text-entry activity. It holds the entered text, its length bounds and a chosen
 * character format, and checks input against regular expressions picked from that format or
 * supplied as a custom one. Every property setter follows the same sequence: a virtual Validate
 * hook decides whether the change is accepted, the field is stored, a virtual Handle hook reacts,
 * and then a property-changed notification and a typed event are raised. Changing CharacterType,
 * or switching UseCustomRegex off, refills the pair of internal regexes (whole text and single
 * character) through UpdateRegularExpressions. IsCharacterValid tests one keystroke against the
 * single-character pattern. IsTextValid tests length and the whole-text pattern, stores the result
 * in IsTextValidated and raises TextValidated or InvalidTextEntered as bubbling tree events.
 */
using System.Text.RegularExpressions;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Inputs.Contracts;
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Inputs.DomainComponents
{
    /// <summary>
    /// This domain component will be used to ask the user to enter a text.
    /// </summary>
    [IFWComposer(DisplayedName = "Text Input", IsBrowsable = true, Description = "IFWDefaultTextInputRequestorActivityDCVM")]
    [IFWDomainComponentDefinition(Name = "Text input", DefaultContractType = typeof(IIFWTextInputRequestorActivityContract))]
    public class IFWDefaultTextInputRequestorActivityDCVM : IFWActivityVM, IIFWTextInputRequestorActivityContract
    {
        #region Constants

        /// <summary>
        /// Matches any single line of text, including the empty string, because '.' excludes a
        /// newline. For example, "ab c!" matches, but a string with a newline in the middle does
        /// not. It is paired with the one-character pattern below, which is used for keystroke
        /// checks.
        /// </summary>
        public static Regex REGEX_ALPHANUMERIC_TEXT = new Regex(@"^(.*)$");
        public static Regex REGEX_ALPHANUMERIC_CHAR = new Regex(@"^.$");

        /// <summary>
        /// Rejects only the ASCII digits 0 to 9, so letters, spaces and punctuation pass. For
        /// example, "hello, world!" matches while "abc1" fails. The empty string also matches
        /// because of the star.
        /// </summary>
        public static Regex REGEX_ALPHABETIC_TEXT = new Regex(@"^([^0-9]*)$");
        public static Regex REGEX_ALPHABETIC_CHAR = new Regex(@"^[^0-9]$");

        /// <summary>
        /// Requires one or more word characters, dots, hyphens or ampersands, then '@', then the
        /// same set, a literal dot, and the same set again. Because the middle group may contain
        /// dots, the engine backtracks to a dot that still leaves a non-empty tail. Unlike the
        /// other whole-text patterns, this one does not match the empty string. The character
        /// pattern below adds '@' to the allowed set so the separator can be typed.
        /// </summary>
        public static Regex REGEX_EMAIL_TEXT = new Regex(@"^([\w\.\-\&]+)@([\w\.\-\&]+)\.([\w\.\-\&]+)$");
        public static Regex REGEX_EMAIL_CHAR = new Regex(@"^[\w@\.\-\&]$");

        /// <summary>
        /// Allows digits, dots and commas in any order and any count, including none. So "1,234.5"
        /// and "..," both match, while "-3" or "1e5" fail. No numeric parsing happens here.
        /// </summary>
        public static Regex REGEX_NUMERIC_TEXT = new Regex(@"^([0-9\.,]*)$");
        public static Regex REGEX_NUMERIC_CHAR = new Regex(@"^[0-9\.,]$");

        #endregion

        #region TreeEvents

        /// <summary>
        /// Static keys shared by every instance. The event accessors below register handlers
        /// against them, and the Raise methods build event args from them, all routed in bubbling
        /// mode.
        /// </summary>
        public static IFWTreeEvent TextChangedTreeEvent = new IFWTreeEvent("TextChanged", IFWRoutingMode.Bubbling); 
        public static IFWTreeEvent InvalidTextEnteredTreeEvent = new IFWTreeEvent("InvalidTextEntered", IFWRoutingMode.Bubbling);
        public static IFWTreeEvent TextValidatedTreeEvent = new IFWTreeEvent("TextValidated", IFWRoutingMode.Bubbling); 
        
        #endregion

        #region Attributes

        /// <summary>
        /// True only while SetText or EmptyField is assigning Text. IsTextValid reads it and
        /// returns the cached IsTextValidated instead of re-checking, which affects code reached
        /// from inside the Text setter, such as TextChanged listeners.
        /// </summary>
        protected bool m_bIsInternalChangeOfText;
        /// <summary>
        /// Starts as the empty string, so an untouched field has length zero.
        /// </summary>
        protected string m_refText = "";
        /// <summary>
        /// Starts true, so the field reads as valid until IsTextValid first runs, even though empty
        /// text could fail the minimum-length or email checks.
        /// </summary>
        protected bool m_refIsTextValidated = true;
        /// <summary>
        /// Left at the enum's default value. The internal regexes are only derived from it once
        /// CharacterType actually changes, so the starting pair comes from the alphanumeric
        /// initializers below.
        /// </summary>
        protected IFWTextInputCharacterType m_refCharacterType;
        protected int m_refMinCharacterNumber;
        /// <summary>
        /// Default upper bound of 500 characters. The setter refuses zero or negative values, so
        /// this value stays positive.
        /// </summary>
        protected int m_refMaxCharacterNumber = 500;
        protected bool m_refUseCustomRegex;
        /// <summary>
        /// Custom whole-text pattern. IsTextValid consults it only when UseCustomRegex is true, and
        /// it is cleared when that flag is switched off.
        /// </summary>
        protected Regex m_refCharacterTypeRegEx;
        /// <summary>
        /// Internal pair that UpdateRegularExpressions keeps in step with CharacterType: the first
        /// tests the whole text, the second tests one keystroke.
        /// </summary>
        protected Regex m_refInternalCharacterTypeRegEx = REGEX_ALPHANUMERIC_TEXT;
        protected Regex m_refInternalCharacterTypeCharRegEx = REGEX_ALPHANUMERIC_CHAR;
        #endregion

        #region Properties

        /// <summary>
        /// The text entered by the user with the keyboard.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the entered text", DisplayedName = "Text", Category = "Text Input", IsBrowsable = true)]
        public string Text
        {
            get
            {
                return m_refText;
            }

            set
            {
                // The old value is captured before assignment so that the hook and the TextChanged
                // tree event receive both values. The new text is not checked for validity here;
                // that happens only in IsTextValid.
                var refOldValue = this.m_refText;
                if (ValidateTextChange(refOldValue, value))
                {
                    m_refText = value;
                    this.HandleTextChanged(refOldValue, this.m_refText);
                    base.NotifyPropertyChanged("Text");
                    RaiseTextChanged(refOldValue, this.m_refText);
                }
            }
        }

        /// <summary>
        /// Accepts any value that differs from the current text, including null. Assigning the same
        /// string is ignored and raises no notification or event.
        /// </summary>
        protected virtual bool ValidateTextChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Empty hook that runs after the field is stored and before notifications. Subclasses can
        /// override it to react to the new text.
        /// </summary>
        protected virtual void HandleTextChanged(string refOldValue, string refNewValue) { }

        /// <summary>
        /// Indicates the text is valid or not.
        /// </summary>
        [IFWComposer(Description = "Indicates the text is valid", DisplayedName = "IsTextValidated", Category = "State", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public bool IsTextValidated
        {
            get
            {
                return m_refIsTextValidated;
            }

            // The setter is protected so that only IsTextValid, or a subclass, sets validity.
            // Because of the change guard, repeated failures leave the value as it is and fire no
            // IsTextValidatedChanged.
            protected set
            {
                var refOldValue = this.m_refIsTextValidated;
                if (ValidateIsTextValidatedChange(refOldValue, value))
                {
                    m_refIsTextValidated = value;
                    this.HandleIsTextValidatedChanged(refOldValue, this.m_refIsTextValidated);
                    base.NotifyPropertyChanged("IsTextValidated");
                    RaiseIsTextValidatedChanged(refOldValue, this.m_refIsTextValidated);
                }
            }
        }
        /// <summary>
        /// Plain CLR event rather than a tree event, so it reaches only direct subscribers and does
        /// not bubble the way TextChanged does.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsTextValidatedChanged;
        protected void RaiseIsTextValidatedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsTextValidatedChanged != null)
            {
                IsTextValidatedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateIsTextValidatedChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        protected virtual void HandleIsTextValidatedChanged(bool refOldValue, bool refNewValue) { }

        /// <summary>
        /// You can allow the user to enter only some kind of characters with this DC.
        /// </summary>
        [IFWComposer(Description = "Indicates the expected character type in this field", DisplayedName = "Expected format", Category = "Characters", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public IFWTextInputCharacterType CharacterType
        {
            get
            {
                return m_refCharacterType;
            }

            set
            {
                var refOldValue = this.m_refCharacterType;
                if (ValidateCharacterTypeChange(refOldValue, value))
                {
                    m_refCharacterType = value;
                    this.HandleCharacterTypeChanged(refOldValue, this.m_refCharacterType);
                    base.NotifyPropertyChanged("CharacterType");
                    RaiseCharacterTypeChanged(refOldValue, this.m_refCharacterType);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWTextInputCharacterType> CharacterTypeChanged;
        protected void RaiseCharacterTypeChanged(IFWTextInputCharacterType refOldValue, IFWTextInputCharacterType refNewValue)
        {
            if (CharacterTypeChanged != null)
            {
                CharacterTypeChanged(this, new IFWPropertyChangedEventArgs<IFWTextInputCharacterType>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateCharacterTypeChange(IFWTextInputCharacterType refOldValue, IFWTextInputCharacterType refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        /// <summary>
        /// Changing the format immediately swaps the internal regex pair. CharacterTypeRegEx is not
        /// touched, so with UseCustomRegex on, the custom pattern still governs whole-text checks
        /// while keystroke checks follow the new format.
        /// </summary>
        protected virtual void HandleCharacterTypeChanged(IFWTextInputCharacterType refOldValue, IFWTextInputCharacterType refNewValue)
        {
            UpdateRegularExpressions();
        }

        /// <summary>
        /// You can fix the minimum number character of the word that will be entered by the user.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0.0, Precision = 1.0)]
        [IFWComposer(Description = "Indicates the minimum number of characters in this field", DisplayedName = "Min characters", Category = "Characters", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public int MinCharacterNumber
        {
            get
            {
                return m_refMinCharacterNumber;
            }

            set
            {
                var refOldValue = this.m_refMinCharacterNumber;
                if (ValidateMinCharacterNumberChange(refOldValue, value))
                {
                    m_refMinCharacterNumber = value;
                    this.HandleMinCharacterNumberChanged(refOldValue, this.m_refMinCharacterNumber);
                    base.NotifyPropertyChanged("MinCharacterNumber");
                    RaiseMinCharacterNumberChanged(refOldValue, this.m_refMinCharacterNumber);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> MinCharacterNumberChanged;
        protected void RaiseMinCharacterNumberChanged(int refOldValue, int refNewValue)
        {
            if (MinCharacterNumberChanged != null)
            {
                MinCharacterNumberChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Accepts any different value, including negatives or values above MaxCharacterNumber. The
        /// two bounds are not checked against each other here.
        /// </summary>
        protected virtual bool ValidateMinCharacterNumberChange(int refOldValue, int refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        protected virtual void HandleMinCharacterNumberChanged(int refOldValue, int refNewValue) { }

        /// <summary>
        /// You can fix the maximum number character of the word that will be entered by the user.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0.0, Precision = 1.0)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the maximum number of characters allowed in this field", DisplayedName = "Max characters", Category = "Characters", IsBrowsable = true)]
        public int MaxCharacterNumber
        {
            get
            {
                return m_refMaxCharacterNumber;
            }

            set
            {
                var refOldValue = this.m_refMaxCharacterNumber;
                if (ValidateMaxCharacterNumberChange(refOldValue, value))
                {
                    m_refMaxCharacterNumber = value;
                    this.HandleMaxCharacterNumberChanged(refOldValue, this.m_refMaxCharacterNumber);
                    base.NotifyPropertyChanged("MaxCharacterNumber");
                    RaiseMaxCharacterNumberChanged(refOldValue, this.m_refMaxCharacterNumber);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> MaxCharacterNumberChanged;
        protected void RaiseMaxCharacterNumberChanged(int refOldValue, int refNewValue)
        {
            if (MaxCharacterNumberChanged != null)
            {
                MaxCharacterNumberChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateMaxCharacterNumberChange(int refOldValue, int refRequestedValue)
        {
            // A new maximum is taken only if it differs from the current one and is strictly
            // positive. For example, setting 0 or -5 leaves 500 in place with no notification.
            return refOldValue != refRequestedValue && refRequestedValue > 0;
        }
        protected virtual void HandleMaxCharacterNumberChanged(int refOldValue, int refNewValue) { }

        /// <summary>
        /// Indicates if you want to use the regular expression you fixed as the property CharacterTypeRegEx.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if we use custom regex to validate this field.", DisplayedName = "Use custom regular expression", Category = "Characters", IsBrowsable = true)]
        public bool UseCustomRegex
        {
            get
            {
                return m_refUseCustomRegex;
            }

            set
            {
                var refOldValue = this.m_refUseCustomRegex;
                if (ValidateUseCustomRegexChange(refOldValue, value))
                {
                    m_refUseCustomRegex = value;
                    this.HandleUseCustomRegexChanged(refOldValue, this.m_refUseCustomRegex);
                    base.NotifyPropertyChanged("UseCustomRegex");
                    RaiseUseCustomRegexChanged(refOldValue, this.m_refUseCustomRegex);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> UseCustomRegexChanged;
        protected void RaiseUseCustomRegexChanged(bool refOldValue, bool refNewValue)
        {
            if (UseCustomRegexChanged != null)
            {
                UseCustomRegexChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateUseCustomRegexChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        /// <summary>
        /// Switching on seeds the custom pattern with the current internal whole-text regex when
        /// none is set, so validation behaves as before until a custom pattern is supplied.
        /// Switching off clears the custom pattern and rebuilds the internal pair.
        /// </summary>
        protected virtual void HandleUseCustomRegexChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                if (CharacterTypeRegEx == null)
                {
                    CharacterTypeRegEx = InternalCharacterTypeRegEx;
                }
            }
            else
            {
                CharacterTypeRegEx = null;
                // When CharacterType is one of the four handled formats, this re-derives the
                // internal pair from it, overwriting any pattern assigned directly to the internal
                // properties while custom mode was on.
                UpdateRegularExpressions();
            }
        }

        /// <summary>
        /// You can fix your custom Regular Expression with this property.
        /// </summary>
        [IFWComposer(Description = "Indicates the regex to validate this field", DisplayedName = "Regular expression", Category = "Characters", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Regex CharacterTypeRegEx
        {
            get
            {
                return m_refCharacterTypeRegEx;
            }

            set
            {
                var refOldValue = this.m_refCharacterTypeRegEx;
                if (ValidateCharacterTypeRegExChange(refOldValue, value))
                {
                    m_refCharacterTypeRegEx = value;
                    this.HandleCharacterTypeRegExChanged(refOldValue, this.m_refCharacterTypeRegEx);
                    base.NotifyPropertyChanged("CharacterTypeRegEx");
                    RaiseCharacterTypeRegExChanged(refOldValue, this.m_refCharacterTypeRegEx);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Regex> CharacterTypeRegExChanged;
        protected void RaiseCharacterTypeRegExChanged(Regex refOldValue, Regex refNewValue)
        {
            if (CharacterTypeRegExChanged != null)
            {
                CharacterTypeRegExChanged(this, new IFWPropertyChangedEventArgs<Regex>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateCharacterTypeRegExChange(Regex refOldValue, Regex refRequestedValue)
        {
            // Compares references, so a new Regex object with an identical pattern still counts as
            // a change and raises notifications.
            return !(refOldValue == refRequestedValue);
        }
        protected virtual void HandleCharacterTypeRegExChanged(Regex refOldValue, Regex refNewValue) { }

        /// <summary>
        /// You can fix the internal Regular Expression with this property.
        /// </summary>
        public Regex InternalCharacterTypeRegEx
        {
            get
            {
                return m_refInternalCharacterTypeRegEx;
            }

            // The public setter lets callers replace the whole-text pattern directly.
            // UpdateRegularExpressions overwrites it on the next format change.
            set
            {
                var refOldValue = this.m_refInternalCharacterTypeRegEx;
                if (ValidateInternalCharacterTypeRegExChange(refOldValue, value))
                {
                    m_refInternalCharacterTypeRegEx = value;
                    this.HandleInternalCharacterTypeRegExChanged(refOldValue, this.m_refInternalCharacterTypeRegEx);
                    base.NotifyPropertyChanged("InternalCharacterTypeRegEx");
                    RaiseInternalCharacterTypeRegExChanged(refOldValue, this.m_refInternalCharacterTypeRegEx);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Regex> InternalCharacterTypeRegExChanged;
        protected void RaiseInternalCharacterTypeRegExChanged(Regex refOldValue, Regex refNewValue)
        {
            if (InternalCharacterTypeRegExChanged != null)
            {
                InternalCharacterTypeRegExChanged(this, new IFWPropertyChangedEventArgs<Regex>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateInternalCharacterTypeRegExChange(Regex refOldValue, Regex refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        protected virtual void HandleInternalCharacterTypeRegExChanged(Regex refOldValue, Regex refNewValue) { }

        /// <summary>
        /// You can fix the internal Regular Expression with this property, but the difference with the property "InternalCharacterTypeRegEx"
        /// is that this property concerns only one character, it doesn't work with the whole text!
        /// </summary>
        public Regex InternalCharacterTypeCharRegEx
        {
            get
            {
                return m_refInternalCharacterTypeCharRegEx;
            }

            // The same applies to the single-character pattern used by IsCharacterValid: a direct
            // assignment lasts until the format next changes.
            set
            {
                var refOldValue = this.m_refInternalCharacterTypeCharRegEx;
                if (ValidateInternalCharacterTypeCharRegExChange(refOldValue, value))
                {
                    m_refInternalCharacterTypeCharRegEx = value;
                    this.HandleInternalCharacterTypeCharRegExChanged(refOldValue, this.m_refInternalCharacterTypeCharRegEx);
                    base.NotifyPropertyChanged("InternalCharacterTypeCharRegEx");
                    RaiseInternalCharacterTypeCharRegExChanged(refOldValue, this.m_refInternalCharacterTypeCharRegEx);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Regex> InternalCharacterTypeCharRegExChanged;
        protected void RaiseInternalCharacterTypeCharRegExChanged(Regex refOldValue, Regex refNewValue)
        {
            if (InternalCharacterTypeCharRegExChanged != null)
            {
                InternalCharacterTypeCharRegExChanged(this, new IFWPropertyChangedEventArgs<Regex>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateInternalCharacterTypeCharRegExChange(Regex refOldValue, Regex refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        protected virtual void HandleInternalCharacterTypeCharRegExChanged(Regex refOldValue, Regex refNewValue) { }

        #endregion

        #region TreeEventHandlers

        /// <summary>
        /// TextChanged Event.
        /// </summary>
        [IFWComposer(Category = "Text Input", SubCategory = " ", Family = " ", DisplayedName = "Text is updated", Description = "Raised every time a character is typed into this Text Input asset.", IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Text changed")]
        public event IFWTreeEventHandler<string, string> TextChanged
        {
            add
            {
                AddTreeEventHandler(TextChangedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(TextChangedTreeEvent, value);
            }
        }
        /// <summary>
        /// Raised from the Text setter after the property-changed notification, carrying the old
        /// and new text. When the change came from SetText or EmptyField, m_bIsInternalChangeOfText
        /// is still true at this point.
        /// </summary>
        protected void RaiseTextChanged(string strOldText, string strNewText)
        {
            this.RaiseEvent(new IFWTreeEventArgs<string, string>(IFWDefaultTextInputRequestorActivityDCVM.TextChangedTreeEvent, this, strOldText, strNewText));
        }


        /// <summary>
        /// InvalidCharacterEntered Event. 
        /// </summary>
        [IFWComposer(Category = "Text Input", SubCategory = "Validation", Family = " ", DisplayedName = "Identifies an invalid character", Description = "Raised as soon as a user types a character outside the scope of the regular expression or expected character format.", IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when an invalid char has been entered")]
        public event IFWInvalidCharacterEnteredTreeEventHandler InvalidCharacterEntered
        {
            add
            {
                // Registers against a key owned by IFWInvalidCharacterEnteredTreeEventArgs rather
                // than one of this class's static events.
                AddTreeEventHandler(IFWInvalidCharacterEnteredTreeEventArgs.INVALID_CHARACTER_ENTERED, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWInvalidCharacterEnteredTreeEventArgs.INVALID_CHARACTER_ENTERED, value);
            }
        }
        /// <summary>
        /// Called only by IsCharacterValid, which passes the rejected character.
        /// </summary>
        protected void RaiseInvalidCharacterEntered(char refInvalidCharacter)
        {
            RaiseEvent(new IFWInvalidCharacterEnteredTreeEventArgs(this, refInvalidCharacter));
        }


        /// <summary>
        /// InvalidTextEntered Event. 
        /// </summary>
        [IFWComposer(Category = "Text Input", SubCategory = "Validation", Family = " ", DisplayedName = "Identifies invalid text", Description = "Raised when this Text Input asset loses focus. Occurs when overall text violates expected character format or length presets.", IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when an invalid text has been entered")]
        public event IFWTreeEventHandler InvalidTextEntered
        {
            add
            {
                AddTreeEventHandler(IFWDefaultTextInputRequestorActivityDCVM.InvalidTextEnteredTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWDefaultTextInputRequestorActivityDCVM.InvalidTextEnteredTreeEvent, value);
            }
        }
        /// <summary>
        /// Raised by IsTextValid on every failed check, even when IsTextValidated was already false
        /// and so did not change.
        /// </summary>
        protected void RaiseInvalidTextEntered()
        {
            RaiseEvent(new IFWTreeEventArgs(IFWDefaultTextInputRequestorActivityDCVM.InvalidTextEnteredTreeEvent, this));
        }


        /// <summary>
        /// TextValidated Event. 
        /// </summary>
        [IFWComposer(Category = "Text Input", SubCategory = "Validation", Family = " ", DisplayedName = "Validates the entered text", Description = "Raised when this Text Input asset loses focus and the text is found to be valid.", IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the text is validated.")]
        public event IFWTreeEventHandler TextValidated
        {
            add
            {
                AddTreeEventHandler(IFWDefaultTextInputRequestorActivityDCVM.TextValidatedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWDefaultTextInputRequestorActivityDCVM.TextValidatedTreeEvent, value);
            }
        }
        /// <summary>
        /// Raised by IsTextValid on every successful check, not just on a change from invalid to
        /// valid.
        /// </summary>
        protected void RaiseTextValidated()
        {
            RaiseEvent(new IFWTreeEventArgs(IFWDefaultTextInputRequestorActivityDCVM.TextValidatedTreeEvent, this));
        }

        #endregion
        #region CustomMethods

        /// <summary>
        /// Maps CharacterType to the matching whole-text and single-character patterns. Each
        /// assignment goes through its property setter, so listeners are notified only when the
        /// pattern object actually changes.
        /// </summary>
        protected void UpdateRegularExpressions()
        {
            // There is no default case, so a format value outside these four leaves both patterns
            // as they were.
            switch (CharacterType)
            {
                case IFWTextInputCharacterType.Alphabetic:
                    InternalCharacterTypeRegEx = IFWDefaultTextInputRequestorActivityDCVM.REGEX_ALPHABETIC_TEXT;
                    InternalCharacterTypeCharRegEx = IFWDefaultTextInputRequestorActivityDCVM.REGEX_ALPHABETIC_CHAR;
                    break;
                case IFWTextInputCharacterType.Alphanumeric:
                    InternalCharacterTypeRegEx = IFWDefaultTextInputRequestorActivityDCVM.REGEX_ALPHANUMERIC_TEXT;
                    InternalCharacterTypeCharRegEx = IFWDefaultTextInputRequestorActivityDCVM.REGEX_ALPHANUMERIC_CHAR;
                    break;
                case IFWTextInputCharacterType.Email:
                    InternalCharacterTypeRegEx = IFWDefaultTextInputRequestorActivityDCVM.REGEX_EMAIL_TEXT;
                    InternalCharacterTypeCharRegEx = IFWDefaultTextInputRequestorActivityDCVM.REGEX_EMAIL_CHAR;
                    break;
                case IFWTextInputCharacterType.Numeric:
                    InternalCharacterTypeRegEx = IFWDefaultTextInputRequestorActivityDCVM.REGEX_NUMERIC_TEXT;
                    InternalCharacterTypeCharRegEx = IFWDefaultTextInputRequestorActivityDCVM.REGEX_NUMERIC_CHAR;
                    break;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Set the text and checks its validity
        /// </summary>
        /// <param name="bParameter">
        /// New text
        /// </param>
        [IFWComposer(Category = "Text Input", SubCategory = " ", Family = " ", DisplayedName = "Set text", Description = "Set text", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Set text")]
        public void SetText([IFWViewModelInterfaceMethodArgument(Description = "New text")][IFWComposer(DisplayedName = "New text")] string bParameter)
        {
            // The flag brackets the assignment so that any IsTextValid call made from inside the
            // setter, such as one from a TextChanged handler, returns the stored state instead of
            // running a full check and raising validation events mid-change.
            m_bIsInternalChangeOfText = true;
            Text = bParameter;
            m_bIsInternalChangeOfText = false;

            // Runs after the flag is cleared, so the full check happens once, here. It runs even
            // when the text was unchanged and the setter did nothing. For example, with Numeric
            // format, SetText("12a") stores the text, then fails the pattern and raises
            // InvalidTextEntered.
            IsTextValid();
        }

        /// <summary>
        /// Delete all characters in the input field
        /// </summary>
        [IFWComposer(Category = "Text Input", SubCategory = " ", Family = " ", DisplayedName = "Empty text field", Description = "Empty text field", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Empty text field")]
        public void EmptyField()
        {
            // Unlike SetText, no validity check follows, so IsTextValidated keeps whatever value
            // the last IsTextValid produced.
            m_bIsInternalChangeOfText = true;
            Text = "";
            m_bIsInternalChangeOfText = false;
        }


        /// <summary>
        /// Check if the character is authorized or not.
        /// </summary>
        /// <param name="refCharacter">The character we want to validate with the regular expression of the possible character the user can enter.</param>
        /// <returns>True/False according to the fact if the character match the regular expression of the developer.</returns>
        public bool IsCharacterValid(char refCharacter)
        {
            // Converts the character to a one-character string and tests it against the
            // single-character internal pattern, which is used even when UseCustomRegex is on. For
            // example, with Numeric format '7' and ',' pass, while 'x' fails and raises
            // InvalidCharacterEntered. Neither Text nor IsTextValidated is changed.
            bool bRet = InternalCharacterTypeCharRegEx.IsMatch(refCharacter.ToString());

            if (!bRet)
            {
                RaiseInvalidCharacterEntered(refCharacter);
            }

            return bRet;
        }

        /// <summary>
        /// Check if the text is authorized or not.
        /// </summary>
        /// <returns>True/False according to the fact if the word match the regular expression of the developer.</returns>
        public bool IsTextValid()
        {
            //In case of internal change of Text, do not re-check it
            if (m_bIsInternalChangeOfText) return IsTextValidated;

            // A null Text counts as zero characters. The bounds are inclusive: with Min 2 and Max
            // 5, lengths 2 through 5 pass, while "a" and "abcdef" fail.
            int iCount = Text != null ? Text.Length : 0;
            bool isTextValid = iCount >= MinCharacterNumber && iCount <= MaxCharacterNumber;

            // Null is replaced by the empty string for matching, so the pattern judges a null Text
            // the same as "".
            string strText = Text ?? string.Empty;

            // Custom mode uses CharacterTypeRegEx; otherwise the internal whole-text pattern is
            // used. The length result and the pattern result must both hold.
            if (UseCustomRegex)
            {
                this.IsTextValidated = isTextValid && CharacterTypeRegEx.IsMatch(strText);
            }
            else
            {
                this.IsTextValidated = isTextValid && InternalCharacterTypeRegEx.IsMatch(strText);
            }

            // Reads back the property just set. Its setter ignores unchanged values, so
            // IsTextValidatedChanged fires only on a transition, whereas one of the two tree
            // events below fires on every call.
            if (IsTextValidated)
            {
                RaiseTextValidated();
            }
            else
            {
                RaiseInvalidTextEntered();
            }

            return this.IsTextValidated;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// All state comes from the field initializers, which run before this body: alphanumeric
        /// patterns, empty text, a valid state and a maximum of 500.
        /// </summary>
        public IFWDefaultTextInputRequestorActivityDCVM() : base()
        {

        }
        #endregion
    }
}
