namespace SellaNex.Composer.Utilities.Behaviors
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interactivity;

    /// <summary>
    /// Action that opens a popup
    /// </summary>
    public class OpenPopupAction : TriggerAction<FrameworkElement>
    {
        /// <summary>
        /// The popup property
        /// </summary>
        public static readonly DependencyProperty PopupProperty =
            DependencyProperty.Register("Popup", typeof(Popup), typeof(OpenPopupAction), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the popup to open
        /// </summary>
        /// <value>The popup to open</value>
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
                // Setting IsOpen to true on a popup that is already open changes nothing.
                Popup.IsOpen = true;
            }
        }
    }
}
