/*
 * Makes an element focusable and tells the IPanel in its DataContext when keyboard focus enters
 * it. A mouse press inside moves focus onto the element if nothing within it has focus yet, and
 * the resulting focus-within change sets the panel's IsFocused.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using SellaNex.Composer.Common.Workspace.Panels;

namespace SellaNex.Composer.View
{
    public class FocusPanelBehavior : Behavior<FrameworkElement>
    {
        #region Overridden Methods

        protected override void OnAttached()
        {
            base.OnAttached();

            // Focus() in the mouse handler has no effect on an element that is not focusable.
            AssociatedObject.Focusable = true;

            AssociatedObject.IsKeyboardFocusWithinChanged += AssociatedObject_IsKeyboardFocusWithinChanged;
            AssociatedObject.PreviewMouseDown += AssociatedObject_MouseDown;
        }

        private void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!AssociatedObject.IsKeyboardFocusWithin)
                AssociatedObject.Focus();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.IsKeyboardFocusWithinChanged -= AssociatedObject_IsKeyboardFocusWithinChanged;
            AssociatedObject.PreviewMouseDown -= AssociatedObject_MouseDown;
        }

        #endregion

        #region Private Helpers

        private void AssociatedObject_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only gaining focus is handled, so this behavior never sets IsFocused back to false.
            if ((bool)e.NewValue)
            {
                var panel = AssociatedObject.DataContext as IPanel;
                if (panel != null)
                    panel.IsFocused = (bool)e.NewValue;

                IPanel obj = AssociatedObject.DataContext as IPanel;
                if (obj != null)
                obj.IsFocused = (bool)e.NewValue;
            }
        }

        #endregion
    }
}
