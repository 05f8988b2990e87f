/*
 * Attached properties that let markup hook commands to a ToggleButton's Checked and Unchecked
 * events. Setting CheckCommand or UncheckCommand to a non-null value subscribes one static handler
 * to the matching event. When the event fires, the handler reads the command and its target back
 * from the button. It then passes them to IFWCommandHelper.RaiseCommand with a null parameter and
 * the button itself. The target properties have no change callback and are only read when the
 * event fires, so they can be set before or after the command. An element that is not a
 * ToggleButton stores the values, but no event is wired.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using SellaNex.Commands;


namespace SellaNex.Behaviors
{
    public class IFWToggleBehavior : DependencyObject
    {
        #region Properties

        #region CheckCommand

        /// <summary>
        /// Attached command run on Checked, null by default. Its change callback is the only place
        /// the Checked handler is added or removed, so the command must be set through this
        /// property for anything to happen.
        /// </summary>
        public static readonly DependencyProperty CheckCommandProperty =
            DependencyProperty.RegisterAttached("CheckCommand", typeof(ICommand),
            typeof(IFWToggleBehavior),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCheckCommandChanged)));

        public static ICommand GetCheckCommand(DependencyObject d)
        {
            return (ICommand)d.GetValue(CheckCommandProperty);
        }

        public static void SetCheckCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(CheckCommandProperty, value);
        }

        /// <summary>
        /// The handler is kept to a single subscription on each non-null assignment, so replacing
        /// one command with another still runs the command once per check. It is removed only
        /// when the value is set to null.
        /// </summary>
        private static void OnCheckCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ICommand oldValue = (ICommand)e.OldValue;
            ICommand newValue = (ICommand)e.NewValue;

            // Any other element type keeps the value but gets no handler, so the command never
            // runs for it.
            if (d is ToggleButton)
            {
                ToggleButton button = (ToggleButton)d;
                if (newValue != null)
                {
                    button.Checked -= OnToggleButtonChecked;
                    button.Checked += OnToggleButtonChecked;
                }
                else
                {
                    // Going from null to null has no handler to remove, so only a real old value
                    // leads to the unsubscribe.
                    if (oldValue != null)
                    {
                        button.Checked -= OnToggleButtonChecked;
                    }
                }
            }
        }

        #endregion

        #region UncheckCommand

        /// <summary>
        /// Mirror of CheckCommand for the Unchecked event, with its own callback and handler so the
        /// two commands are wired independently.
        /// </summary>
        public static readonly DependencyProperty UncheckCommandProperty =
            DependencyProperty.RegisterAttached("UncheckCommand", typeof(ICommand),
            typeof(IFWToggleBehavior),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnUncheckCommandChanged)));

        public static ICommand GetUncheckCommand(DependencyObject d)
        {
            return (ICommand)d.GetValue(UncheckCommandProperty);
        }

        public static void SetUncheckCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(UncheckCommandProperty, value);
        }

        private static void OnUncheckCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ICommand oldValue = (ICommand)e.OldValue;
            ICommand newValue = (ICommand)e.NewValue;

            if (d is ToggleButton)
            {
                ToggleButton button = (ToggleButton)d;
                // Same remove-then-add step as for Checked, so that reassigning a non-null command
                // keeps exactly one Unchecked subscription.
                if (newValue != null)
                {
                    button.Unchecked -= OnToggleButtonUnchecked;
                    button.Unchecked += OnToggleButtonUnchecked;
                }
                else
                {
                    if (oldValue != null)
                    {
                        button.Unchecked -= OnToggleButtonUnchecked;
                    }
                }
            }
        }

        #endregion

        #region CheckCommandTarget

        /// <summary>
        /// Optional element passed as the command target on Checked. Without a callback it is
        /// simply read back in OnToggleButtonChecked, and null when never set.
        /// </summary>
        public static readonly DependencyProperty CheckCommandTargetProperty =
            DependencyProperty.RegisterAttached("CheckCommandTarget", typeof(IInputElement), typeof(IFWToggleBehavior),
                new FrameworkPropertyMetadata(null));

        public static IInputElement GetCheckCommandTarget(DependencyObject d)
        {
            return (IInputElement)d.GetValue(CheckCommandTargetProperty);
        }
        public static void SetCheckCommandTarget(DependencyObject d, IInputElement value)
        {
            d.SetValue(CheckCommandTargetProperty, value);
        }

        #endregion
        #region UncheckCommandTarget

        /// <summary>
        /// Target for the Unchecked command, read the same lazy way by OnToggleButtonUnchecked.
        /// </summary>
        public static readonly DependencyProperty UncheckCommandTargetProperty =
            DependencyProperty.RegisterAttached("UncheckCommandTarget", typeof(IInputElement), typeof(IFWToggleBehavior),
                new FrameworkPropertyMetadata(null));

        public static IInputElement GetUncheckCommandTarget(DependencyObject d)
        {
            return (IInputElement)d.GetValue(UncheckCommandTargetProperty);
        }
        public static void SetUncheckCommandTarget(DependencyObject d, IInputElement value)
        {
            d.SetValue(UncheckCommandTargetProperty, value);
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Shared static handler for every wired button. It fetches the command from the sender at
        /// event time rather than capturing it, which is why swapping one non-null command for
        /// another needs no re-subscription.
        /// </summary>
        static void OnToggleButtonChecked(object sender, RoutedEventArgs e)
        {
                if (sender is ToggleButton)
                {
                    ToggleButton button = (ToggleButton)sender;
                    IFWCommandHelper.RaiseCommand(GetCheckCommand(button), null, button, GetCheckCommandTarget(button));
                }
        }

        /// <summary>
        /// Counterpart of the Checked handler, reading UncheckCommand and UncheckCommandTarget from
        /// the sender that raised Unchecked.
        /// </summary>
        static void OnToggleButtonUnchecked(object sender, RoutedEventArgs e)
        {
                if (sender is ToggleButton)
                {
                    ToggleButton button = (ToggleButton)sender;
                    IFWCommandHelper.RaiseCommand(GetUncheckCommand(button), null, button, GetUncheckCommandTarget(button));
                }
        }

        #endregion
    }
}
