/*
 * A list box whose item containers defer the click on an already selected item. A press on an
 * unselected item selects it at once. A press on a selected item is replayed as the base press
 * only on release, and only if the pointer has not entered the item in between.
 */
using System.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.Composer.Controls
{
    public class DragDropListBox : ListBox
    {
        public DragDropListBox() : base() { }

        /// <summary>
        /// Every generated item container is a DragDropListBoxItem, so the deferred click applies
        /// to all items.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DragDropListBoxItem();
        }
    }

    public class DragDropListBoxItem : ListBoxItem
    {
        private bool selected;
        private bool canSelect;

        protected override void OnMouseEnter(MouseEventArgs e)
        { this.canSelect = false; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            this.selected = false;
            this.canSelect = true;
            if (this.IsSelected == false)
            {
                try
                {
                    base.OnMouseLeftButtonDown(e);
                    this.selected = true;
                }
                // This exception is sometimes thrown from the call to OnMouseLeftButtonDown, but seems to be ignorable
                catch (Exception) { }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.selected == false && this.canSelect == true)
                base.OnMouseLeftButtonDown(e);
            this.selected = false;
        }
    }
}
