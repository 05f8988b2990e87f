using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

using SellaNex.Composer.Controls;
using SellaNex.Composer.Common;
using SellaNex.Helpers;

using PresentationTree.Plugin.Composer.ViewModel;

namespace PresentationTree.Plugin.Composer.View
{
    /// <summary>
    /// Helper class used to test on MouseDown events to know when spaces popup must be closed.
    /// </summary>
    public class SpacesPopupBehavior : Behavior<WindowControl>
    {
        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>
        /// Override this to hook up functionality to the AssociatedObject.
        /// </remarks>
        protected override void OnAttached()
        {
            base.OnAttached();

            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.PreviewMouseDown += OnMainWindowPreviewMouseDown;
            }
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        protected override void OnDetaching()
        {
            // Unsubscribing from the main window is needed because it outlives the behavior and
            // would otherwise keep it alive.
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.PreviewMouseDown -= OnMainWindowPreviewMouseDown;
            }

            base.OnDetaching();
        }

        private void OnMainWindowPreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            // Clicks are only inspected while the popup shows, so clicks outside that time have no
            // effect.
            if (AssociatedObject != null && AssociatedObject.Showing)
            {
                FrameworkElement refOriginalSource = args.OriginalSource as FrameworkElement;

                if (refOriginalSource != null)
                {
                    // Close the popup when the clicked element belongs to a window
                    Window refUIElement = IFWVisualHelper.GetWindow(refOriginalSource);

                    if (refUIElement != null)
                    {
                        AssociatedObject.Showing = false;
                    }
                }
            }
        }
    }
}
