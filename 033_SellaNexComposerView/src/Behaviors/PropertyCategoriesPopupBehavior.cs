using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using SellaNex.Composer.Controls;
using SellaNex.Helpers;

namespace SellaNex.Composer.View.Behaviors
{
    /// <summary>
    /// Class used to attach a <see cref="WindowControl"/> to a <see cref="UIElement"/> using the MouseEnter, MouseLeave and PreviewMouseDown events.
    /// </summary>
    public class PropertyCategoriesPopupBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Passed straight to IFWNamedTask.AddNamedTask as the wait before the popup is shown.
        /// Defaults to 600.
        /// </summary>
        public static readonly DependencyProperty PopupDelayProperty = DependencyProperty.Register(
            "PopupDelay", typeof(int), typeof(PropertyCategoriesPopupBehavior), new FrameworkPropertyMetadata(600));

        public int PopupDelay
        {
            get { return (int)GetValue(PopupDelayProperty); }
            set { SetValue(PopupDelayProperty, value); }
        }



        public static readonly DependencyProperty PopupProperty = DependencyProperty.Register(
            "Popup", typeof(WindowControl), typeof(PropertyCategoriesPopupBehavior),
            new FrameworkPropertyMetadata(null, OnPopupChanged));

        public WindowControl Popup
        {
            get { return (WindowControl)GetValue(PopupProperty); }
            set { SetValue(PopupProperty, value); }
        }

        private static void OnPopupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = ((PropertyCategoriesPopupBehavior)d);
            var oldValue = (WindowControl)e.OldValue;
            var newValue = behavior.Popup;
            behavior.OnPopupChanged(oldValue, newValue);
        }

        /// <summary>
        /// Left empty. Swapping the popup does not cancel a pending show, but the callback reads
        /// Popup again when it runs, so the newer value is the one shown.
        /// </summary>
        protected virtual void OnPopupChanged(WindowControl oldPopup, WindowControl newPopup)
        {
        }



        private readonly string _delayTask;

        /// <summary>
        /// The constructor has to generate a unique ID for the delayTask used to dispay the attached popup
        /// </summary>
        public PropertyCategoriesPopupBehavior()
        {
            // The task name is built from this instance's hash code, so the cancel calls below
            // target this behavior's pending popup rather than a name shared with other behaviors.
            _delayTask = "CategoriesPopupBehavior_" + GetHashCode();
        }

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>
        /// Override this to hook up functionality to the AssociatedObject.
        /// </remarks>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseEnter += OnAssociatedObjectMouseEnter;
            AssociatedObject.MouseLeave += OnAssociatedObjectMouseLeave;
            AssociatedObject.PreviewMouseDown += OnAssociatedObjectPreviewMouseDown;
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        /// <remarks>
        /// Override this to unhook functionality from the AssociatedObject.
        /// </remarks>
        protected override void OnDetaching()
        {
            AssociatedObject.MouseEnter -= OnAssociatedObjectMouseEnter;
            AssociatedObject.MouseLeave -= OnAssociatedObjectMouseLeave;
            AssociatedObject.PreviewMouseDown -= OnAssociatedObjectPreviewMouseDown;
            base.OnDetaching();
        }


        #region Events

        private void OnAssociatedObjectMouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            if (Popup != null)
            {
                // The delayed callback is marshalled back to the UI thread before it touches the
                // control. Popup is checked again there because it may have been cleared during
                // the wait.
                IFWNamedTask.AddNamedTask(_delayTask, PopupDelay, () =>
                {
                    this.InvokeOnUIThread(() =>
                    {
                        if (Popup != null)
                        {
                            Popup.Showing = true;
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Leaving only cancels a show that has not happened yet. A popup already showing is not
        /// hidden here.
        /// </summary>
        private void OnAssociatedObjectMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            IFWNamedTask.CancelNamedTask(_delayTask);
        }

        /// <summary>
        /// A press before the delay elapses cancels the show, so clicking the element does not also
        /// open the popup.
        /// </summary>
        private void OnAssociatedObjectPreviewMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            IFWNamedTask.CancelNamedTask(_delayTask);
        }
        #endregion
    }
}
