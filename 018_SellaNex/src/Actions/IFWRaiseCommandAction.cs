using System.Windows;
using System.Windows.Input;
using SellaNex.Commands;
using System.Windows.Interactivity;

namespace SellaNex.Actions
{
    /// <summary>
    /// Trigger action that raises a command, with explicit parameter and target overriding what the
    /// trigger supplies.
    /// </summary>
    public class IFWRaiseCommandAction : TargetedTriggerAction<FrameworkElement>
    {
        #region Dependency properties
        /// <summary>
        /// Command Dependency Property
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(IFWRaiseCommandAction),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the Command property.  This dependency property 
        /// indicates kind of command to raise.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// CommandParameter Dependency Property
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(IFWRaiseCommandAction),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the CommandParameter property.  This dependency property 
        /// indicates Command parameter.
        /// </summary>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// CommandTarget Dependency Property
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(IFWRaiseCommandAction),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the CommandTarget property.  This dependency property 
        /// indicates the target that command uses as reference.
        /// </summary>
        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }
        #endregion

        #region Constructor & Destructor
        public IFWRaiseCommandAction()
        {
        }
        #endregion

        #region Methods
        protected override void Invoke(object parameter)
        {
            // The trigger's own parameter is the fallback; an explicit CommandParameter wins only
            // when it is not null, so a null parameter can never be forced.
            object commandParameter = parameter;
            if (CommandParameter != null)
            {
                commandParameter = CommandParameter;
            }

            // Target from the targeted trigger action is the fallback; CommandTarget wins only
            // when it is not null.
            IInputElement commandTarget = Target;
            if (CommandTarget != null)
            {
                commandTarget = CommandTarget;
            }
            // With no Command set, the trigger does nothing rather than failing.
            if (Command != null)
            {
                // The associated object is passed as source only if it is an IInputElement;
                // otherwise null is passed.
                IFWCommandHelper.RaiseCommand(Command, commandParameter, this.AssociatedObject as IInputElement, commandTarget);
            }
        }
        #endregion

    }
}
