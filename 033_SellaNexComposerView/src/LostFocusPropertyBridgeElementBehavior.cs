/*
 * Pushes the bridge's UI value into the model when keyboard focus leaves the element and all its
 * descendants, so edits are committed once the user moves away.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace SellaNex.Composer.View
{
    public class LostFocusPropertyBridgeElementBehavior : BaseBridgeElementBehavior
    {
        #region Overridden Methodes

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.IsKeyboardFocusWithinChanged += AssociatedObject_IsKeyboardFocusedChanged;
        }

        #endregion

        #region Private Methodes

        private void AssociatedObject_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Gaining focus is ignored.
            if (!(bool)e.NewValue)
            {
                UpdateBridgeBinding();
            }
        }

        #endregion
    }
}
