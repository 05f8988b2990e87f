/*
 * Keeps a draggable panel item's CanBeDragged flag in step with four view states: whether its node
 * is being renamed, its displayed name, and whether the mouse is over the trigger or bindings
 * indicator. Each of the five dependency properties, PanelItem included, has a static change
 * callback that forwards to a protected virtual hook, and every hook calls
 * SetCanBeDraggedProperty. The flag is recomputed on each change, so the order in which bindings
 * deliver values does not matter.
 */
using System.Windows;
using System.Windows.Interactivity;
using SellaNex.Composer.Common.Workspace.Panels;

namespace SellaNex.Composer.View.Behaviors
{
    public class CanDragPanelItemBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The item whose CanBeDragged flag is written. Until it is set, changes to the other
        /// properties are computed but not stored anywhere.
        /// </summary>
        public static readonly DependencyProperty PanelItemProperty = DependencyProperty.Register(
            "PanelItem", typeof(IDraggablePanelItemVM), typeof(CanDragPanelItemBehavior), 
            new FrameworkPropertyMetadata(null, OnPanelItemChanged));

        public IDraggablePanelItemVM PanelItem
        {
            get { return (IDraggablePanelItemVM)GetValue(PanelItemProperty); }
            set { SetValue(PanelItemProperty, value); }
        }

        /// <summary>
        /// All five static callbacks follow the same pattern: cast the sender to the behavior and
        /// read the new value back from the property, which equals e.NewValue at this point.
        /// </summary>
        private static void OnPanelItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = ((CanDragPanelItemBehavior)d);
            var oldValue = (IDraggablePanelItemVM)e.OldValue;
            var newValue = behavior.PanelItem;
            behavior.OnPanelItemChanged(oldValue, newValue);
        }

        /// <summary>
        /// Recomputing here gives a newly bound item the correct flag at once. The item that was
        /// replaced keeps whatever value it was last given.
        /// </summary>
        protected virtual void OnPanelItemChanged(IDraggablePanelItemVM oldPanelItem, IDraggablePanelItemVM newPanelItem)
        {
            SetCanBeDraggedProperty();
        }


        public static readonly DependencyProperty IsNodeRenamingProperty = DependencyProperty.Register(
            "IsNodeRenaming", typeof(bool), typeof(CanDragPanelItemBehavior),
            new FrameworkPropertyMetadata(false, OnIsNodeRenamingChanged));

        public bool IsNodeRenaming
        {
            get { return (bool)GetValue(IsNodeRenamingProperty); }
            set { SetValue(IsNodeRenamingProperty, value); }
        }

        private static void OnIsNodeRenamingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = ((CanDragPanelItemBehavior)d);
            var oldValue = (bool)e.OldValue;
            var newValue = behavior.IsNodeRenaming;
            behavior.OnIsNodeRenamingChanged(oldValue, newValue);
        }

        /// <summary>
        /// A subclass that overrides any of these virtual hooks without calling base stops the flag
        /// from being recomputed for that property.
        /// </summary>
        protected virtual void OnIsNodeRenamingChanged(bool oldIsNodeRenaming, bool newIsNodeRenaming)
        {
            SetCanBeDraggedProperty();
        }


        public static readonly DependencyProperty ItemNameProperty = DependencyProperty.Register(
            "ItemName", typeof(string), typeof(CanDragPanelItemBehavior), 
            new FrameworkPropertyMetadata(null, OnItemNameChanged));

        public string ItemName
        {
            get { return (string)GetValue(ItemNameProperty); }
            set { SetValue(ItemNameProperty, value); }
        }

        private static void OnItemNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = ((CanDragPanelItemBehavior)d);
            var oldValue = (string)e.OldValue;
            var newValue = behavior.ItemName;
            behavior.OnItemNameChanged(oldValue, newValue);
        }

        /// <summary>
        /// A null or empty name counts the same as renaming. For example, ItemName "" gives
        /// CanBeDragged false even when the other three flags are false.
        /// </summary>
        protected virtual void OnItemNameChanged(string oldItemName, string newItemName)
        {
            SetCanBeDraggedProperty();
        }


        public static readonly DependencyProperty IsMouseOverTriggerIndicatorProperty = DependencyProperty.Register(
            "IsMouseOverTriggerIndicator", typeof(bool), typeof(CanDragPanelItemBehavior), 
            new FrameworkPropertyMetadata(false, OnIsMouseOverTriggerIndicatorChanged));

        public bool IsMouseOverTriggerIndicator
        {
            get { return (bool)GetValue(IsMouseOverTriggerIndicatorProperty); }
            set { SetValue(IsMouseOverTriggerIndicatorProperty, value); }
        }

        private static void OnIsMouseOverTriggerIndicatorChanged(DependencyObject d,
                                                                 DependencyPropertyChangedEventArgs e)
        {
            var behavior = ((CanDragPanelItemBehavior)d);
            var oldValue = (bool)e.OldValue;
            var newValue = behavior.IsMouseOverTriggerIndicator;
            behavior.OnIsMouseOverTriggerIndicatorChanged(oldValue, newValue);
        }

        protected virtual void OnIsMouseOverTriggerIndicatorChanged(bool oldIsMouseOverTriggerIndicator,
                                                                    bool newIsMouseOverTriggerIndicator)
        {
            SetCanBeDraggedProperty();
        }



        public static readonly DependencyProperty IsMouseOverBindingsIndicatorProperty = DependencyProperty.Register(
            "IsMouseOverBindingsIndicator", typeof(bool), typeof(CanDragPanelItemBehavior),
            new FrameworkPropertyMetadata(false, OnIsMouseOverBindingsIndicatorChanged));

        public bool IsMouseOverBindingsIndicator
        {
            get { return (bool)GetValue(IsMouseOverBindingsIndicatorProperty); }
            set { SetValue(IsMouseOverBindingsIndicatorProperty, value); }
        }

        private static void OnIsMouseOverBindingsIndicatorChanged(DependencyObject d,
                                                                  DependencyPropertyChangedEventArgs e)
        {
            var behavior = ((CanDragPanelItemBehavior)d);
            var oldValue = (bool)e.OldValue;
            var newValue = behavior.IsMouseOverBindingsIndicator;
            behavior.OnIsMouseOverBindingsIndicatorChanged(oldValue, newValue);
        }

        protected virtual void OnIsMouseOverBindingsIndicatorChanged(bool oldIsMouseOverBindingsIndicator,
                                                                     bool newIsMouseOverBindingsIndicator)
        {
            SetCanBeDraggedProperty();
        }



        /// <summary>
        /// Drag is allowed only when all four conditions hold: not renaming, a non-empty name, and
        /// the mouse over neither indicator. For example, IsMouseOverTriggerIndicator true with the
        /// other three conditions met gives false; when the mouse leaves, the flag goes back to
        /// true.
        /// </summary>
        private void SetCanBeDraggedProperty()
        {
            if (PanelItem != null)
            {
                PanelItem.CanBeDragged = !IsNodeRenaming &&
                                         !string.IsNullOrEmpty(ItemName) &&
                                         !IsMouseOverBindingsIndicator &&
                                         !IsMouseOverTriggerIndicator;
            }
        }
    }
}
