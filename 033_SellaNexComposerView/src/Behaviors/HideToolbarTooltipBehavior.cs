/*
 * Attached to an element inside a toolbar, it cancels the pending named task "ShowToolbarTooltip"
 * when the mouse is pressed on the element, and also hides the toolbar's tooltip when the mouse
 * leaves it. The enclosing ToolbarControl is looked up once on attach through
 * IFWVisualHelper.FindAncestor; if none is found, both handlers return without doing anything.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using SellaNex.Composer.View.Controls;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;


namespace SellaNex.Composer.View.Behaviors
{
  public class HideToolbarTooltipBehavior : Behavior<FrameworkElement>
  {
    private ToolbarControl _toolbar;

    protected override void OnAttached()
    {
      base.OnAttached();

      // Looked up only here, so the element must already sit inside its toolbar when the behavior
      // attaches.
      _toolbar = IFWVisualHelper.FindAncestor<ToolbarControl>(AssociatedObject);

      AssociatedObject.MouseLeave += OnAssociatedObjectMouseLeave;
      AssociatedObject.PreviewMouseDown += OnAssociatedObjectPreviewMouseDown;
    }

    protected override void OnDetaching()
    {
      _toolbar = null;

      AssociatedObject.MouseLeave -= OnAssociatedObjectMouseLeave;
      AssociatedObject.PreviewMouseDown -= OnAssociatedObjectPreviewMouseDown;

      base.OnDetaching();
    }

    private void OnAssociatedObjectMouseLeave(object sender, MouseEventArgs mouseEventArgs)
    {
      if (_toolbar == null)
        return;

      IFWNamedTask.CancelNamedTask("ShowToolbarTooltip");
      _toolbar.HideTooltipCommand.Execute(null);
    }

    private void OnAssociatedObjectPreviewMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
    {
      if (_toolbar == null)
        return;

      IFWNamedTask.CancelNamedTask("ShowToolbarTooltip");
    }
  }
}
