/*
 * A modal popup view model holding a username and password. Each setter stores the value and
 * raises a change notification, and validation is always allowed.
 */
using System;

namespace SellaNex.WebBrowser
{
    public class LoginInfosVM : PopupTypeVM
    {

        private string m_refUsername;
        public string Username
        {
            get
            {
                return m_refUsername;
            }
            set
            {
                m_refUsername = value;
                base.NotifyPropertyChanged("Username");
            }
        }

        private string m_refPassword;
        public string Password
        {
            get
            {
                return m_refPassword;
            }
            set
            {
                m_refPassword = value;
                base.NotifyPropertyChanged("Password");
            }
        }

        public override bool IsModal
        {
            get
            {
                return true;
            }
        }

        public LoginInfosVM(Action<object> validateCallback, Action<object> cancelCallback)
            : base(validateCallback, cancelCallback)
        {

        }

        /// <summary>
        /// Always true, so Validate is enabled even when both fields are null or empty.
        /// </summary>
        protected override bool CanExecuteValidate(object o)
        {
            return true;
        }

    }
}
