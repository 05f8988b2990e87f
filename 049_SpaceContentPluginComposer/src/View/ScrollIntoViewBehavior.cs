/*
 * Keeps a tree node's element in view. When the node's view model becomes selected and the element
 * is visible, the nearest ancestor ScrollViewer is scrolled so the element sits with a margin
 * inside the viewport. The view model subscriptions are dropped on its Disposed event or on
 * detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace SpaceContent.Plugin.Composer.View
{
    using ViewModel;

    internal class ScrollIntoViewBehavior : Behavior<FrameworkElement>
    {
        private BaseNodeVM vm;
        private ScrollViewer scroll;

        protected override void OnAttached()
        {
            base.OnAttached();
            // Only a DataContext present at attach time is used; a non-BaseNodeVM context leaves
            // the behavior inert.
            if (this.AssociatedObject.DataContext is BaseNodeVM)
            {
                this.vm = (BaseNodeVM)this.AssociatedObject.DataContext;

                this.scroll = null;
                FrameworkElement elem = this.AssociatedObject;
                while (this.scroll == null && (elem = VisualTreeHelper.GetParent(elem) as FrameworkElement) != null)
                {
                    this.scroll = elem as ScrollViewer;
                }

                if (this.scroll == null)
                {
                    // With no ScrollViewer ancestor there is nothing to scroll, so the behavior
                    // removes itself before subscribing.
                    this.Detach();
                    return;
                }

                this.vm.IsSelectedChanged += vm_IsSelectedChanged;
                vm.Disposed += vm_Disposed;
            }
        }

        private void vm_Disposed(object sender, System.EventArgs e)
        {
            if (vm != null)
            {
                this.vm.IsSelectedChanged -= vm_IsSelectedChanged;
                vm.Disposed -= vm_Disposed;
            }
        }

        void vm_IsSelectedChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue && this.AssociatedObject.IsVisible)
            {
                this.ScrollToMe();
            }
        }

        private void ScrollToMe()
        {
            // Each row is taken to be 24 units tall. The point (0, 24 + offset) mapped into the
            // scroll viewer gives the element's bottom in content coordinates; at viewport y 390
            // with offset 100, Y = 514.
            int itemHeight = 24;

            System.Windows.Point scopeTopLeft = this.AssociatedObject.TransformToVisual(this.scroll).Transform(new System.Windows.Point(0.0, itemHeight + this.scroll.VerticalOffset));

            if (itemHeight > this.scroll.ViewportHeight)
            {
                // When the viewport is shorter than one row, the element's top is placed at the
                // viewport's top.
                this.scroll.ScrollToVerticalOffset(scopeTopLeft.Y - itemHeight);
            }
            else if (scopeTopLeft.Y >= this.scroll.ViewportHeight + this.scroll.VerticalOffset - itemHeight)
            {
                // Near the bottom edge: with viewport 400 and offset 100, 514 >= 476, so the
                // offset becomes 514 - 400 + 24 = 138, leaving one row of space below the element.
                this.scroll.ScrollToVerticalOffset(scopeTopLeft.Y - this.scroll.ViewportHeight + itemHeight);
            }
            else if (scopeTopLeft.Y <= this.scroll.VerticalOffset + itemHeight * 2)
            {
                // Near the top edge: scrolls so that one row of space stays above the element's
                // top.
                this.scroll.ScrollToVerticalOffset(scopeTopLeft.Y - itemHeight * 2);
            }
        }

        protected override void OnDetaching()
        {
            if (this.vm != null)
            {
                this.vm.IsSelectedChanged -= vm_IsSelectedChanged;
                vm.Disposed -= vm_Disposed;
            }

            base.OnDetaching();
        }
    }
}
