/*
 * Repeat button that, after its normal press handling, clears Handled so left-button-down still
 * bubbles to its parents.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Scene.Plugin.Composer.Controls
{
    public class DraggableRepeatButton : RepeatButton
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = false;
        }
    }
}
