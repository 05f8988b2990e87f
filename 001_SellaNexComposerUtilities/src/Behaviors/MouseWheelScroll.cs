namespace SellaNex.Composer.Utilities.Behaviors
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;

    /// <summary>
    /// ScrollViewer behavior for adding mouse wheel down event customization
    /// </summary>
    public class MouseWheelScroll : Behavior<ScrollViewer>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MouseWheelScroll"/> class.
        /// </summary>
        public MouseWheelScroll()
        {
        }

        /// <summary>
        /// Called after the behavior is attached to the AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.PreviewMouseWheel += new MouseWheelEventHandler(this.MouseWheelScroll_PreviewMouseWheel);
        }

        /// <summary>
        /// Handles the PreviewMouseWheel event of the AssociatedObject control
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void MouseWheelScroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollviewer = this.AssociatedObject;
            // Delta is positive when the wheel turns away from the user, so subtracting it scrolls
            // up. For example, at offset 300 one notch (Delta 120) asks for offset 180. The
            // ScrollViewer clamps the offset to its range. The event is marked handled.
            scrollviewer.ScrollToVerticalOffset(this.AssociatedObject.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            ScrollViewer scrollviewer = this.AssociatedObject;
            scrollviewer.PreviewMouseWheel -= new MouseWheelEventHandler(this.MouseWheelScroll_PreviewMouseWheel);
        }
    }
}
