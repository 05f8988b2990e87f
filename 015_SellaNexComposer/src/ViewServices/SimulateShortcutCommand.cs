namespace SellaNex.Composer.ViewServices
{
    #region Using directives

    using System;
    using System.Windows.Input;


    using SellaNex.Composer.Extensibility;
    using SellaNex.MVVM.ViewModel;

    #endregion

    /// <summary>
    /// Command notifying that a shortcut is used in a user interface
    /// </summary>
    public class SimulateShortcutCommand : IFWDelegateCommand
    {
        /// <summary>
        /// Key and modifiers are fixed at construction; one instance always stands for one
        /// shortcut.
        /// </summary>
        private IKeyShortCutService _service;
        private Key _key;
        private ModifierKeys _modifiers;

        public SimulateShortcutCommand(IKeyShortCutService service, Key key, ModifierKeys modifiers)
        {
            _service = service;
            _key = key;
            _modifiers = modifiers;
        }

        #region ICommand Members

        /// <summary>
        /// Executes an action according to a parameter when a shortcut is used.
        /// </summary>
        /// <param name="parameter">Object notified when a shortcut is used</param>
        public override void Execute(object parameter)
        {
            // Forwards the stored key and modifiers, not the parameter, so the same shortcut is
            // raised whatever the binding passes in.
            _service.RaiseCommandFromKey(_key, _modifiers);
        }

        /// <summary>
        /// Tests if the action can be executed according to a parameter.
        /// </summary>
        /// <param name="parameter">Object tested</param>
        /// <returns>True if the action can be executed</returns>
        public override bool CanExecute(object parameter)
        {
            // Availability is decided by the shortcut service for this key combination; the
            // parameter is ignored.
            return _service.CanExecuteCommandFromKey(_key, _modifiers);
        }

        #endregion
    }
}
