using System;
using System.Windows;

namespace SellaNex.MVVM.ViewModel
{
    /// <summary>
    /// Command that forwards CanExecute and Execute to delegates supplied by the caller.
    /// </summary>
    public class IFWDelegateCommand : IFWCommand
    {
        #region Fields
        private readonly Predicate<object> _canExecute;
        private readonly Action<object> _execute;
        #endregion

        #region Constructors

        public IFWDelegateCommand() { }

        public IFWDelegateCommand(Action<object> execute) : this(execute, null) { }


        /// <summary>
        /// The delegate command references execute and canExecute methods in the caller
        /// </summary>
        /// <param name="execute"></param>
        /// <param name="canExecute"></param>
        public IFWDelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this._execute = execute;
            this._canExecute = canExecute;
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Without a predicate the command is always executable, whatever the parameter.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            //Check if the action can be executed from the view
            if (_canExecute == null)
                return true;
            return _canExecute(parameter);
        }

        /// <summary>
        /// Activate the delegate command
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter)
        {
                // The parameter reaches the execute delegate unchanged; CanExecute is not checked
                // again here.
                _execute(parameter);
        }
        #endregion
    }
}
