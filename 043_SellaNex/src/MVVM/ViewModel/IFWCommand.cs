using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SellaNex.MVVM.ViewModel
{
    /// <summary>
    /// Default full-featured implementation of the ICommand interface.
    /// </summary>
    public abstract class IFWCommand : ICommand
    {
        #region Constructors

        protected IFWCommand()
        {
            // Captures the application dispatcher when an Application exists, and otherwise the
            // dispatcher of the creating thread. OnCanExecuteChanged marshals to whichever was
            // captured.
            _dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
        }
        private readonly Dispatcher _dispatcher;

        #endregion // Constructors

        #region ICommand

        #region Interface members

        /// <summary>
        /// Raised when the CanExecute value of this command changed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager.RequerySuggested, which holds them weakly,
            // so a subscriber must keep its own reference to the delegate.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// When implemented returns true if this command can be executed with the provided parameter. 
        /// </summary>
        /// <param name="parameter">The parameter to use when determining whether the command can be executed.</param>
        /// <returns>True if the command can be executed, false otherwise</returns>
        public abstract bool CanExecute(object parameter);

        /// <summary>
        /// Executes an action using the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter to use when executing the action.</param>
        public abstract void Execute(object parameter);

        #endregion // Interface members

        #region Protected methods

        /// <summary>
        /// Raises the CanExecuteChanged event if it's not raised on a dispatcher-bound thread.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            // Off the dispatcher thread, the method re-enters itself through a blocking Invoke, so
            // the caller waits until the requery has been queued on the right thread.
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke((ThreadStart)delegate { OnCanExecuteChanged(); }, DispatcherPriority.Normal);
                return;
            }

            // This suggests a requery for every command in the application, not only this one.
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion // Protected methods

        #endregion // ICommand
    }
}
