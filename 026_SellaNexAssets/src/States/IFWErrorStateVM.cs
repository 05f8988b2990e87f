/*
 * State view model carrying an error message, with change notification through a virtual hook,
 * PropertyChanged and a typed event that carries old and new values.
 */
using SellaNex.Maths;

namespace SellaNex.Assets.States
{
    public class IFWErrorStateVM : IFWAbstractStateVM
    {
        #region Properties

        /// <summary>
        /// Setting an equal value does nothing. On a change, the order is: hook, property-changed
        /// notification, then the typed event.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return m_refErrorMessage;
            }
            set
            {
                string refOldValue = m_refErrorMessage;
                if (m_refErrorMessage != value)
                {
                    m_refErrorMessage = value;

                    HandleErrorMessageChanged(refOldValue, m_refErrorMessage);
                    NotifyPropertyChanged("ErrorMessage");
                    RaiseErrorMessageChanged(refOldValue, m_refErrorMessage);
                }
            }
        }
        #endregion

        #region Data members

        /// <summary>
        /// The constructor assigns through the setter, so a message different from this initial
        /// value runs the hook during construction, before a subclass constructor body has run.
        /// </summary>
        protected string m_refErrorMessage = "";
        #endregion

        #region Events

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> ErrorMessageChanged;
        protected void RaiseErrorMessageChanged(string refOldValue, string refNewValue)
        {
            if (ErrorMessageChanged != null)
            {
                ErrorMessageChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Constructors

        public IFWErrorStateVM(string strErrorMessage)
        {
            ErrorMessage = strErrorMessage;
        }
        #endregion

        #region Methods

        #region Event handlers

        /// <summary>
        /// Override point for subclasses; it runs before any notification is sent.
        /// </summary>
        protected virtual void HandleErrorMessageChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

        #region API

        public override string ToString()
        {
            return "ErrorState";
        }

        /// <summary>
        /// Setting the message to null notifies any listeners still attached before the base
        /// disposes, unless it is already null.
        /// </summary>
        public override void Dispose()
        {
            ErrorMessage = null;
            base.Dispose();
        }
        #endregion

        #endregion
    }
}
