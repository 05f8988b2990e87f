using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows.Media;

using PresentationTree.Plugin.Composer.ViewModel;

namespace PresentationTree.Plugin.Composer.View
{
    /// <summary>
    /// Behavior class for FrameworkElement
    /// The purpose of this behavior is to make sure the associated FrameworkElement will be made visible to the user when refererring ViewModel becomes selected.
    /// <example>
    /// <code>
    /// Add <c>xmlns:dphelper="clr-namespace:PresentationTree.Plugin.Composer.View"</c> in the header of the XAML file.
    /// 
    /// Add the code below in the XAML element
    /// <![CDATA[
    /// <i:Interaction.Behaviors>
    ///     <dphelper:ScrollIntoViewBehavior />
    /// </i:Interaction.Behaviors>
    /// ]]>
    /// 
    /// Don't forget to add a reference to System.Windows.Interactivity
    /// </code>
    /// </example>
    /// </summary>
    internal class ScrollIntoViewBehavior : Behavior<FrameworkElement>
    {
        private BaseNodeVM vm;
        private ScrollViewer scroll;

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// Override this to hook up functionality to the AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Only elements whose DataContext is a BaseNodeVM at attach time get the behavior; a
            // DataContext set later is not picked up.
            if (AssociatedObject.DataContext is BaseNodeVM)
            {
                vm = (BaseNodeVM)AssociatedObject.DataContext;

                // Find the ScrollViewer in the AssociatedObject visual parents
                scroll = null;
                FrameworkElement parent = AssociatedObject;

                // The nearest ScrollViewer ancestor is used; the walk stops at the first parent
                // that is not a FrameworkElement.
                while (scroll == null && (parent = VisualTreeHelper.GetParent(parent) as FrameworkElement) != null)
                {
                    scroll = parent as ScrollViewer;
                }

                // Make sure we found one
                if (scroll == null)
                {
                    // Without a ScrollViewer there is nothing to scroll, so the behavior detaches
                    // itself right away.
                    Detach();
                    return;
                }

                // Connect to the drag over event to detect when the user drags an item over the ScrollViewer
                AssociatedObject.DragOver += scroll_DragOver;

                // Connect to the Selected event so we can see when the data context gets selected
                vm.IsSelectedChanged += vm_IsSelectedChanged;

                // Detect when the data context gets deleted and remove the event handler
                vm.Disposed += vm_Disposed;

                // Check whether IsSelected is true right away (when loaded)
                if (!AssociatedObject.IsLoaded)
                {
                    AssociatedObject.Loaded += AssociatedObject_Loaded;
                }
            }
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Loaded -= AssociatedObject_Loaded;

            if (vm.IsSelected)
            {
                ScrollToMe();
            }
        }

        private void vm_Disposed(object sender, System.EventArgs e)
        {
            if (vm != null)
            {
                vm.IsSelectedChanged -= vm_IsSelectedChanged;
                AssociatedObject.DragOver -= scroll_DragOver;
                AssociatedObject.Loaded -= AssociatedObject_Loaded;
            }
        }

        private void scroll_DragOver(object sender, DragEventArgs e)
        {
            // Dragging over the element scrolls it into view, which helps reach rows near the
            // viewport edges.
            ScrollToMe();
        }

        private void vm_IsSelectedChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool> args)
        {
            // Collapsed or hidden nodes are skipped because their layout sizes are not valid for
            // scrolling.
            if (args.NewValue && AssociatedObject.IsVisible)
            {
                ScrollToMe();
            }
        }

        private void ScrollToMe()
        {
            // find the visual topmost point of the associated object relative to the scrolled view
            Point topMostPoint = AssociatedObject.TransformToVisual(scroll).Transform(new Point(0, AssociatedObject.ActualHeight + scroll.VerticalOffset));

            // An element taller than the viewport is aligned so its top sits 10 units above the
            // viewport top.
            if (AssociatedObject.ActualHeight > scroll.ViewportHeight)
            {
                scroll.ScrollToVerticalOffset(topMostPoint.Y - AssociatedObject.ActualHeight - 10);
            }
            else if (topMostPoint.Y >= scroll.ViewportHeight + scroll.VerticalOffset - AssociatedObject.ActualHeight)
            {
                scroll.ScrollToVerticalOffset(topMostPoint.Y - scroll.ViewportHeight + AssociatedObject.ActualHeight);
            }
            else if (topMostPoint.Y <= scroll.VerticalOffset + AssociatedObject.ActualHeight)
            {
                // For example, with a row height of 20 and a bottom at Y 500, the offset becomes
                // 460, leaving the row's top at 480.
                scroll.ScrollToVerticalOffset(topMostPoint.Y - AssociatedObject.ActualHeight * 2);
            }
            //else we're happy we're visible
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// 
        /// </summary>
        protected override void OnDetaching()
        {
            if (vm != null)
            {
                vm.IsSelectedChanged -= vm_IsSelectedChanged;
                vm.Disposed -= vm_Disposed;
                AssociatedObject.DragOver -= scroll_DragOver;
                AssociatedObject.Loaded -= AssociatedObject_Loaded;
            }

            base.OnDetaching();
        }
    }
}
