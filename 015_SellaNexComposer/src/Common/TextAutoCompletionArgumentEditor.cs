/*
 * Adds three bindable properties to the default action-argument editor: the auto-completion
 * suggestion source, an error message and an error-visibility flag. Each setter follows the same
 * sequence. It returns early when the value is unchanged; otherwise it stores the value, calls a
 * private change hook, raises PropertyChanged through NotifyPropertyChanged, and then raises a
 * typed event carrying the old and new values. Subclasses such as the analytics event-name editor
 * set these properties to drive the completion list and validation feedback.
 */
using SellaNex.Composer.Common.Properties;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model;
using SellaNex.Composer.Common;
using SellaNex.Composer.Utilities;
using System.Web;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SellaNex.ServicesLocator.Interfaces;
using Assimp;
using Assimp.Configs;
using Ionic.Zip;

namespace SellaNex.Composer.Common
{
    public class TextAutoCompletionArgumentEditor : DefaultActionArgumentEditor
    {
        #region Properties

        #region Available Suggestions

        /// <summary>
        /// Held by reference. The setter compares references, so changing the contents of the same
        /// sequence triggers no notification.
        /// </summary>
        protected IEnumerable<string> m_refAvailableSuggestions;
        public IEnumerable<string> AvailableSuggestions
        {
            get { return m_refAvailableSuggestions; }
            set
            {
                var oldValue = m_refAvailableSuggestions;
                if (m_refAvailableSuggestions != value)
                {
                    m_refAvailableSuggestions = value;
                    HandleAvailableSuggestionsChanged(oldValue, m_refAvailableSuggestions);

                    NotifyPropertyChanged("AvailableSuggestions");

                    RaiseAvailableSuggestionsChanged(oldValue, m_refAvailableSuggestions);
                }
            }
        }

        /// <summary>
        /// Raised after bindings are notified, with the previous and current sequences.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IEnumerable<string>> AvailableSuggestionsChanged;
        protected void RaiseAvailableSuggestionsChanged(IEnumerable<string> refOldValue, IEnumerable<string> refNewValue)
        {
            if (AvailableSuggestionsChanged != null)
            {
                AvailableSuggestionsChanged(this, new IFWPropertyChangedEventArgs<IEnumerable<string>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ErrorMessage

        protected string m_refErrorMessage;
        /// <summary>
        /// Uses string value equality, so assigning an equal string raises nothing.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_refErrorMessage; }
            set
            {
                var oldValue = m_refErrorMessage;
                if (m_refErrorMessage != value)
                {
                    m_refErrorMessage = value;
                    HandleErrorMessageChanged(oldValue, m_refErrorMessage);

                    NotifyPropertyChanged("ErrorMessage");

                    RaiseErrorMessageChanged(oldValue, m_refErrorMessage);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ErrorMessageChanged;
        protected void RaiseErrorMessageChanged(string strOldValue, string strNewValue)
        {
            if (ErrorMessageChanged != null)
            {
                ErrorMessageChanged(this, new IFWPropertyChangedEventArgs<string>(strOldValue, strNewValue));
            }
        }

        #endregion

        #region IsErrorVisible

        protected bool m_refIsErrorVisible;
        /// <summary>
        /// Notifies only on an actual flip; setting true twice in a row raises PropertyChanged and
        /// IsErrorVisibleChanged once.
        /// </summary>
        public bool IsErrorVisible
        {
            get { return m_refIsErrorVisible; }
            set
            {
                var oldValue = m_refIsErrorVisible;
                if (m_refIsErrorVisible != value)
                {
                    m_refIsErrorVisible = value;
                    HandleIsErrorVisibleChanged(oldValue, m_refIsErrorVisible);

                    NotifyPropertyChanged("IsErrorVisible");

                    RaiseIsErrorVisibleChanged(oldValue, m_refIsErrorVisible);
                }
            }
        }

        /// <summary>
        /// Subscribers receive the previous and new visibility after bindings have been notified.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsErrorVisibleChanged;
        protected void RaiseIsErrorVisibleChanged(bool bOldValue, bool bNewValue)
        {
            if (IsErrorVisibleChanged != null)
            {
                IsErrorVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(bOldValue, bNewValue));
            }
        }
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Adds no state beyond the base. The properties start at their defaults: no suggestions,
        /// no message, error hidden.
        /// </summary>
        public TextAutoCompletionArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument) : base(refServicesLocator, refDesignActionArgument)
        {
        }

        #endregion

        #region Help methods

        /// <summary>
        /// These hooks do nothing and are private, so subclasses cannot replace them. A private
        /// method with the same name in a subclass is not called by these setters.
        /// </summary>
        private void HandleAvailableSuggestionsChanged(IEnumerable<string> refOldValue, IEnumerable<string> refNewValue)
        {
        }

        private void HandleErrorMessageChanged(string strOldValue, string strNewValue)
        {
        }

        private void HandleIsErrorVisibleChanged(bool bOldValue, bool bNewValue)
        {
        }

        #endregion
    }
}
