using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace SellaNex.Composer.Services
{
    /// <summary> 
    /// This service permits the user to add new commands. 
    /// </summary>
    public class ExtensionCommandService :  IExtensionCommandService, IIFWService
    {
        #region IExtensionCommandService Members

        /// <summary>
        ///  Event raised when command was added.
        /// </summary>
        public event EventHandler<CommandEventArgs> CommandAdded;

        /// <summary>
        /// Dictionary.Add throws ArgumentException for a name already registered or a null name,
        /// and then no CommandAdded event is raised.
        /// </summary>
        public void RaiseCommandAdded(string strName, IFWDelegateCommand refCommandToBeAdded)
        {
            CommandEventArgs evntArgs = new CommandEventArgs();
            evntArgs.strName = strName;
            evntArgs.refCommandToBeAdded = refCommandToBeAdded;

            refCommands.Add(strName, refCommandToBeAdded);

            if (CommandAdded != null)
            {
                CommandAdded(this, evntArgs);
            }
        }
        /// <summary>
        /// Adds a new command to the system.
        /// </summary>
        /// <param name="strName">Name of the command.</param>
        /// <param name="refCommandToBeAdded">Reference to the command to be added.</param>
        public void AddCommand(string strName, IFWDelegateCommand refCommandToBeAdded)
        {
            // Registration happens before requerying so deferred commands created earlier find the
            // new command when CanExecute is re-evaluated.
            RaiseCommandAdded(strName, refCommandToBeAdded);

            // Raise an event to reevaluate for the new command the "CanExecute()" fucntion.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Returns the required command, or a deferred command if it is not defined yet.
        /// </summary>
        /// <param name="strName"> Name of the required command </param>
        /// <returns> Wanted command. </returns>
        public IFWDelegateCommand GetCommand(string strName)
        {
            return GetCommand(strName, true);
        }
        
        /// <summary>
        /// With returnAsyncCommand false an unknown name yields null, which the deferred command
        /// uses to avoid creating another proxy of itself.
        /// </summary>
        internal IFWDelegateCommand GetCommand(string name, bool returnAsyncCommand)
        {
            IFWDelegateCommand retCommand;
            if (refCommands.TryGetValue(name, out retCommand))
            {
                return retCommand;
            }

            if (returnAsyncCommand)
            {
                // A new proxy is created on every miss; it resolves the real command by name each
                // time it runs, so it starts working once an extension adds that name.
                return new ExtensionCommand(this, name);
            }

            return null;
        }

        // List of all the commands added.
        private Dictionary<string, IFWDelegateCommand> refCommands = new Dictionary<string, IFWDelegateCommand>();
        #endregion

        #region Private Class (ExtensionCommand)
        /// <summary> 
        /// A command not defined at system loading but created by an extension.
        /// </summary>
        private class ExtensionCommand : IFWDelegateCommand
        {
            public ExtensionCommand(ExtensionCommandService service, string name)
            {
                _service = service;
                _name = name;
            }

            /// <summary>
            /// Execute the command (it replaces the previous Execute function).
            /// </summary>
            /// <param name="parameter">Parameter given to the command.</param>
            public override void Execute(object parameter)
            {
                // Get related command
                IFWDelegateCommand refCommand = _service.GetCommand(_name, false);

                // The command exists.
                if (refCommand != null)
                {
                    // Execute it.
                    refCommand.Execute(parameter);
                }
            }

            /// <summary>
            /// Is the command executable (it replaces the previous CanExecute function).
            /// </summary>
            /// <param name="parameter">Parameter given to the command.</param>            
            /// <returns>Whether the command can be executed or not.</returns>
            public override bool CanExecute(object parameter)
            {
                // Get related command.
                IFWDelegateCommand refCommand = _service.GetCommand(_name, false);

                // Command exists.
                if (refCommand != null)
                {
                    // Delegates to the registered command, so enablement follows it once added.
                    return refCommand.CanExecute(parameter);
                }
                
                // An unregistered command stays disabled; AddCommand's requery lets the UI pick up
                // the change.
                return false;                
            }

            private string _name;                           // Name of the command.
            private ExtensionCommandService _service;       // This service.
        }
        #endregion
    }
}
