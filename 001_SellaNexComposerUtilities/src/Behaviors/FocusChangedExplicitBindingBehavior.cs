namespace SellaNex.Composer.Utilities.Behaviors
{
    using System.Windows;
    using System.Windows.Interactivity;

    /// <summary>
    /// Make a control fire an explicit binding update when its focus changes (usefull for TextBox for example)
    /// </summary>
    public class FocusChangedExplicitBindingBehavior : Behavior<FrameworkElement>
    {
        #region Static Fields

        /// <summary>
        /// Identifies the <see cref="BoundProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BoundPropertyProperty = DependencyProperty.Register(
            "BoundProperty", typeof(DependencyProperty), typeof(FocusChangedExplicitBindingBehavior), new UIPropertyMetadata(null));

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the dependency property the associated object wants to bind-up the view model
        /// </summary>
        /// <value>The DependencyProperty object, which must be a member of the object specified by the <see cref="P:System.Windows.Interactivity.Behavior`1.AssociatedObject"/> property. </value>
        public DependencyProperty BoundProperty
        {
            get
            {
                return (DependencyProperty)GetValue(BoundPropertyProperty);
            }

            set
            {
                SetValue(BoundPropertyProperty, value);
            }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Called after the behavior is attached to the <see cref="P:System.Windows.Interactivity.Behavior`1.AssociatedObject"/>.
        /// </summary>
        /// <remarks>Override this to hook up functionality to the <see cref="P:System.Windows.Interactivity.Behavior`1.AssociatedObject"/>.</remarks>
        protected override void OnAttached()
        {
            base.OnAttached();
            // IsKeyboardFocusWithinChanged is used instead of LostFocus, so moving focus between
            // children of the element does not push the value. The push waits until focus leaves
            // the whole element.
            AssociatedObject.IsKeyboardFocusWithinChanged += this.AssociatedObject_IsKeyboardFocusWithinChanged;
        }

        /// <summary>
        /// Called when the behavior is being detached from its <see cref="P:System.Windows.Interactivity.Behavior`1.AssociatedObject"/>.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.IsKeyboardFocusWithinChanged -= this.AssociatedObject_IsKeyboardFocusWithinChanged;
            base.OnDetaching();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles the IsKeyboardFocusWithinChanged event of the AssociatedObject control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void AssociatedObject_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event also fires when focus enters, with NewValue true. Only the loss of focus
            // pushes the value.
            if (!(bool)e.NewValue)
            {
                // BoundProperty selects which binding to push, for example TextBox.TextProperty.
                // If that property has no binding, nothing is written back.
                var binding = AssociatedObject.GetBindingExpression(BoundProperty);
                if (binding != null)
                {
                    binding.UpdateSource();
                }
            }
        }

        #endregion
    }
}
