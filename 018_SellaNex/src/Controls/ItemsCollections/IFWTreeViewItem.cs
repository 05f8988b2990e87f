/*
 * Tree view item that turns touch or left-mouse presses into a read-only IsPressed state and
 * selects or toggles itself on release. A down takes device capture and presses the item. Moves
 * while captured keep IsPressed matched to whether the device is over the header grid, or over the
 * whole item when there is none. An up while still pressed calls TryToSelect and releases capture,
 * and losing the last capture clears IsPressed. Changes of pressed, selected and expanded each
 * switch the matching visual state, and Loaded sets the starting states.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Microsoft.Surface.Presentation.Input;

using SellaNex.Input;
using SellaNex.Controls.Common;

namespace SellaNex.Controls.ItemsCollections
{
    

    [TemplatePart(Name = "PART_GridHeader", Type = typeof(Grid))]
    [TemplateVisualState(Name = "Selected", GroupName = "SelectionStatesGroup")]
    [TemplateVisualState(Name = "Unselected", GroupName = "SelectionStatesGroup")]
    [TemplateVisualState(Name = "Pressed", GroupName = "PressedStatesGroup")]
    [TemplateVisualState(Name = "Released", GroupName = "PressedStatesGroup")]
    [TemplateVisualState(Name = "Expanded", GroupName = "ExpandStatesGroup")]
    [TemplateVisualState(Name = "Collapsed", GroupName = "ExpandStatesGroup")]
    public class IFWTreeViewItem : TreeViewItem
    {

        #region variables
        /// <summary>
        /// Set in OnApplyTemplate. It is null when the template has no PART_GridHeader grid, and
        /// then the bounds test uses the whole item instead.
        /// </summary>
        protected Grid m_refPART_GridHeader;
        #endregion

        static IFWTreeViewItem()
        {
            var objectType = typeof(IFWTreeViewItem);

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                objectType,
                new FrameworkPropertyMetadata(objectType));

            // IsPressed is registered read-only, with the key and the public property both
            // assigned here. Only code holding the key, through the protected internal setter, can
            // change the value.
            IsPressedPropertyKey = DependencyProperty.RegisterReadOnly(
                "IsPressed",
                typeof(bool),
                objectType,
                new FrameworkPropertyMetadata(false, OnIsPressedChanged)
            );

            IsPressedProperty = IsPressedPropertyKey.DependencyProperty;

            // Changes the default of the IFWCaptureThief.AllowsParentToStealCapture attached
            // property to true for this type only.
            IFWCaptureThief.AllowsParentToStealCaptureProperty.OverrideMetadata(
                typeof(IFWTreeViewItem),
                new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IFWTreeViewItem() {

            // The Selected, Expanded and Pressed handlers below run only on changes, so Loaded is
            // where an item that starts expanded or selected gets its visual states.
            this.Loaded += OnLoaded;
        }

        #region Dependency properties 

        /// <summary>
        /// IsPressed property changed call back
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnIsPressedChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((IFWTreeViewItem)(d)).OnIsPressedChanged(e);
        }


        public static readonly DependencyProperty IsPressedProperty;
        private static readonly DependencyPropertyKey IsPressedPropertyKey;

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            protected internal set { SetValue(IsPressedPropertyKey, value); }
        }

        #endregion

        /// <summary>
        /// Convenient get for the parent TreeView
        /// </summary>
        protected TreeView ParentTreeView
        {
            // ItemsControlFromItemContainer returns the control that generated this container. For
            // a nested item that is its parent IFWTreeViewItem, not a TreeView, so the cast gives
            // null and only top-level items get a result.
            get { return ItemsControl.ItemsControlFromItemContainer(this) as TreeView; }
        }


        #region Functional methods

        /// <summary>
        /// Tests whether the given point is inside the controls' bounding-box.
        /// </summary>
        /// <param name="ptPositionRelativeToControl">A point to check whether it is within the control's bounding-box.
        /// This point coordinates must be relative to the control.</param>
        /// <returns></returns>
        protected virtual bool IsInsideBoundingBox(Point ptPositionRelativeToControl)
        {
            // Edges are inclusive, and the origin is the item's top-left corner. With a 200 by 40
            // header, the point (100, 50) is outside even when the expanded item is taller, so
            // sliding over child items drops the press.
            if (m_refPART_GridHeader != null)
            {
                return (ptPositionRelativeToControl.X >= 0 &&
                        ptPositionRelativeToControl.X <= m_refPART_GridHeader.ActualWidth &&
                        ptPositionRelativeToControl.Y >= 0 &&
                        ptPositionRelativeToControl.Y <= m_refPART_GridHeader.ActualHeight);
            }
            else
            {
                return (ptPositionRelativeToControl.X >= 0 &&
                        ptPositionRelativeToControl.X <= this.ActualWidth &&
                        ptPositionRelativeToControl.Y >= 0 &&
                        ptPositionRelativeToControl.Y <= this.ActualHeight);
            }
        }

        protected void TryToSelect() {

            // A parent toggles: if it is selected and expanded it is collapsed and deselected, and
            // any other combination is expanded and selected. A leaf only ever becomes selected,
            // so tapping a selected leaf again keeps it selected.
            if (HasItems)
            {
                if (IsSelected && IsExpanded)
                {
                    // Collapse comes before deselect here, and expand before select in the other
                    // branch. The Expanded or Collapsed state change therefore runs before the
                    // Selected or Unselected one.
                    IsExpanded = false;
                    IsSelected = false;
                }
                else
                {
                    IsExpanded = true;
                    IsSelected = true;
                }
            }
            else 
            {
                IsSelected = true;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The touch overrides skip the base TreeViewItem handling and go straight to the shared
        /// device handlers, which decide capture and handling themselves.
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            OnInputDeviceDown(e);
        }

        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            OnGotInputDeviceCapture(e);
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            OnInputDeviceMove(e);
        }

        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            OnLostInputDeviceCapture(e);
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            OnInputDeviceUp(e);
        }

        /// <summary>
        /// Mouse events reach the shared handlers only for the left button and only when
        /// IFWInputHelpers.MouseEventIsNotATouch accepts them. Each mouse event is then marked
        /// handled, so ordinary handlers on ancestor items do not see it.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.LeftButton == MouseButtonState.Pressed &&
                e.ChangedButton == MouseButton.Left &&
                IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceDown(e);
            }

            e.Handled = true;
        }

        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);

            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnGotInputDeviceCapture(e);
            }

            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed &&
                IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceMove(e);
            }

            e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnLostInputDeviceCapture(e);
            }

            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.ChangedButton == MouseButton.Left &&
                e.LeftButton == MouseButtonState.Released &&
                IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceUp(e);
            }

            e.Handled = true;
        }

        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            e.Handled = true;

            // Pressing depends on capture succeeding. If Capture returns false, the event is still
            // handled but IsPressed stays unchanged.
            if (e.Device.Capture(this))
            {
                if (!IsPressed)
                {
                    IsPressed = true;
                }
            }
        }

        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            // Capture events bubble, so a nested item taking capture also passes through its
            // ancestors; only the item that actually took capture marks the event handled.
            if (e.OriginalSource == this)
            {
                e.Handled = true;
            }
        }

        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            // Only the capturing item tracks the device. Sliding out of the bounding box sets
            // IsPressed false and sliding back sets it true, so a release outside selects nothing.
            // Exceptions from reading the position are discarded.
            if (e.Device.GetCaptured() == this)
            {
                e.Handled = true;

                try
                {
                    Point ptPositionRelativeToControl = e.Device.GetPosition(this);

                    bool isInsideBoundingBox = IsInsideBoundingBox(ptPositionRelativeToControl);

                    IsPressed = isInsideBoundingBox;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Without capture, touch moves stay unhandled and keep bubbling. For the mouse,
                // OnMouseMove marks the event handled afterwards anyway.
                e.Handled = false;
            }
        }

        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            if (e.OriginalSource == this)
            {
                if (IsPressed)
                {
                    // IsPressed is cleared only when no touch or mouse capture is left on this
                    // item. For example, one of two fingers losing capture keeps the press.
                    if (!AreAnyTouchesCaptured && !IsMouseCaptured)
                    {
                        IsPressed = false;
                    }
                }

                e.Handled = true;
            }
        }

        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                if (IsPressed == true)
                {
                    // The lifting device still holds capture at this point, so a count of one
                    // means it is the last touch. With two fingers captured, the first one lifted
                    // releases without selecting; the second one selects.
                    if ((this.TouchesCaptured.Count() == 1 || this.IsMouseCaptured))
                    {
                        TryToSelect();
                    }
                }

                // Releasing capture runs the lost-capture handling above, which clears IsPressed
                // once nothing else is captured.
                e.Device.Capture(null);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Children at every depth get IFWTreeViewItem containers, so the press and selection
        /// behaviour covers the whole tree.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new IFWTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is IFWTreeViewItem);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_refPART_GridHeader = GetTemplateChild("PART_GridHeader") as Grid;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Transitions are off so the starting states appear at once. Released is set as well,
            // because no press is active on load.
            if (IsExpanded)
            {    
                VisualStateManager.GoToState(this, "Expanded", false);
            }
            else
            {
                VisualStateManager.GoToState(this, "Collapsed", false);
            }

            if (IsSelected)
            {
                VisualStateManager.GoToState(this, "Selected", false);
            }
            else
            {
                VisualStateManager.GoToState(this, "Unselected", false);
            }

            VisualStateManager.GoToState(this, "Released", false);

        }

        /// <summary>
        /// Handler of the IsPressed property changed event.
        /// </summary>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        protected virtual void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {

            // Transitions are used here, unlike in OnLoaded, because this runs on a change while
            // the item is live.
            if ((bool)e.NewValue == true)
            {
                VisualStateManager.GoToState(this, "Pressed", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Released", true);
            }
        }

        /// <summary>
        /// Handler of the Selected routed event.
        /// </summary>
        /// <param name="e">RoutedEventArgs</param>
        protected override void OnSelected(RoutedEventArgs e)
        {
            // Selection, expansion and pressing belong to separate visual state groups, so these
            // calls leave the state of the other groups as it is.
            base.OnSelected(e);

            VisualStateManager.GoToState(this, "Selected", true);
        }

        /// <summary>
        /// Handler of the Unselected routed event.
        /// </summary>
        /// <param name="e">RoutedEventArgs</param>
        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);

            VisualStateManager.GoToState(this, "Unselected", true);
        }

        /// <summary>
        /// Handler of the Expanded routed event.
        /// </summary>
        /// <param name="e">RoutedEventArgs</param>
        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);

            VisualStateManager.GoToState(this, "Expanded", true);
        }

        /// <summary>
        /// Handler of the Collapsed routed event.
        /// </summary>
        /// <param name="e">RoutedEventArgs</param>
        protected override void OnCollapsed(RoutedEventArgs e)
        {
            base.OnCollapsed(e);

            VisualStateManager.GoToState(this, "Collapsed", true);
        }

        #endregion
    }
}
