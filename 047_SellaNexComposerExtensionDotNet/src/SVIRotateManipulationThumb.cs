/*
 * Makes a rotation thumb follow the minimized and maximized state of the item it adorns, when that
 * item is an IFWAbstractManipulableScatterViewContainerControl. OnLoaded and OnAdornedItemChanged
 * refresh CurrentContainerControl, and its change callback moves the Minimized, Maximized,
 * Unminimized and Unmaximized handlers from the old control to the new one. Each of those events
 * copies IsMinimized and IsMaximized into two read-only properties. The minimized flag picks which
 * design property rotation writes, MinimizedOrientation or Orientation, and the maximized flag
 * hides the thumb and stops it taking input. Ctrl with Left or Right steps the angle on a
 * 15-degree grid.
 */
using System;
using System.Globalization;
using System.Windows;

using SellaNex.Assets.Containers.ContainerControls;

namespace SellaNex.Composer.Extension.DotNet
{
    public class SVIRotateManipulationThumb : RotateManipulationThumb
    {

        // Dependency Properties

        private static readonly DependencyPropertyKey CurrentContainerControlPropertyKey = DependencyProperty.RegisterReadOnly(
           "CurrentContainerControl", typeof(IFWAbstractManipulableScatterViewContainerControl), typeof(SVIRotateManipulationThumb),
           new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCurrentContainerControlChanged)));
        /// <summary>
        /// Read-only from outside: only the protected SetCurrentContainerControl, which holds the
        /// key, can change it, and each change runs OnCurrentContainerControlChanged to move the
        /// event subscriptions.
        /// </summary>
        public static readonly DependencyProperty CurrentContainerControlProperty = CurrentContainerControlPropertyKey.DependencyProperty;

        public IFWAbstractManipulableScatterViewContainerControl CurrentContainerControl
        {
            get { return ((IFWAbstractManipulableScatterViewContainerControl)GetValue(SVIRotateManipulationThumb.CurrentContainerControlProperty)); }
        }

        protected void SetCurrentContainerControl(IFWAbstractManipulableScatterViewContainerControl value)
        {
            this.SetValue(SVIRotateManipulationThumb.CurrentContainerControlPropertyKey, value);
        }

        /// <summary>
        /// WPF calls this static method on each value change, and it forwards the old and new
        /// values to the instance overload, which subclasses can override.
        /// </summary>
        private static void OnCurrentContainerControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SVIRotateManipulationThumb caller = (SVIRotateManipulationThumb)d;

            IFWAbstractManipulableScatterViewContainerControl oldCurrentContainerControl = (IFWAbstractManipulableScatterViewContainerControl)e.OldValue;
            IFWAbstractManipulableScatterViewContainerControl newCurrentContainerControl = caller.CurrentContainerControl;
            caller.OnCurrentContainerControlChanged(oldCurrentContainerControl, newCurrentContainerControl);
        }


        /// <summary>
        /// Mirrors the container's IsMinimized and is false when there is no container. It decides
        /// whether orientation is read from and written to MinimizedOrientation instead of
        /// Orientation.
        /// </summary>
        private static readonly DependencyPropertyKey IsAdornedItemMinimizedPropertyKey = DependencyProperty.RegisterReadOnly(
           "IsAdornedItemMinimized", typeof(bool), typeof(SVIRotateManipulationThumb),
           new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsAdornedItemMinimizedChanged)));
        public static readonly DependencyProperty IsAdornedItemMinimizedProperty = IsAdornedItemMinimizedPropertyKey.DependencyProperty;

        public bool IsAdornedItemMinimized
        {
            get { return (bool)GetValue(SVIRotateManipulationThumb.IsAdornedItemMinimizedProperty); }
        }

        protected void SetIsAdornedItemMinimized(bool value)
        {
            this.SetValue(SVIRotateManipulationThumb.IsAdornedItemMinimizedPropertyKey, value);
        }

        private static void OnIsAdornedItemMinimizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SVIRotateManipulationThumb caller = (SVIRotateManipulationThumb)d;

            bool oldIsAdornedItemMinimized = (bool)e.OldValue;
            bool newIsAdornedItemMinimized = caller.IsAdornedItemMinimized;
            caller.OnIsAdornedItemMinimizedChanged(oldIsAdornedItemMinimized, newIsAdornedItemMinimized);
        }

        /// <summary>
        /// Empty hook: the minimized state takes effect where the orientation property name is
        /// chosen, not here.
        /// </summary>
        protected virtual void OnIsAdornedItemMinimizedChanged(bool oldIsAdornedItemMinimized, bool newIsAdornedItemMinimized)
        {
        }


        /// <summary>
        /// Mirrors the container's IsMaximized and is false when there is no container. Its change
        /// hook updates the thumb's opacity and hit testing.
        /// </summary>
        private static readonly DependencyPropertyKey IsAdornedItemMaximizedPropertyKey = DependencyProperty.RegisterReadOnly(
           "IsAdornedItemMaximized", typeof(bool), typeof(SVIRotateManipulationThumb),
           new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsAdornedItemMaximizedChanged)));
        public static readonly DependencyProperty IsAdornedItemMaximizedProperty = IsAdornedItemMaximizedPropertyKey.DependencyProperty;

        public bool IsAdornedItemMaximized
        {
            get { return (bool)GetValue(SVIRotateManipulationThumb.IsAdornedItemMaximizedProperty); }
        }

        protected void SetIsAdornedItemMaximized(bool value)
        {
            this.SetValue(SVIRotateManipulationThumb.IsAdornedItemMaximizedPropertyKey, value);
        }

        private static void OnIsAdornedItemMaximizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SVIRotateManipulationThumb caller = (SVIRotateManipulationThumb)d;

            bool oldIsAdornedItemMaximized = (bool)e.OldValue;
            bool newIsAdornedItemMaximized = caller.IsAdornedItemMaximized;
            caller.OnIsAdornedItemMaximizedChanged(oldIsAdornedItemMaximized, newIsAdornedItemMaximized);
        }

        /// <summary>
        /// An override that does not call this base keeps the thumb visible and clickable while the
        /// item is maximized.
        /// </summary>
        protected virtual void OnIsAdornedItemMaximizedChanged(bool oldIsAdornedItemMaximized, bool newIsAdornedItemMaximized)
        {
            UpdateIsVisibleProperty();
        }


        /// <summary>
        /// Loading resolves the container control, so the minimized and maximized handlers are
        /// attached once the thumb is in the tree.
        /// </summary>
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            UpdateCurrentContainerControl();
        }

        /// <summary>
        /// Called for every change of CurrentContainerControl, including changes to or from null.
        /// Detaching from the old control stops a control that is no longer adorned from updating
        /// this thumb. The flags are then re-read so they match the new control at once, or reset
        /// to false when it is null.
        /// </summary>
        protected virtual void OnCurrentContainerControlChanged(IFWAbstractManipulableScatterViewContainerControl refOldValue, IFWAbstractManipulableScatterViewContainerControl refNewValue)
        {
            // Unsubscribe from the old item
            if (refOldValue != null)
            {
                refOldValue.Minimized -= new RoutedEventHandler(OnAdornedItemIsMinimizedChanged);
                refOldValue.Maximized -= new RoutedEventHandler(OnAdornedItemIsMaximizedChanged);
                refOldValue.Unminimized -= new RoutedEventHandler(OnAdornedItemIsMinimizedChanged);
                refOldValue.Unmaximized -= new RoutedEventHandler(OnAdornedItemIsMaximizedChanged);
            }

            // Subscribe to the new item
            if (refNewValue != null)
            {
                // Minimized and Unminimized share one handler, and Maximized and Unmaximized share
                // the other; both handlers re-read both flags.
                refNewValue.Minimized += new RoutedEventHandler(OnAdornedItemIsMinimizedChanged);
                refNewValue.Maximized += new RoutedEventHandler(OnAdornedItemIsMaximizedChanged);
                refNewValue.Unminimized += new RoutedEventHandler(OnAdornedItemIsMinimizedChanged);
                refNewValue.Unmaximized += new RoutedEventHandler(OnAdornedItemIsMaximizedChanged);

            }

            UpdateIsAdornedItemMinimizedMaximizedProperty();
        }

        /// <summary>
        /// Writes the angle as an invariant-culture string, so the decimal separator is always a
        /// period. The minimized flag chooses which of the two orientation properties receives it.
        /// </summary>
        protected override void UpdateOrientationProperty(double dOrientation, bool bUndoable)
        {
            UpdateProperty(IsAdornedItemMinimized ? "MinimizedOrientation" : "Orientation",
                            dOrientation.ToString(CultureInfo.InvariantCulture), bUndoable, true);
        }

        protected override void HandleKeyPressed(System.Windows.Input.Key refKey, System.Windows.Input.ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);

            // Modifiers are compared for equality, so only Ctrl alone counts: Ctrl+Shift+Right
            // does nothing here beyond the base handling.
            if (refKey == System.Windows.Input.Key.Left || refKey == System.Windows.Input.Key.Right)
            {
                if (refModifierKeys == System.Windows.Input.ModifierKeys.Control)
                {
                    if (DesignComposite != null)
                    {
                        // snap to 15°
                        var designProp = DesignComposite.GetModelProperty(IsAdornedItemMinimized ? "MinimizedOrientation" : "Orientation");
                        if (designProp != null)
                        {
                            // Convert.ToInt32 rounds to the nearest whole degree, then integer
                            // division drops the remainder toward zero. Example: 52.7 becomes 53,
                            // 53 / 15 * 15 = 45, and Right gives 60. A value of -20 gives -15,
                            // which is lifted to 345, and Left then gives 330. A value of 375
                            // becomes 15 through the modulo.
                            double dAngle = Convert.ToInt32(designProp.CurrentValue) / 15 * 15;
                            if (dAngle > 360)
                                dAngle = dAngle % 360;
                            else if (dAngle < 0)
                                dAngle = dAngle + 360;

                            if (refKey == System.Windows.Input.Key.Right)
                                dAngle += 15;
                            else if (refKey == System.Windows.Input.Key.Left)
                                dAngle -= 15;

                            // Unlike the drag path, the keyboard step is written as undoable.
                            UpdateOrientationProperty(dAngle, true);
                        }
                    }

                }
            }
        }

        protected override void OnAdornedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnAdornedItemChanged(e);
            UpdateCurrentContainerControl();
        }

        protected void OnAdornedItemIsMinimizedChanged(object sender, RoutedEventArgs e)
        {
            UpdateIsAdornedItemMinimizedMaximizedProperty();
        }

        protected void OnAdornedItemIsMaximizedChanged(object sender, RoutedEventArgs e)
        {
            UpdateIsAdornedItemMinimizedMaximizedProperty();
        }

        protected void UpdateIsAdornedItemMinimizedMaximizedProperty()
        {
            if (CurrentContainerControl != null)
            {
                SetIsAdornedItemMinimized(CurrentContainerControl.IsMinimized);
                SetIsAdornedItemMaximized(CurrentContainerControl.IsMaximized);
            }
            else
            {
                SetIsAdornedItemMinimized(false);
                SetIsAdornedItemMaximized(false);
            }
        }

        /// <summary>
        /// Uses opacity and hit testing rather than Visibility, so the thumb keeps its place in
        /// layout while hidden.
        /// </summary>
        protected void UpdateIsVisibleProperty()
        {
            Opacity = IsAdornedItemMaximized ? 0.0 : 1.0;
            IsHitTestVisible = IsAdornedItemMaximized ? false : true;
        }

        protected override void InitializeRotation(System.Windows.Input.MouseEventArgs e)
        {
            // we need to reevaluate these two properties, because the first call to this method may happen BEFORE OnLoaded,
            //  so we mau not have subscrbied to the container's Minimized/Maximized events yet...
            UpdateIsAdornedItemMinimizedMaximizedProperty();

            // A maximized item has a hidden thumb, so no rotation state is set up for it. Setup is
            // also skipped when any of the three design properties is missing.
            if (IsAdornedItemMaximized == false && DesignComposite != null)
            {
                var designPropX = DesignComposite.GetModelProperty("X");
                var designPropY = DesignComposite.GetModelProperty("Y");
                var designPropOrientation = DesignComposite.GetModelProperty(IsAdornedItemMinimized ? "MinimizedOrientation" : "Orientation");

                if (designPropX != null && designPropY != null && designPropOrientation != null)
                {
                    double dX = (double)designPropX.CurrentValue;
                    double dY = (double)designPropY.CurrentValue;
                    double dOrientation = (double)designPropOrientation.CurrentValue;

                    // The item's X and Y become the pivot m_ptCenterPoint. The start vector is the
                    // mouse position minus that pivot, measured in the coordinates of
                    // m_refParentAdornedElement, the scatter canvas set by
                    // UpdateParentAdornerElement.
                    m_dOrigineAngle = dOrientation;
                    m_ptCenterPoint = new Point(dX, dY);

                    Point ptCurrentMousePosition = e.GetPosition(m_refParentAdornedElement);
                    m_vctStartVector = Point.Subtract(ptCurrentMousePosition, m_ptCenterPoint);
                }
            }
        }

        /// <summary>
        /// Each drag step is written as non-undoable.
        /// </summary>
        protected override void PerformRotation(double dAngle)
        {
            UpdateOrientationProperty(dAngle, false);
        }

        /// <summary>
        /// Clearing first makes the change callback fire even when the same control is set again,
        /// so its handlers are detached and reattached once and the flags are refreshed. An adorned
        /// item that is not a container control leaves the property null.
        /// </summary>
        protected void UpdateCurrentContainerControl()
        {
            SetCurrentContainerControl(null);
            if (AdornedItem != null)
            {
                SetCurrentContainerControl(AdornedItem as IFWAbstractManipulableScatterViewContainerControl);
            }
        }

        /// <summary>
        /// Looks for the nearest IFWScatterCanvas ancestor only while the item is visible;
        /// otherwise the previous reference is kept.
        /// </summary>
        public override void UpdateParentAdornerElement()
        {
            if (AdornedItem != null && AdornedItem.IsVisible)
            {
                m_refParentAdornedElement = SellaNex.Helpers.IFWVisualHelper.FindAncestor<SellaNex.Controls.ItemsCollections.IFWScatterCanvas>(AdornedItem);
            }
        }
    }
}
