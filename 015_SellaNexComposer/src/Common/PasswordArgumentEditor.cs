/*
 * Edits a password argument without showing the stored characters. The view reports each text
 * change through UpdateTextToDisplay, which applies the insertion or removal to a private clear
 * copy and sets TextToDisplay with earlier characters masked and the new ones visible. A
 * single-use timer then masks the whole display after PasswordReplacementCharDisplayTime. Gaining
 * focus clears the copy and the display. Losing focus stores the copy as an IFWEncryptedString
 * explicit value inside an undo action, or, when nothing was typed, shows the current edition
 * value's string form again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Timers;

using SellaNex.MVVM.ViewModel;



using SellaNex.Presentation.ViewModel;

using SellaNex.Composer.Extensibility.Helpers;

using SellaNex.Cryptography;

namespace SellaNex.Composer.Common
{
    public class PasswordArgumentEditor : DefaultActionArgumentEditor, IPasswordEditor
    {
        #region Properties and fields

        /// <summary>
        /// Duration during which the last character of the password displayed stay before being replaced by a default character.
        /// </summary>
        private const int PasswordReplacementCharDisplayTime = 2000;

        private bool m_bIgnoreEditonValueChanges;
        /// <summary>
        /// Clear text of the password typed since the editor last gained focus; it is only ever
        /// written to the design value in encrypted form.
        /// </summary>
        private string m_strInternalPasswordEdition;
        private string m_strNextTextToDisplay;
        /// <summary>
        /// Pending mask timer, null when none is running; StartPasswordReplacementTimer replaces
        /// it, so at most one is active.
        /// </summary>
        private IIFWTimer m_refPasswordReplacementCharTimer;

        protected string m_refTextToDisplay;
        public string TextToDisplay
        {
            get
            {
                return m_refTextToDisplay;
            }
            set
            {
                string refOldValue = m_refTextToDisplay;
                // ValidateTextToDisplayChange rejects an equal value, so assigning the current
                // text raises no notification or event.
                if (ValidateTextToDisplayChange(refOldValue, value))
                {
                    m_refTextToDisplay = value;

                    HandleTextToDisplayChanged(refOldValue, m_refTextToDisplay);

                    NotifyPropertyChanged("TextToDisplay");

                    RaiseTextToDisplayChanged(refOldValue, m_refTextToDisplay);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> TextToDisplayChanged;

        protected void RaiseTextToDisplayChanged(string refOldValue, string refNewValue)
        {
            if (TextToDisplayChanged != null)
            {
                TextToDisplayChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateTextToDisplayChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleTextToDisplayChanged(string refOldValue, string refNewValue)
        {

        }

        protected bool m_refIsInternalChangeTextToDisplay;
        /// <summary>
        /// True while the editor itself is setting TextToDisplay. UpdateTextToDisplay returns early
        /// while it is set, so a text change the view reports in response to the editor's own
        /// update is not applied to the clear copy a second time.
        /// </summary>
        public bool IsInternalChangeTextToDisplay
        {
            get
            {
                return m_refIsInternalChangeTextToDisplay;
            }
            protected set
            {
                bool refOldValue = m_refIsInternalChangeTextToDisplay;
                if (ValidateIsInternalChangeTextToDisplayChange(refOldValue, value))
                {
                    m_refIsInternalChangeTextToDisplay = value;

                    HandleIsInternalChangeTextToDisplayChanged(refOldValue, m_refIsInternalChangeTextToDisplay);

                    NotifyPropertyChanged("IsInternalChangeTextToDisplay");

                    RaiseIsInternalChangeTextToDisplayChanged(refOldValue, m_refIsInternalChangeTextToDisplay);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsInternalChangeTextToDisplayChanged;

        protected void RaiseIsInternalChangeTextToDisplayChanged(bool refOldValue, bool refNewValue)
        {
            if (IsInternalChangeTextToDisplayChanged != null)
            {
                IsInternalChangeTextToDisplayChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsInternalChangeTextToDisplayChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsInternalChangeTextToDisplayChanged(bool refOldValue, bool refNewValue)
        {

        }

        protected bool m_refIsFocused = false;
        public bool IsFocused
        {
            get
            {
                return m_refIsFocused;
            }
            set
            {
                bool refOldValue = m_refIsFocused;
                if (ValidateIsFocusedChange(refOldValue, value))
                {
                    m_refIsFocused = value;

                    HandleIsFocusedChanged(refOldValue, m_refIsFocused);

                    NotifyPropertyChanged("IsFocused");

                    RaiseIsFocusedChanged(refOldValue, m_refIsFocused);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsFocusedChanged;

        protected void RaiseIsFocusedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsFocusedChanged != null)
            {
                IsFocusedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsFocusedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsFocusedChanged(bool refOldValue, bool refNewValue)
        {
            // Gaining focus starts a fresh entry: the user retypes the whole password rather than
            // editing the stored one.
            if (refNewValue == true)
            {
                m_strInternalPasswordEdition = String.Empty;
                TextToDisplay = String.Empty;
            }
            else
            {
                // Commits only when something was typed in this focus session; otherwise the
                // stored value is kept and its string form shown again.
                if (!String.IsNullOrWhiteSpace(TextToDisplay) && !String.IsNullOrWhiteSpace(m_strInternalPasswordEdition))
                {
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Set password property in editor");

                    DesignExplicityValueVM refValueVM = new DesignExplicityValueVM(new IFWEncryptedString(m_strInternalPasswordEdition));

                    DesignNamedValue.SetValue(refValueVM);

                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
                else
                {
                    IFWEncryptedString encryptedString = EditionValue as IFWEncryptedString;

                    if (encryptedString != null)
                    {
                        TextToDisplay = encryptedString.ToString();
                    }
                }
            }
        }

        #endregion

        #region Initialize

        public PasswordArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument)
            : base(refServicesLocator, refDesignActionArgument)
        {
        }

        #endregion

        #region Handlers

        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            base.HandleEditionValueChanged(refOldValue, refNewValue);

            // Shows the string form of any encrypted value that becomes the edition value,
            // including the one written when focus is lost.
            IFWEncryptedString encryptedString = refNewValue as IFWEncryptedString;

            if (encryptedString != null)
            {
                TextToDisplay = encryptedString.ToString();
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// nOffset is where the change starts in strText; nAddedLength characters were inserted
        /// there and nRemovedLength removed. With both lengths zero, strText replaces the clear
        /// copy outright. Example: the copy is "abc" and the display is three replacement
        /// characters; the user types "d" at the end, so strText has length 4, offset is 3 and
        /// added is 1. The copy becomes "abcd", and the display shows three replacement characters
        /// followed by "d".
        /// </summary>
        public void UpdateTextToDisplay(string strText, int nOffset = 0, int nAddedLength = 0, int nRemovedLength = 0)
        {
            if (IsInternalChangeTextToDisplay)
            {
                return;
            }

            IsInternalChangeTextToDisplay = true;

            // Restarting the timer on every change means the full mask is applied only once the
            // user pauses for the whole display time.
            StartPasswordReplacementTimer();

            if (nAddedLength == 0 && nRemovedLength == 0)
            {
                m_strInternalPasswordEdition = strText;
            }
            else
            {
                int nStart = nOffset;
                int nRemovedEnd = nOffset;

                bool bIsAdd = nAddedLength != 0;
                bool bIsRemove = nRemovedLength != 0;

                // Removal comes before insertion at the same offset, so overwriting a selection
                // removes the old characters and inserts the new ones in their place. Example:
                // removing one character at offset 1 from "abcd" leaves "acd".
                if (bIsRemove)
                {
                    m_strInternalPasswordEdition = m_strInternalPasswordEdition.Remove(nRemovedEnd, nRemovedLength);
                }

                if (bIsAdd)
                {
                    string strExtract = strText.Substring(nStart, nAddedLength);

                    m_strInternalPasswordEdition = m_strInternalPasswordEdition.Insert(nStart, strExtract);

                    // Masks every character before the insertion point and keeps the rest of
                    // strText as reported, so the characters just typed stay readable until the
                    // timer fires.
                    string strMaskedText = String.Empty;

                    for (int i = 0; i < strText.Length && i < nStart; i++)
                    {
                        strMaskedText = strMaskedText + IFWEncryptedString.PasswordReplacementChar;
                    }

                    strMaskedText += strText.Substring(nStart, strText.Length - nStart);

                    strText = strMaskedText;
                }
            }

            TextToDisplay = strText;

            IsInternalChangeTextToDisplay = false;
        }

        /// <summary>
        /// Drops any running timer first, then resolves the timer service from the locator and
        /// creates a new timer with the display time.
        /// </summary>
        protected void StartPasswordReplacementTimer()
        {
            StopPasswordReplacementTimer();

            IIFWTimerService refTimerService = ServicesLocator.Resolve<IIFWTimerService>();

            m_refPasswordReplacementCharTimer = refTimerService.CreateTimer(PasswordReplacementCharDisplayTime, 1);

            m_refPasswordReplacementCharTimer.TimerElapsed += OnPasswordReplacementCharTimerElapsed;

            m_refPasswordReplacementCharTimer.StartTimer();
        }

        protected void StopPasswordReplacementTimer()
        {
            if (m_refPasswordReplacementCharTimer != null)
            {
                m_refPasswordReplacementCharTimer.TimerElapsed -= OnPasswordReplacementCharTimerElapsed;

                m_refPasswordReplacementCharTimer.StopTimer();

                m_refPasswordReplacementCharTimer = null;
            }
        }

        /// <summary>
        /// Releases the timer before masking, so the display is masked once per started timer.
        /// </summary>
        protected void OnPasswordReplacementCharTimerElapsed(object sender, EventArgs e)
        {
            StopPasswordReplacementTimer();

            ReplacePasswordCharacters();
        }

        /// <summary>
        /// Replaces every displayed character with the replacement character, keeping the length;
        /// an empty display is left as is. The flag is saved and restored rather than cleared, so
        /// masking that runs during an UpdateTextToDisplay call leaves that call's guard in place.
        /// </summary>
        protected void ReplacePasswordCharacters()
        {
            if (TextToDisplay.Length == 0)
            {
                return;
            }

            bool bInternalChangeTextToDisplay = IsInternalChangeTextToDisplay;

            IsInternalChangeTextToDisplay = true;

            TextToDisplay = TextToDisplay.Aggregate(String.Empty, (current, t) => current + IFWEncryptedString.PasswordReplacementChar);

            IsInternalChangeTextToDisplay = bInternalChangeTextToDisplay;
        }

        #endregion
    }
}
