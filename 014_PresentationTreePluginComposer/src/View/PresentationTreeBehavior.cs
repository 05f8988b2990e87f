/*
 * Routes mouse input on a WPF element to the PresentationTreeVM found in the data context of the
 * element the input started on. The handlers are subscribed in OnAttached and removed in
 * OnDetaching. Holding Ctrl while turning the wheel changes the view model's ItemSize by one step,
 * kept within MinSize and MaxSize, and consumes the event so the content does not scroll. A
 * right-click asks the view model to show its popup, except when the click lands inside a Slider.
 */
using PresentationTree.Plugin.Composer.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace PresentationTree.Plugin.Composer.View
{
    internal class PresentationTreeBehavior : Behavior<FrameworkElement>
    {
        #region Methods

        protected override void OnAttached()
        {
            base.OnAttached();

            // Guarded because the handlers have nothing to subscribe to without an associated
            // element; OnDetaching applies the same check.
            if (AssociatedObject != null)
            {
                AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
                // The tunnelling preview event reaches this handler before a ScrollViewer inside
                // the element handles the bubbling wheel event, so setting Handled here stops the
                // scroll.
                AssociatedObject.PreviewMouseWheel += OnPreviewMouseWheel;
            }
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // OriginalSource is the innermost element that was hit, which can be a content element
            // such as a text run rather than a FrameworkElement, so both kinds are checked.
            var refSource = e.OriginalSource;
            PresentationTreeVM refPresentationTreeVM = null;

            if (refSource is FrameworkElement)
            {
                var refCurrentObject = refSource as FrameworkElement;
                if (refCurrentObject.DataContext is PresentationTreeVM)
                {
                    refPresentationTreeVM = refCurrentObject.DataContext as PresentationTreeVM;
                }
                else
                {
                    // When the hit element carries some other data context, such as an item
                    // template's data, the nearest ScrollViewer ancestor's data context is tried
                    // instead.
                    var refScrollViewer = SellaNex.Helpers.IFWVisualHelper.FindAncestor<ScrollViewer>(refCurrentObject);

                    if (refScrollViewer != null && refScrollViewer.DataContext is PresentationTreeVM)
                    {
                        refPresentationTreeVM = refScrollViewer.DataContext as PresentationTreeVM;
                    }
                }
            }
            else if (refSource is FrameworkContentElement)
            {
                var refCurrentObject = refSource as FrameworkContentElement;
                if (refCurrentObject.DataContext is PresentationTreeVM)
                {
                    refPresentationTreeVM = refCurrentObject.DataContext as PresentationTreeVM;
                }
            }

            if (refPresentationTreeVM != null)
            {
                // Without Ctrl the event is left unhandled and the wheel scrolls as usual.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    e.Handled = true;
                    int refDelta = 0;

                    // Only the sign of Delta is used, so one notch of +120 and a larger delta both
                    // give a step of +1.
                    if (e.Delta > 0)
                    {
                        refDelta = 1;
                    }
                    else
                    {
                        refDelta = -1;
                    }

                    // The size changes only if the result stays inside the range. For example,
                    // with ItemSize 10 and MaxSize 10, a +1 step would give 11 and is skipped, but
                    // the event is still handled, so nothing scrolls either.
                    if (refPresentationTreeVM.ItemSize + refDelta >= refPresentationTreeVM.MinSize && refPresentationTreeVM.ItemSize + refDelta <= refPresentationTreeVM.MaxSize)
                    {
                        refPresentationTreeVM.ItemSize = refPresentationTreeVM.ItemSize + refDelta;
                    }
                }
            }
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var refSource = e.OriginalSource;

            if (refSource is FrameworkElement)
            {
                var refCurrentObject = refSource as FrameworkElement;

                if (refCurrentObject.DataContext is PresentationTreeVM)
                {
                    // Right-clicks inside a Slider within the tree leave the popup closed.
                    var refSlider = SellaNex.Helpers.IFWVisualHelper.FindAncestor<Slider>(refCurrentObject);
                    if (refSlider != null)
                    {
                        return;
                    }

                    (refCurrentObject.DataContext as PresentationTreeVM).ShowPopUp();
                }
            }
            else if (refSource is FrameworkContentElement)
            {
                var refCurrentObject = refSource as FrameworkContentElement;
                if (refCurrentObject.DataContext is PresentationTreeVM)
                {
                    (refCurrentObject.DataContext as PresentationTreeVM).ShowPopUp();
                }
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                // Unsubscribing mirrors OnAttached, so a detached behaviour no longer changes the
                // view model.
                AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
                AssociatedObject.PreviewMouseWheel -= OnPreviewMouseWheel;
            }

            base.OnDetaching();
        }

        #endregion Methods
    }
}
