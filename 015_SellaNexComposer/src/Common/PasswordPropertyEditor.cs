/*
 * Password editor for a design property that keeps the typed password in a private string, while
 * the view binds to TextToDisplay, which shows masked characters. UpdateTextToDisplay receives the
 * view's text together with an edit offset and lengths, patches the stored password, and rebuilds
 * the display with every character before the offset masked. Each edit restarts a timer, and when
 * it elapses the whole display is masked. Gaining focus clears both strings. Losing focus writes a
 * non-blank password to the property as an IFWEncryptedString inside one undo action; otherwise
 * the display falls back to the current edition value's text. IsInternalChangeTextToDisplay blocks
 * re-entry while the editor rewrites the display itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SellaNex.Composer.Extensibility; 
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Cryptography;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Timers;

namespace SellaNex.Composer.Common
{
    public class PasswordPropertyEditor : DefaultPropertyEditor, IPasswordEditor
    {
        #region Private

        /// <summary>
        /// Delay handed to the timer service before ReplacePasswordCharacters masks the visible
        /// text.
        /// </summary>
        private const int PasswordReplacementCharDisplayTime = 2000;

        #endregion

        #region TextToDisplay

        #region Private

        /// <summary>
        /// Backing delegate for TextToDisplayChanged, updated only through the compare-exchange
        /// loops below.
        /// </summary>
        private IFWPropertyChangedEventHandler<string> m_evtTextToDisplayChanged;

        #endregion

        #region Protected

        /// <summary>
        /// The text the view shows, which is masked or partly visible; it is never the stored
        /// password.
        /// </summary>
        protected string m_refTextToDisplay;

        #endregion

        #region Public

        /// <summary>
        /// property TextToDisplay.
        /// Displayable text
        /// </summary>
        public string TextToDisplay
        {
            get { return m_refTextToDisplay; }
            set
            {
                string refOldValue = m_refTextToDisplay;
                // By default, validation rejects an equal value, so assigning the same text raises
                // nothing; overrides can veto other changes.
                if (ValidateTextToDisplayChange(refOldValue, value))
                {
                    m_refTextToDisplay = value;
                    HandleTextToDisplayChanged(refOldValue, m_refTextToDisplay);
                    NotifyPropertyChanged("TextToDisplay");
                    RaiseTextToDisplayChanged(refOldValue, m_refTextToDisplay);
                }
            }
        }

        /// <summary>
        /// event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string>
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> TextToDisplayChanged
        {
            add
            {
                // Lock-free subscribe: it snapshots the delegate, builds the combined delegate,
                // and swaps it in only if the field still holds the snapshot; otherwise it retries
                // with whatever another thread stored.
                IFWPropertyChangedEventHandler<String> eventTmp = m_evtTextToDisplayChanged;
                IFWPropertyChangedEventHandler<String> eventPrev;
                do
                {
                    eventPrev = eventTmp;
                    eventTmp = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<String>>(ref m_evtTextToDisplayChanged, eventPrev + value, eventPrev);
                } while (eventTmp != eventPrev);
            }
            remove
            {
                // Same retry loop as add, but it subtracts the handler.
                IFWPropertyChangedEventHandler<String> eventTmp = m_evtTextToDisplayChanged;
                IFWPropertyChangedEventHandler<String> eventPrev;
                do
                {
                    eventPrev = eventTmp;
                    eventTmp = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<String>>(ref m_evtTextToDisplayChanged, eventPrev - value, eventPrev);
                } while (eventTmp != eventPrev);
            }
        }

        /// <summary>
        /// Method RaiseTextToDisplayChanged
        /// </summary>
        /// <param name="refOldValue">String</param>
        /// <param name="refNewValue">String</param>
        protected void RaiseTextToDisplayChanged(String refOldValue, String refNewValue)
        {
            if (m_evtTextToDisplayChanged != null)
            {
                m_evtTextToDisplayChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Method ValidateTextToDisplayChange
        /// </summary>
        /// <param name="refOldValue">String</param>
        /// <param name="refRequestedValue">String</param>
        /// <returns>Boolean</returns>
        protected virtual bool ValidateTextToDisplayChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Method HandleTextToDisplayChanged
        /// </summary>
        /// <param name="refOldValue">String</param>
        /// <param name="refNewValue">String</param>
        protected virtual void HandleTextToDisplayChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #endregion

        #region IsInternalChangeTextToDisplay

        #region Private

        private IFWPropertyChangedEventHandler<bool> m_evtIsInternalChangeTextToDisplayChanged;

        #endregion

        #region Protected

        /// <summary>
        /// True while the editor itself is rewriting TextToDisplay.
        /// </summary>
        protected bool m_refIsInternalChangeTextToDisplay;

        #endregion

        #region Public

        /// <summary>
        /// property IsInternalChangeTextToDisplay.
        /// 
        /// </summary>
        public bool IsInternalChangeTextToDisplay
        {
            get { return m_refIsInternalChangeTextToDisplay; }
            // Only this class or subclasses toggle it, around UpdateTextToDisplay and
            // ReplacePasswordCharacters.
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

        /// <summary>
        /// event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsInternalChangeTextToDisplayChanged
        {
            add
            {
                // Same compare-exchange subscription loop as TextToDisplayChanged.
                IFWPropertyChangedEventHandler<Boolean> eventTmp = m_evtIsInternalChangeTextToDisplayChanged;
                IFWPropertyChangedEventHandler<Boolean> eventPrev;
                do
                {
                    eventPrev = eventTmp;
                    eventTmp = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<Boolean>>(ref m_evtIsInternalChangeTextToDisplayChanged, eventPrev + value, eventPrev);
                } while (eventTmp != eventPrev);
            }
            remove
            {
                IFWPropertyChangedEventHandler<Boolean> eventTmp = m_evtIsInternalChangeTextToDisplayChanged;
                IFWPropertyChangedEventHandler<Boolean> eventPrev;
                do
                {
                    eventPrev = eventTmp;
                    eventTmp = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<Boolean>>(ref m_evtIsInternalChangeTextToDisplayChanged, eventPrev - value, eventPrev);
                } while (eventTmp != eventPrev);
            }
        }

        /// <summary>
        /// Method RaiseIsInternalChangeTextToDisplayChanged
        /// </summary>
        /// <param name="refOldValue">Boolean</param>
        /// <param name="refNewValue">Boolean</param>
        protected void RaiseIsInternalChangeTextToDisplayChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (m_evtIsInternalChangeTextToDisplayChanged != null)
            {
                m_evtIsInternalChangeTextToDisplayChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Method ValidateIsInternalChangeTextToDisplayChange
        /// </summary>
        /// <param name="refOldValue">Boolean</param>
        /// <param name="refRequestedValue">Boolean</param>
        /// <returns>Boolean</returns>
        protected virtual bool ValidateIsInternalChangeTextToDisplayChange(Boolean refOldValue, Boolean refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Method HandleIsInternalChangeTextToDisplayChanged
        /// </summary>
        /// <param name="refOldValue">Boolean</param>
        /// <param name="refNewValue">Boolean</param>
        protected virtual void HandleIsInternalChangeTextToDisplayChanged(Boolean refOldValue, Boolean refNewValue)
        {
        }

        #endregion

        #endregion

        #region IsFocused

        #region Private

        private IFWPropertyChangedEventHandler<bool> m_evtIsFocusedChanged;

        #endregion

        #region Protected

        /// <summary>
        /// Focus state pushed in through IsFocused; changes drive the commit logic in
        /// HandleIsFocusedChanged.
        /// </summary>
        protected bool m_refIsFocused;

        #endregion

        #region Public

        /// <summary>
        /// property IsFocused.
        /// 
        /// </summary>
        public bool IsFocused
        {
            get { return m_refIsFocused; }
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

        /// <summary>
        /// event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsFocusedChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<Boolean> eventTmp = m_evtIsFocusedChanged;
                IFWPropertyChangedEventHandler<Boolean> eventPrev;
                do
                {
                    eventPrev = eventTmp;
                    eventTmp = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<Boolean>>(ref m_evtIsFocusedChanged, eventPrev + value, eventPrev);
                } while (eventTmp != eventPrev);
            }
            remove
            {
                IFWPropertyChangedEventHandler<Boolean> eventTmp = m_evtIsFocusedChanged;
                IFWPropertyChangedEventHandler<Boolean> eventPrev;
                do
                {
                    eventPrev = eventTmp;
                    eventTmp = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<Boolean>>(ref m_evtIsFocusedChanged, eventPrev - value, eventPrev);
                } while (eventTmp != eventPrev);
            }
        }

        /// <summary>
        /// Method RaiseIsFocusedChanged
        /// </summary>
        /// <param name="refOldValue">Boolean</param>
        /// <param name="refNewValue">Boolean</param>
        protected void RaiseIsFocusedChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (m_evtIsFocusedChanged != null)
            {
                m_evtIsFocusedChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Method ValidateIsFocusedChange
        /// </summary>
        /// <param name="refOldValue">Boolean</param>
        /// <param name="refRequestedValue">Boolean</param>
        /// <returns>Boolean</returns>
        protected virtual bool ValidateIsFocusedChange(Boolean refOldValue, Boolean refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Method HandleIsFocusedChanged
        /// </summary>
        /// <param name="refOldValue">Boolean</param>
        /// <param name="refNewValue">Boolean</param>
        protected virtual void HandleIsFocusedChanged(Boolean refOldValue, Boolean refNewValue)
        {
            // Gaining focus clears both the stored password and the display, so editing always
            // starts from empty rather than from the saved value.
            if (refNewValue)
            {
                m_strInternalPasswordEdition = String.Empty;
                TextToDisplay = String.Empty;
            }
            else
            {
                // A value is committed only if both the display and the stored password contain
                // non-whitespace; for example, a password of three spaces is not written, and the
                // else branch runs instead.
                if (!String.IsNullOrWhiteSpace(TextToDisplay) && !String.IsNullOrWhiteSpace(m_strInternalPasswordEdition))
                {
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Set password property in editor");

                    //Create a new encryptedstring with the password
                    var value = new DesignExplicityValueVM(new IFWEncryptedString(m_strInternalPasswordEdition));
                    // The typed password, wrapped in an IFWEncryptedString, replaces the
                    // property's value.
                    DesignNamedValue.SetValue(value);

                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
                else
                {
                    // Nothing was committed, so the display shows the existing value's text; if
                    // EditionValue is not an IFWEncryptedString, the display keeps whatever it
                    // held, which is empty after a focus gain.
                    var encryptedString = EditionValue as IFWEncryptedString;
                    if (encryptedString != null)
                    {
                        TextToDisplay = encryptedString.ToString();
                    }
                }
            }
        }


        #endregion

        #endregion

        public PasswordPropertyEditor()
            : base()
        {
        }

        public PasswordPropertyEditor(IIFWServicesLocator refServicesLocator,
                                      DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        {
        }

        
        /// <summary>
        /// After base handling, an encrypted new value refreshes the display with its text; other
        /// kinds of value leave TextToDisplay unchanged.
        /// </summary>
        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            base.HandleEditionValueChanged(refOldValue, refNewValue);

            var encryptedNewValue = refNewValue as IFWEncryptedString;
            if (encryptedNewValue != null)
            {
                TextToDisplay = encryptedNewValue.ToString();
            }
        }

        /// <summary>
        /// Updates the text to display.
        /// </summary>
        /// <param name="strText">The string.</param>
        /// <param name="nOffset">The n offset.</param>
        /// <param name="nAddedLength">Length of the n added.</param>
        /// <param name="nRemovedLength">Length of the n removed.</param>
        public void UpdateTextToDisplay(String strText, int nOffset = 0, int nAddedLength = 0, int nRemovedLength = 0)
        {
            // Any call made while the flag is up, including one triggered by the TextToDisplay
            // assignment below, returns without touching the stored password.
            if (IsInternalChangeTextToDisplay)
            {
                return;
            }

            IsInternalChangeTextToDisplay = true;
            // The finally block lowers the flag even if Remove, Insert or Substring throw on an
            // offset or length outside the strings.
            try
            {

            // Restarting on every edit makes the masking delay count from the latest keystroke.
            StartPasswordReplacementTimer();

            // With both lengths zero, strText replaces the stored password outright and is shown
            // unmasked until the timer fires.
            if ((nAddedLength == 0) && (nRemovedLength == 0))
            {
                m_strInternalPasswordEdition = strText;
            }
            else
            {
                // Removal and insertion use the same offset, so replacing a selection removes the
                // old characters first and inserts the new ones at the same position.
                int nIndex = nOffset;
                int nRemoveFrom = nOffset;
                bool bIsInsert = nAddedLength != 0;
                bool bIsRemove = nRemovedLength != 0;

                // Remove characters if needed
                if (bIsRemove)
                {
                    // Throws if the offset plus the removed length exceeds the stored password's
                    // length.
                    m_strInternalPasswordEdition = m_strInternalPasswordEdition.Remove(nRemoveFrom, nRemovedLength);
                }

                // Add characters if needed
                if (bIsInsert)
                {
                    // Add added characters in the saved version
                    String strAddedText = strText.Substring(nIndex, nAddedLength);

                    // The new characters are read in clear from the view's text. Example: stored
                    // "abc", view text with three masked characters then "d", offset 3, added 1;
                    // strAddedText is "d" and the stored password becomes "abcd".
                    m_strInternalPasswordEdition = m_strInternalPasswordEdition.Insert(nIndex, strAddedText);

                    // Add text before added characters with replacement character
                    String strReplacedText = String.Empty;
                    // Continuing the example, this builds three replacement characters; the view's
                    // text is never shorter than the offset here, because Substring above would
                    // already have thrown.
                    for (int i = 0; (i < strText.Length) && (i < nIndex); ++i)
                    {
                        strReplacedText += IFWEncryptedString.PasswordReplacementChar;
                    }
                    // Text from the offset to the end is kept as the view passed it, so the
                    // display becomes three replacement characters followed by "d".
                    strReplacedText += strText.Substring(nIndex, strText.Length - nIndex);

                    // Replace strText by the generated one
                    strText = strReplacedText;
                }
            }

            // Define value to display
            TextToDisplay = strText;
            }
            finally
            {
                IsInternalChangeTextToDisplay = false;
            }
        }

        protected void StartPasswordReplacementTimer()
        {
            // Dropping any earlier timer first leaves at most one timer and one subscription live.
            StopPasswordReplacementTimer();

            IIFWTimerService timerService = ServicesLocator.Resolve<IIFWTimerService>();

            // Creates a new timer with the display delay; the second argument is passed as given.
            m_refPasswordReplacementCharTimer = timerService.CreateTimer(PasswordReplacementCharDisplayTime, 1);

            m_refPasswordReplacementCharTimer.TimerElapsed += OnPasswordReplacementCharTimerElapsed;
            m_refPasswordReplacementCharTimer.StartTimer();
        }

        protected void StopPasswordReplacementTimer()
        {
            // Does nothing when no timer is running.
            if (m_refPasswordReplacementCharTimer != null)
            {
                // Unsubscribes before stopping, and the field is cleared so the next start creates
                // a fresh timer.
                m_refPasswordReplacementCharTimer.TimerElapsed -= OnPasswordReplacementCharTimerElapsed;
                m_refPasswordReplacementCharTimer.StopTimer();
                m_refPasswordReplacementCharTimer = null;
            }
        }

        protected void OnPasswordReplacementCharTimerElapsed(object sender, EventArgs e)
        {
            // The timer is released before masking, so another edit starts a new one.
            StopPasswordReplacementTimer();
            ReplacePasswordCharacters();
        }

        protected void ReplacePasswordCharacters()
        {
            // An empty display has nothing to mask.
            if (TextToDisplay.Length == 0)
            {
                return;
            }
            // Restores the previous value instead of forcing false, so a call made while
            // UpdateTextToDisplay holds the flag leaves it raised.
            bool wasInternalChangeTextToDisplay = IsInternalChangeTextToDisplay;
            IsInternalChangeTextToDisplay = true;

            // Only the length of the display matters; each character becomes the replacement
            // character, so three visible characters become three masked ones.
            TextToDisplay = TextToDisplay.Aggregate(String.Empty, delegate(string current, char t)
            {
                return current + IFWEncryptedString.PasswordReplacementChar;
            });

            IsInternalChangeTextToDisplay = wasInternalChangeTextToDisplay;
        }

        #region Internal password edition management

        /// <summary>
        /// The password replacement character display
        /// </summary>
        private IIFWTimer m_refPasswordReplacementCharTimer = null;
        /// <summary>
        /// Represents the internal password.
        /// </summary>
        private String m_strInternalPasswordEdition = String.Empty;
        /// <summary>
        /// Represents the new value for TextToDisplay.
        /// </summary>
        private String m_strNextTextToDisplay = String.Empty;

        #endregion
    }
}
