/*
 * Pushes the bridge's UI value into the model when a mouse button or key is released over the
 * element, for controls whose value changes on a click or key press. Both handlers use preview
 * events, so they run before the children's handlers for the same input.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace SellaNex.Composer.View
{
    public class OnMouseUpPropertyBridgeElementBehavior : BaseBridgeElementBehavior
    {
        #region Overridden Methodes

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseUp += AssociatedObject_MouseUp;
            AssociatedObject.PreviewKeyUp += AssociatedObject_PreviewKeyUp;           
        }

        #endregion

        #region Private Methodes

        private void AssociatedObject_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (AssociatedObject.IsKeyboardFocusWithin)
            {
                UpdateBridgeBinding();
            }
        }

        private void AssociatedObject_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (AssociatedObject.IsMouseCaptureWithin)
            {
                UpdateBridgeBinding();
            }
        }

        #endregion


    }
}
