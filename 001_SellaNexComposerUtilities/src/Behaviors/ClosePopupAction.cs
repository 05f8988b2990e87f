namespace SellaNex.Composer.Utilities.Behaviors
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interactivity;

    /// <summary>
    /// Action that closes a popup
    /// </summary>
    public class ClosePopupAction : TriggerAction<FrameworkElement>
    {
        /// <summary>
        /// The popup property
        /// </summary>
        public static readonly DependencyProperty PopupProperty =
            DependencyProperty.Register("Popup", typeof(Popup), typeof(ClosePopupAction), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the popup to close
        /// </summary>
        /// <value>The popup to close</value>
        public Popup Popup
        {
            get
            {
                return (Popup)GetValue(PopupProperty);
            }

            set
            {
                SetValue(PopupProperty, value);
            }
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="parameter">The parameter of the action.</param>
        protected override void Invoke(object parameter)
        {
            // With no popup set, the action does nothing instead of throwing, so the trigger may
            // fire at any time.
            if (Popup != null)
            {
                // Setting IsOpen to false on a popup that is already closed changes nothing.
                Popup.IsOpen = false;
            }
        }
    }
}
