/*
 * A named button action for a message box, exposed to the view through a command. Execute runs the
 * optional delegate and raises Executed only when the delegate is absent or returns true.
 * MessageBoxDialogVM listens to that event to record the result and close.
 */
using System;
using System.Windows.Input;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
    public class MessageBoxAction
    {
        #region Constants

        /// <summary>
        /// Shared static instances: every dialog listing OK or Cancel subscribes to these same
        /// objects, so its handlers must be removed when the dialog is done.
        /// </summary>
        public static readonly MessageBoxAction OK =
            new MessageBoxAction
                {
                    Name = "OK",
                    DisplayName = "OK",
                    Action = () =>
                    {
                        return true;
                    }
                };
        public static readonly MessageBoxAction Cancel =
            new MessageBoxAction
                {
                    Name = "Cancel",
                    DisplayName = "Cancel",
                    Action = () =>
                    {
                        return true;
                    }
                };
        #endregion

        #region Properties

        public string Name { get; set; }

        protected string m_refDisplayName;
        /// <summary>
        /// Falls back to Name when no display text is set or it is blank. For example, DisplayName
        /// set to " " shows Name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(m_refDisplayName))
                {
                    return m_refDisplayName;
                }
                else
                {
                    return Name;
                }
            }
            set
            {
                m_refDisplayName = value;
            }
        }

        /// <summary>
        /// Read by the dialog's close command; when no action is marked, the first action is used.
        /// </summary>
        public bool IsDefaultAction { get; set; }

        public MessageBoxActionDelegate Action { get; set; }

        #region Executed event
        /// <summary>
        /// Occurs after the Action action has been executed
        /// </summary>
        public event EventHandler Executed;
        /// <summary>
        /// Raises the Executed event.
        /// </summary>
        protected void RaiseExecuted()
        {
            if (Executed != null)
            {
                Executed(this, null);
            }
        }
        #endregion

        #region CallAction
        /// <summary>
        /// Execute action
        /// </summary>
        public ICommand CallAction { get; private set; }

        private void ExecuteCallActionCommand(object o)
        {
            Execute();
        }

        private bool CanExecuteCallActionCommand(object o)
        {
            return true;
        }
        #endregion
        #endregion

        #region Init
        public MessageBoxAction()
        {
            // Built once per instance; it is always executable and just forwards to Execute.
            CallAction = new IFWDelegateCommand(ExecuteCallActionCommand, CanExecuteCallActionCommand);
        }
        #endregion

        #region Methods
        /// <summary>
        /// A false result from the delegate suppresses Executed, which keeps the dialog open. No
        /// delegate counts as success.
        /// </summary>
        public void Execute()
        {
            bool refExecuteResult = true;
            if(Action != null)
            {
                refExecuteResult = Action();
            }

            if (refExecuteResult)
            {
                RaiseExecuted();
            }
        }
        #endregion
    }
}
