/*
 * Shows a toolbar item's tooltip after a delay while the mouse rests on it. MouseEnter schedules a
 * named task that runs the item's ShowTooltipCommand through InvokeOnUIThread, and MouseLeave or
 * any mouse press cancels that task. The view model is taken from the element's DataContext once,
 * at attach time.
 */
using System;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace SellaNex.Composer.View.Behaviors
{
    /// <summary>
    /// Class used to show the tooltip of a toolbar item after a while,
    /// when the mouse is over the item.
    /// </summary>
    public class ToolbarItemTooltipBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The tooltip will be shown after a delay, this constant gives the taskName of the delayed task.
        /// </summary>
        public const string ShowTooltipTaskName = "ShowToolbarTooltip";

        /// <summary>
        /// Read only in OnAttached, so a DataContext that arrives or changes later is not seen, and
        /// all three handlers do nothing while it is null.
        /// </summary>
        private ToolbarItemVM _item;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseEnter += OnAssociatedObjectMouseEnter;
            AssociatedObject.MouseLeave += OnAssociatedObjectMouseLeave;
            AssociatedObject.PreviewMouseDown += OnAssociatedObjectPreviewMouseDown;
            _item = AssociatedObject.DataContext as ToolbarItemVM;
        }

        protected override void OnDetaching()
        {
            _item = null;
            AssociatedObject.MouseEnter -= OnAssociatedObjectMouseEnter;
            AssociatedObject.MouseLeave -= OnAssociatedObjectMouseLeave;
            AssociatedObject.PreviewMouseDown -= OnAssociatedObjectPreviewMouseDown;
            base.OnDetaching();
        }

        #region Events
        private void OnAssociatedObjectMouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            if (_item == null)
            {
                return;
            }
            // The task name is the same constant for every toolbar item, so a leave or press on
            // one item cancels the pending tooltip under that shared name.
            IFWNamedTask.AddNamedTask(ShowTooltipTaskName, 400, () =>
            {
                this.InvokeOnUIThread(() =>
                {
                    // The command is passed a null parameter and runs at Normal dispatcher
                    // priority.
                    _item.ShowTooltipCommand.Execute(null);
                }, DispatcherPriority.Normal);
            });
        }

        private void OnAssociatedObjectMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            if (_item == null)
            {
                return;
            }
            IFWNamedTask.CancelNamedTask(ShowTooltipTaskName);
        }

        /// <summary>
        /// A press cancels the pending tooltip so it does not appear while the item is being
        /// clicked.
        /// </summary>
        private void OnAssociatedObjectPreviewMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (_item == null)
            {
                return;
            }
            IFWNamedTask.CancelNamedTask(ShowTooltipTaskName);
        }
        #endregion
    }
}
