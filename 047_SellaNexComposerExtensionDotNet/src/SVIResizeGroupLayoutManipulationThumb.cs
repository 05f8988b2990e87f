/*
 * Provides a resize handle for scatter-view container items that edits the MinimizedWidth and
 * MinimizedHeight design properties instead of Width and Height while the adorned item is
 * minimized. The minimized state is mirrored from the adorned item's Minimized and Unminimized
 * events. SetDesignProperties supplies the view models for the minimized sizes, and their binding
 * status is kept in read-only flags. Those flags and the minimized state all feed
 * UpdateIsEnabledProperty, which decides whether the handle can be dragged. PerformResize works
 * only from the original position, size, ratio and angle captured by InitializeResize, so that
 * must run first. FinalizeResize closes the continuous property change that InitializeResize
 * opened, on the same property names.
 */
#region

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Composer.Common;
using SellaNex.Controls.ItemsCollections;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// The handle's own HorizontalAlignment and VerticalAlignment say which edge or corner it
    /// drags: Left/Right and Top/Bottom move an edge, and Center leaves that axis alone.
    /// </summary>
    public class SVIResizeGroupLayoutManipulationThumb : ResizeManipulationThumb
    {
        #region Protected data members

        /// <summary>
        /// Cleared at the start of every PerformResize and set when the width had to be clamped to
        /// MinWidth or MaxWidth. Once set, the new position comes from the size difference alone
        /// instead of the rotation-aware offsets.
        /// </summary>
        protected bool minMaxWidthCrossed;
        /// <summary>
        /// Same as minMaxWidthCrossed, but for the height against MinHeight and MaxHeight.
        /// </summary>
        protected bool minMaxHeightCrossed;

        #endregion

        #region IsAdornedItemMinimized

        /// <summary>
        /// Registered read-only, so outside code can only read it. The value is written through
        /// SetIsAdornedItemMinimized from UpdateIsAdornedItemMinimizedProperty, and it starts as
        /// false.
        /// </summary>
        private static readonly DependencyPropertyKey IsAdornedItemMinimizedPropertyKey =
            DependencyProperty.RegisterReadOnly("IsAdornedItemMinimized", typeof(bool),
                typeof(SVIResizeGroupLayoutManipulationThumb),
                new FrameworkPropertyMetadata(false, OnIsAdornedItemMinimizedChanged));

        public static readonly DependencyProperty IsAdornedItemMinimizedProperty = IsAdornedItemMinimizedPropertyKey.DependencyProperty;

        public bool IsAdornedItemMinimized
        {
            get { return (bool)GetValue(IsAdornedItemMinimizedProperty); }
        }

        protected void SetIsAdornedItemMinimized(bool value)
        {
            SetValue(IsAdornedItemMinimizedPropertyKey, value);
        }

        /// <summary>
        /// Static change callback that forwards the old value and the current value to the virtual
        /// instance handler, so subclasses can react by overriding it.
        /// </summary>
        private static void OnIsAdornedItemMinimizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SVIResizeGroupLayoutManipulationThumb)d;
            var oldIsAdornedItemMinimized = (bool)e.OldValue;
            var newIsMinimizedWidthPropertyBound = control.IsAdornedItemMinimized;
            control.OnIsAdornedItemMinimizedChanged(oldIsAdornedItemMinimized, newIsMinimizedWidthPropertyBound);
        }

        /// <summary>
        /// The minimized state decides which pair of bound flags the enabled check uses, so a
        /// change here can enable or disable the handle.
        /// </summary>
        protected virtual void OnIsAdornedItemMinimizedChanged(bool oldIsAdornedItemMinimized, bool newIsAdornedItemMinimized)
        {
            UpdateIsEnabledProperty();
        }

        #endregion

        #region IsMinimizedWidthPropertyBound

        /// <summary>
        /// True when the MinimizedWidth design property is reported bound by IsBoundProperty. It is
        /// refreshed whenever that property view model is replaced or its value changes.
        /// </summary>
        private static readonly DependencyPropertyKey IsMinimizedWidthPropertyBoundPropertyKey =
            DependencyProperty.RegisterReadOnly("IsMinimizedWidthPropertyBound", typeof(bool),
                typeof(SVIResizeGroupLayoutManipulationThumb),
                new FrameworkPropertyMetadata(false, OnIsMinimizedWidthPropertyBoundChanged));

        public static readonly DependencyProperty IsMinimizedWidthPropertyBoundProperty = IsMinimizedWidthPropertyBoundPropertyKey.DependencyProperty;

        public bool IsMinimizedWidthPropertyBound
        {
            get { return (bool)GetValue(IsMinimizedWidthPropertyBoundProperty); }
        }

        protected void SetIsMinimizedWidthPropertyBound(bool value)
        {
            SetValue(IsMinimizedWidthPropertyBoundPropertyKey, value);
        }

        private static void OnIsMinimizedWidthPropertyBoundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SVIResizeGroupLayoutManipulationThumb)d;
            var oldIsMinimizedWidthPropertyBound = (bool)e.OldValue;
            var newIsMinimizedWidthPropertyBound = control.IsMinimizedWidthPropertyBound;
            control.OnIsMinimizedWidthPropertyBoundChanged(oldIsMinimizedWidthPropertyBound, newIsMinimizedWidthPropertyBound);
        }

        /// <summary>
        /// Re-evaluates the enabled state, although this flag only matters while the adorned item
        /// is minimized.
        /// </summary>
        protected virtual void OnIsMinimizedWidthPropertyBoundChanged(bool oldIsMinimizedWidthPropertyBound, bool newIsMinimizedWidthPropertyBound)
        {
            UpdateIsEnabledProperty();
        }

        #endregion

        #region IsMinimizedHeightPropertyBound

        /// <summary>
        /// Height counterpart of IsMinimizedWidthPropertyBound, tracking the MinimizedHeight design
        /// property.
        /// </summary>
        private static readonly DependencyPropertyKey IsMinimizedHeightPropertyBoundPropertyKey =
            DependencyProperty.RegisterReadOnly("IsMinimizedHeightPropertyBound", typeof(bool),
                typeof(SVIResizeGroupLayoutManipulationThumb),
                new FrameworkPropertyMetadata(false, OnIsMinimizedHeightPropertyBoundChanged));

        public static readonly DependencyProperty IsMinimizedHeightPropertyBoundProperty = IsMinimizedHeightPropertyBoundPropertyKey.DependencyProperty;

        public bool IsMinimizedHeightPropertyBound
        {
            get { return (bool)GetValue(IsMinimizedHeightPropertyBoundProperty); }
        }

        protected void SetIsMinimizedHeightPropertyBound(bool value)
        {
            SetValue(IsMinimizedHeightPropertyBoundPropertyKey, value);
        }

        private static void OnIsMinimizedHeightPropertyBoundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SVIResizeGroupLayoutManipulationThumb)d;
            var oldIsMinimizedHeightPropertyBound = (bool)e.OldValue;
            var newIsMinimizedHeightPropertyBound = control.IsMinimizedHeightPropertyBound;
            control.OnIsMinimizedHeightPropertyBoundChanged(oldIsMinimizedHeightPropertyBound, newIsMinimizedHeightPropertyBound);
        }

        /// <summary>
        /// Re-evaluates the enabled state. This flag only takes part while the adorned item is
        /// minimized.
        /// </summary>
        protected virtual void OnIsMinimizedHeightPropertyBoundChanged(bool oldIsMinimizedHeightPropertyBound, bool newIsMinimizedHeightPropertyBound)
        {
            UpdateIsEnabledProperty();
        }

        #endregion

        #region DesignMinimizedWidthProperty

        /// <summary>
        /// Holds the view model of the MinimizedWidth design property. It is set by
        /// SetDesignProperties, cleared to null by ResetDesignProperties, and defaults to null.
        /// </summary>
        private static readonly DependencyPropertyKey DesignMinimizedWidthPropertyPropertyKey =
            DependencyProperty.RegisterReadOnly("DesignMinimizedWidthProperty", typeof(DesignPropertyVM),
                typeof(SVIResizeGroupLayoutManipulationThumb),
                new FrameworkPropertyMetadata(null, OnDesignMinimizedWidthPropertyChanged));

        public static readonly DependencyProperty DesignMinimizedWidthPropertyProperty =
            DesignMinimizedWidthPropertyPropertyKey.DependencyProperty;

        public DesignPropertyVM DesignMinimizedWidthProperty
        {
            get { return (DesignPropertyVM)GetValue(DesignMinimizedWidthPropertyProperty); }
        }

        protected void SetDesignMinimizedWidthProperty(DesignPropertyVM value)
        {
            SetValue(DesignMinimizedWidthPropertyPropertyKey, value);
        }

        private static void OnDesignMinimizedWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SVIResizeGroupLayoutManipulationThumb)d;
            var oldDesignProperty = (DesignPropertyVM)e.OldValue;
            var newDesignProperty = control.DesignMinimizedWidthProperty;
            control.OnDesignMinimizedWidthPropertyChanged(oldDesignProperty, newDesignProperty);
        }

        /// <summary>
        /// Detaches from the old view model before attaching to the new one, so the thumb keeps at
        /// most one ValueChanged subscription and one "SVIRGLMT_DMWP" reference per property. Each
        /// AddReference under that tag is matched by a RemoveReference when the property is
        /// replaced or reset to null.
        /// </summary>
        protected virtual void OnDesignMinimizedWidthPropertyChanged(DesignPropertyVM oldDesignMinimizedWidthProperty, DesignPropertyVM newDesignMinimizedWidthProperty)
        {
            if (oldDesignMinimizedWidthProperty != null)
            {
                oldDesignMinimizedWidthProperty.ValueChanged -= OnDesignMinimizedWidthPropertyValueChanged;
                oldDesignMinimizedWidthProperty.RemoveReference("SVIRGLMT_DMWP");
            }

            if (newDesignMinimizedWidthProperty != null)
            {
                newDesignMinimizedWidthProperty.AddReference("SVIRGLMT_DMWP");
                newDesignMinimizedWidthProperty.ValueChanged += OnDesignMinimizedWidthPropertyValueChanged;
            }

            // Recomputed on every replacement, including a replacement with null, so the bound
            // flag never describes a view model that is no longer held.
            SetIsMinimizedWidthPropertyBound(IsBoundProperty(newDesignMinimizedWidthProperty));
        }

        /// <summary>
        /// A value change can alter whether the property is bound, so the flag is recomputed from
        /// the currently held view model and not from the event arguments.
        /// </summary>
        protected void OnDesignMinimizedWidthPropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            SetIsMinimizedWidthPropertyBound(IsBoundProperty(DesignMinimizedWidthProperty));
        }

        #endregion

        #region DesignMinimizedHeightProperty

        /// <summary>
        /// Holds the view model of the MinimizedHeight design property, with the same lifecycle as
        /// DesignMinimizedWidthProperty.
        /// </summary>
        private static readonly DependencyPropertyKey DesignMinimizedHeightPropertyPropertyKey =
            DependencyProperty.RegisterReadOnly("DesignMinimizedHeightProperty", typeof(DesignPropertyVM),
                typeof(SVIResizeGroupLayoutManipulationThumb),
                new FrameworkPropertyMetadata(null, OnDesignMinimizedHeightPropertyChanged));

        public static readonly DependencyProperty DesignMinimizedHeightPropertyProperty =
            DesignMinimizedHeightPropertyPropertyKey.DependencyProperty;

        public DesignPropertyVM DesignMinimizedHeightProperty
        {
            get { return (DesignPropertyVM)GetValue(DesignMinimizedHeightPropertyProperty); }
        }

        protected void SetDesignMinimizedHeightProperty(DesignPropertyVM value)
        {
            SetValue(DesignMinimizedHeightPropertyPropertyKey, value);
        }

        private static void OnDesignMinimizedHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SVIResizeGroupLayoutManipulationThumb)d;
            var oldDesignProperty = (DesignPropertyVM)e.OldValue;
            var newDesignProperty = control.DesignMinimizedHeightProperty;
            control.OnDesignMinimizedHeightPropertyChanged(oldDesignProperty, newDesignProperty);
        }

        /// <summary>
        /// Same swap as the width version: unsubscribe and release "SVIRGLMT_DMHP" on the old view
        /// model, then reference and subscribe the new one, then refresh the bound flag.
        /// </summary>
        protected virtual void OnDesignMinimizedHeightPropertyChanged(DesignPropertyVM oldDesignMinimizedHeightProperty, DesignPropertyVM newDesignMinimizedHeightProperty)
        {
            if (oldDesignMinimizedHeightProperty != null)
            {
                oldDesignMinimizedHeightProperty.ValueChanged -= OnDesignMinimizedHeightPropertyValueChanged;
                oldDesignMinimizedHeightProperty.RemoveReference("SVIRGLMT_DMHP");
            }

            if (newDesignMinimizedHeightProperty != null)
            {
                newDesignMinimizedHeightProperty.AddReference("SVIRGLMT_DMHP");
                newDesignMinimizedHeightProperty.ValueChanged += OnDesignMinimizedHeightPropertyValueChanged;
            }

            SetIsMinimizedHeightPropertyBound(IsBoundProperty(newDesignMinimizedHeightProperty));
        }

        /// <summary>
        /// Keeps IsMinimizedHeightPropertyBound current when the held property's value changes.
        /// </summary>
        protected void OnDesignMinimizedHeightPropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            SetIsMinimizedHeightPropertyBound(IsBoundProperty(DesignMinimizedHeightProperty));
        }

        #endregion

        #region Base overrides

        /// <summary>
        /// Writes a computed position and size back to the design model. While minimized, the size
        /// goes to MinimizedWidth and MinimizedHeight, and the matching minimized bound flags
        /// decide what may change.
        /// </summary>
        protected override void UpdatePositionAndSizeProperties(double dX, double dY, double dWidth, double dHeight, bool bUndoable)
        {
            var strWidthProperty = IsAdornedItemMinimized ? "MinimizedWidth" : "Width";
            var strHeightProperty = IsAdornedItemMinimized ? "MinimizedHeight" : "Height";
            var bWidthPropertyBound = IsAdornedItemMinimized ? IsMinimizedWidthPropertyBound : IsWidthPropertyBound;
            var bHeightPropertyBound = IsAdornedItemMinimized ? IsMinimizedHeightPropertyBound : IsHeightPropertyBound;

            var bCanChangeX = true;
            var bCanChangeY = true;
            var bCanChangeWidthProperty = true;
            var bCanChangeHeightProperty = true;
            // In proportional mode, a single bound dimension freezes everything: both sizes and
            // both coordinates. In non-proportional mode, a bound width only locks X and a bound
            // height only locks Y. The size flags stay true there, and the value-kind check
            // further down decides whether a size is written.
            if (!AllowNonProportionalResize)
            {
                if (bWidthPropertyBound || bHeightPropertyBound)
                {
                    bCanChangeWidthProperty = false;
                    bCanChangeHeightProperty = false;

                    bCanChangeX = false;
                    bCanChangeY = false;
                }
            }
            else
            {
                bCanChangeX = !bWidthPropertyBound;
                bCanChangeY = !bHeightPropertyBound;
            }

            // A non-positive width or height leaves every property unchanged, including X and Y.
            if ((dWidth <= 0) || (dHeight <= 0))
            {
                return;
            }
            // The modifier set must be exactly Alt (Alt+Shift does not match). In that case the
            // position is kept and only the size is written.
            if (System.Windows.Input.Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Alt)
            {
                bCanChangeX = false;
                bCanChangeY = false;
            }
            if (bCanChangeX)
            {
                // The int cast truncates toward zero before formatting, for example 12.7 becomes
                // "12" and -3.6 becomes "-3". The invariant culture keeps the text format
                // independent of the user's locale.
                UpdateProperty("X", ((int)dX).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }
            if (bCanChangeY)
            {
                UpdateProperty("Y", ((int)dY).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }
            if (bCanChangeWidthProperty)
            {
                // The size is set directly on the design property view model with a new explicit
                // value truncated to an int, for example 150.9 becomes 150. The write only happens
                // when the current value is a default or explicit value; values of any other kind
                // are left untouched.
                DesignPropertyVM designPropVM = DesignComposite.GetProperty(strWidthProperty);
                if (designPropVM != null && (designPropVM.Value is DesignDefaultValueVM || designPropVM.Value is DesignExplicityValueVM))
                {
                    designPropVM.SetValue(new DesignExplicityValueVM((int)dWidth));
                }
            }
            if (bCanChangeHeightProperty)
            {
                // Same rule as the width: only a default or explicit current value is replaced,
                // here by the truncated height.
                DesignPropertyVM designPropVM = DesignComposite.GetProperty(strHeightProperty);
                if (designPropVM != null && (designPropVM.Value is DesignDefaultValueVM || designPropVM.Value is DesignExplicityValueVM))
                {
                    designPropVM.SetValue(new DesignExplicityValueVM((int)dHeight));
                }
            }
        }

        /// <summary>
        /// Handlers leave the old item before the base class switches the adorned item and join the
        /// new item after it. The minimized flag is then refreshed, because the new item may
        /// already be minimized or may be a different kind of control.
        /// </summary>
        protected override void OnAdornedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldAdornedItem = e.OldValue as IFWAbstractManipulableScatterViewContainerControl;
            var newAdornedItem = e.NewValue as IFWAbstractManipulableScatterViewContainerControl;

            if (oldAdornedItem != null)
            {
                // Both events share one handler, since the handler simply re-reads IsMinimized
                // rather than trusting which event fired.
                oldAdornedItem.Minimized -= OnAdornedItemIsMinimizedChanged;
                oldAdornedItem.Unminimized -= OnAdornedItemIsMinimizedChanged;
            }

            base.OnAdornedItemChanged(e);

            if (newAdornedItem != null)
            {
                newAdornedItem.Minimized += OnAdornedItemIsMinimizedChanged;
                newAdornedItem.Unminimized += OnAdornedItemIsMinimizedChanged;
            }

            UpdateIsAdornedItemMinimizedProperty();
        }

        protected void OnAdornedItemIsMinimizedChanged(object sender, RoutedEventArgs e)
        {
            UpdateIsAdornedItemMinimizedProperty();
        }

        /// <summary>
        /// An adorned item that is null or not a manipulable scatter-view container counts as not
        /// minimized. The handle then falls back to the normal Width and Height properties.
        /// </summary>
        protected void UpdateIsAdornedItemMinimizedProperty()
        {
            if (AdornedItem is IFWAbstractManipulableScatterViewContainerControl)
            {
                SetIsAdornedItemMinimized(((IFWAbstractManipulableScatterViewContainerControl)AdornedItem).IsMinimized);
            }
            else
            {
                SetIsAdornedItemMinimized(false);
            }
        }

        /// <summary>
        /// Setting both to null runs the change handlers, which unsubscribe from the held view
        /// models and release their tagged references.
        /// </summary>
        protected override void ResetDesignProperties()
        {
            base.ResetDesignProperties();

            SetDesignMinimizedWidthProperty(null);
            SetDesignMinimizedHeightProperty(null);
        }

        /// <summary>
        /// The lookups are tagged "SVIRGLMT_SDP". Storing the results first lets the change
        /// handlers take their own "SVIRGLMT_DMWP" and "SVIRGLMT_DMHP" references before the lookup
        /// tag is released a few lines below.
        /// </summary>
        protected override void SetDesignProperties(DesignLocalCompositeVM refDesignCompositeVM)
        {
            base.SetDesignProperties(refDesignCompositeVM);

            DesignPropertyVM minimizedWidthPropertyVM = refDesignCompositeVM.GetPropertyForBindingPath("ContainerInterface/MinimizedWidth", "SVIRGLMT_SDP");
            DesignPropertyVM minimizedHeightPropertyVM = refDesignCompositeVM.GetPropertyForBindingPath("ContainerInterface/MinimizedHeight", "SVIRGLMT_SDP");

            SetDesignMinimizedWidthProperty(minimizedWidthPropertyVM);
            SetDesignMinimizedHeightProperty(minimizedHeightPropertyVM);

            if (minimizedWidthPropertyVM != null)
            {
                minimizedWidthPropertyVM.RemoveReference("SVIRGLMT_SDP");
            }
            if (minimizedHeightPropertyVM != null)
            {
                minimizedHeightPropertyVM.RemoveReference("SVIRGLMT_SDP");
            }
        }

        /// <summary>
        /// Decides whether this particular handle is usable from its alignment and the bound flags
        /// of the current mode (normal or minimized).
        /// </summary>
        protected override void UpdateIsEnabledProperty()
        {
            var bWidthPropertyBound = IsAdornedItemMinimized ? IsMinimizedWidthPropertyBound : IsWidthPropertyBound;
            var bHeightPropertyBound = IsAdornedItemMinimized ? IsMinimizedHeightPropertyBound : IsHeightPropertyBound;
            var bSetEnabled = true;

            // In non-proportional mode only an edge that would change a bound dimension is
            // disabled. Because of the else-if, a Left or Right handle is checked against the
            // width only. Example: width bound, height free, handle at Center/Top gives enabled,
            // because the width test needs Left or Right and the height is not bound. In
            // proportional mode any bound dimension disables the handle.
            if (AllowNonProportionalResize)
            {
                if (bWidthPropertyBound &&
                    (HorizontalAlignment == HorizontalAlignment.Left || HorizontalAlignment == HorizontalAlignment.Right))
                {
                    bSetEnabled = false;
                }
                else if (bHeightPropertyBound &&
                         (VerticalAlignment == VerticalAlignment.Top || VerticalAlignment == VerticalAlignment.Bottom))
                {
                    bSetEnabled = false;
                }
            }
            else if (bWidthPropertyBound || bHeightPropertyBound)
            {
                bSetEnabled = false;
            }

            IsEnabled = bSetEnabled;
        }

        protected override void InitializeResize()
        {
            // enregistre les données initiale pour le déplacement
            DesignPropertyVM designPropertyXVM = DesignComposite.GetModelProperty("X");
            // Reads the full-size Width and Height model properties even when the item is
            // minimized. These give the starting size and aspect ratio that PerformResize works
            // from.
            DesignPropertyVM designPropertyYVM = DesignComposite.GetModelProperty("Y");
            DesignPropertyVM designPropertyWidthVM = DesignComposite.GetModelProperty("Width");
            DesignPropertyVM designPropertyHeightVM = DesignComposite.GetModelProperty("Height");
            DesignPropertyVM designPropertyOrientationVM = DesignComposite.GetModelProperty("Orientation");

            // All five model properties must exist. Otherwise no original values are captured and
            // no continuous change is opened, and the fields keep whatever a previous drag stored.
            if (designPropertyXVM != null && designPropertyYVM != null && designPropertyWidthVM != null && designPropertyHeightVM != null && designPropertyOrientationVM != null)
            {
                // Each CurrentValue is unboxed straight to double.
                var dX = (double)designPropertyXVM.CurrentValue;
                var dY = (double)designPropertyYVM.CurrentValue;
                var dWidth = (double)designPropertyWidthVM.CurrentValue;
                var dHeight = (double)designPropertyHeightVM.CurrentValue;
                var dOrientation = (double)designPropertyOrientationVM.CurrentValue;

                // Example: a 200 by 100 item gives a ratio of 2.0, and an orientation of 90
                // degrees is stored as about 1.5708 radians for the Sin/Cos offset math in
                // PerformResize.
                m_dRatio = dWidth / dHeight;
                m_dOrigineAngle = dOrientation * Math.PI / 180.0;
                m_ptOriginalPosition = new Point(dX, dY);
                m_sizOriginalSize = new Size(dWidth, dHeight);

                // Opens a continuous change on the property that the drag will actually write:
                // MinimizedWidth or Width, and below MinimizedHeight or Height. FinalizeResize
                // closes it on the names picked by the same minimized test.
                DesignPropertyVM designPropertyWidthV2M = DesignComposite.GetProperty(IsAdornedItemMinimized ? "MinimizedWidth" : "Width");
                if (designPropertyWidthV2M != null)
                {
                    designPropertyWidthV2M.InitializeContinueousPropertyChange();
                }
                DesignPropertyVM designPropertyHeightV2M = DesignComposite.GetProperty(IsAdornedItemMinimized ? "MinimizedHeight" : "Height");
                if (designPropertyHeightV2M != null)
                {
                    designPropertyHeightV2M.InitializeContinueousPropertyChange();
                }
            }
        }

        /// <summary>
        /// Recomputes the whole result from the originals captured at drag start plus the given
        /// local delta. It does not build on the previous step's result.
        /// </summary>
        protected override void PerformResize(Point deltaPoint, Point localDeltaPoint)
        {
            minMaxWidthCrossed = false;
            minMaxHeightCrossed = false;
            if (AdornedItem != null)
            {
                var scatterItem = AdornedItem as IFWScatterViewItem;
                if (scatterItem != null) // Well... should be true!
                {
                    var minWidth = scatterItem.MinWidth;
                    var minHeight = scatterItem.MinHeight;
                    var maxWidth = scatterItem.MaxWidth;
                    var maxHeight = scatterItem.MaxHeight;

                    var offsetByAngle = new Point(0, 0);
                    var offsetByResize = new Point(0, 0);

                    double targetHeight = m_sizOriginalSize.Height;
                    double targetWidth = m_sizOriginalSize.Width;

                    // The flag is true only for a handle with neither alignment set to Center, and
                    // then only when non-proportional resize is disallowed or Shift alone is held.
                    // When true, the two deltas are capped against each other through the stored
                    // ratio.
                    bool bNonProportionalResize = (this.HorizontalAlignment != HorizontalAlignment.Center && this.VerticalAlignment != VerticalAlignment.Center);

                    bNonProportionalResize &= (!AllowNonProportionalResize || (System.Windows.Input.Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Shift));

                    // A positive local delta always means shrinking, because the target size is
                    // the original minus the delta. A Bottom handle negates Y, so dragging it down
                    // grows the item; a Top handle keeps Y, so dragging it down shrinks the item.
                    // Left keeps X and Right negates it in the same way.
                    var localDeltaHeight = (this.VerticalAlignment == VerticalAlignment.Bottom ? -localDeltaPoint.Y : localDeltaPoint.Y);
                    var localDeltaWidth = (this.HorizontalAlignment == HorizontalAlignment.Left ? localDeltaPoint.X : -localDeltaPoint.X);
                    // Each delta is capped by the other axis scaled through the ratio, keeping the
                    // larger growth. Example: ratio 2, Bottom-Right handle moved by X=+40, Y=+10
                    // gives width delta -40 and height delta -10. The height cap is -40/2 = -20,
                    // so the height delta becomes -20. The width cap is -10*2 = -20, which leaves
                    // -40 unchanged. The item grows 40 by 20 and stays 2:1.
                    if (bNonProportionalResize)
                    {
                        if (this.HorizontalAlignment == HorizontalAlignment.Right)
                        {
                            double dMaxDeltaHeight = -localDeltaPoint.X / m_dRatio;
                            if (localDeltaHeight > dMaxDeltaHeight)
                            {
                                localDeltaHeight = dMaxDeltaHeight;
                            }
                        }
                        else
                        {
                            double dMaxDeltaHeight = (localDeltaPoint.X / m_dRatio);
                            if (localDeltaHeight > dMaxDeltaHeight)
                            {
                                localDeltaHeight = dMaxDeltaHeight;
                            }
                        }
                        if (this.VerticalAlignment == VerticalAlignment.Bottom)
                        {
                            double dMaxDeltaWidth = -localDeltaPoint.Y * m_dRatio;
                            if (localDeltaWidth > dMaxDeltaWidth)
                            {
                                localDeltaWidth = dMaxDeltaWidth;
                            }
                        }
                        else
                        {
                            double dMaxDeltaWidth = localDeltaPoint.Y * m_dRatio;
                            if (localDeltaWidth > dMaxDeltaWidth)
                            {
                                localDeltaWidth = dMaxDeltaWidth;
                            }
                        }
                    }
                    // Only Top and Bottom handles change the height; any other vertical alignment
                    // keeps the original height and adds no vertical offset. The offset terms use
                    // the orientation and RenderTransformOrigin.Y to shift the position for the
                    // height change.
                    switch (this.VerticalAlignment)
                    {
                        case VerticalAlignment.Bottom:
                            if (m_sizOriginalSize.Height - localDeltaHeight > 0)
                            {
                                // At zero orientation this reduces to a Y shift of minus half the
                                // delta and no X shift. Example: shrinking by 30 moves Y by -15.
                                offsetByAngle.Y += Math.Cos(m_dOrigineAngle) * (-localDeltaHeight / 2) +
                                                   AdornedItem.RenderTransformOrigin.Y *
                                                   localDeltaHeight * (1 - Math.Cos(m_dOrigineAngle));
                                offsetByAngle.X += Math.Sin(m_dOrigineAngle) * (localDeltaHeight / 2) -
                                                   localDeltaHeight * AdornedItem.RenderTransformOrigin.Y *
                                                   (Math.Sin((-m_dOrigineAngle)));
                                // The min test runs first, then the max test. Example: height 100
                                // with a delta of 30 gives 70; with MinHeight 80 the target
                                // becomes 80 and the crossed flag is set.
                                if (m_sizOriginalSize.Height - localDeltaHeight <= minHeight)
                                {
                                    targetHeight = minHeight;
                                    minMaxHeightCrossed = true;
                                }
                                else if (m_sizOriginalSize.Height - localDeltaHeight >= maxHeight)
                                {
                                    targetHeight = maxHeight;
                                    minMaxHeightCrossed = true;
                                }
                                else
                                {
                                    targetHeight = m_sizOriginalSize.Height - localDeltaHeight;
                                }
                            }
                            else
                            {
                                // When the delta would take the height to zero or below, the
                                // target snaps to MinHeight with no offset added, and the crossed
                                // flag makes the position come from the size difference later.
                                targetHeight = minHeight;
                                minMaxHeightCrossed = true;
                            }
                            break;
                        case VerticalAlignment.Top:
                            if (m_sizOriginalSize.Height - localDeltaHeight > 0)
                            {
                                // At zero orientation this reduces to a Y shift of plus half the
                                // delta. Example: shrinking the top edge by 20 moves Y by +10, the
                                // mirror of the Bottom case.
                                offsetByAngle.Y += Math.Cos(m_dOrigineAngle) * (-localDeltaHeight / 2) +
                                                   localDeltaHeight * Math.Cos((-m_dOrigineAngle)) +
                                                   AdornedItem.RenderTransformOrigin.Y * localDeltaHeight *
                                                   (1 - Math.Cos((-m_dOrigineAngle)));
                                offsetByAngle.X += Math.Sin(m_dOrigineAngle) * (localDeltaHeight / 2) +
                                                   localDeltaHeight * (Math.Sin((-m_dOrigineAngle))) -
                                                   AdornedItem.RenderTransformOrigin.Y * localDeltaHeight *
                                                   (Math.Sin((-m_dOrigineAngle)));
                                if (m_sizOriginalSize.Height - localDeltaHeight <= minHeight)
                                {
                                    targetHeight = minHeight;
                                    minMaxHeightCrossed = true;
                                }
                                else if (m_sizOriginalSize.Height - localDeltaHeight >= maxHeight)
                                {
                                    targetHeight = maxHeight;
                                    minMaxHeightCrossed = true;
                                }
                                else
                                {
                                    targetHeight = m_sizOriginalSize.Height - localDeltaHeight;
                                }
                            }
                            else
                            {
                                targetHeight = minHeight;
                                minMaxHeightCrossed = true;
                            }
                            break;
                    }

                    // Width counterpart of the vertical switch: only Left and Right handles change
                    // the width, with offsets built from the orientation and
                    // RenderTransformOrigin.X.
                    switch (this.HorizontalAlignment)
                    {
                        case HorizontalAlignment.Left:
                            if (m_sizOriginalSize.Width - localDeltaWidth > 0)
                            {
                                // At zero orientation the Y term vanishes and X shifts by plus
                                // half the delta. Example: shrinking from the left by 40 moves X
                                // by +20.
                                offsetByResize.Y += Math.Sin(m_dOrigineAngle) * -localDeltaWidth / 2 +
                                                    localDeltaWidth * Math.Sin(m_dOrigineAngle) -
                                                    AdornedItem.RenderTransformOrigin.X *
                                                    localDeltaWidth *
                                                    Math.Sin(m_dOrigineAngle);
                                offsetByResize.X += Math.Cos(m_dOrigineAngle) * -localDeltaWidth / 2 +
                                                    localDeltaWidth * Math.Cos(m_dOrigineAngle) +
                                                    AdornedItem.RenderTransformOrigin.X * localDeltaWidth *
                                                    (1 - Math.Cos(m_dOrigineAngle));

                                if (m_sizOriginalSize.Width - localDeltaWidth <= minWidth)
                                {
                                    targetWidth = minWidth;
                                    minMaxWidthCrossed = true;
                                }
                                else if (m_sizOriginalSize.Width - localDeltaWidth >= maxWidth)
                                {
                                    targetWidth = maxWidth;
                                    minMaxWidthCrossed = true;
                                }
                                else
                                {
                                    targetWidth = m_sizOriginalSize.Width - localDeltaWidth;
                                }
                            }
                            else
                            {
                                targetWidth = minWidth;
                                minMaxWidthCrossed = true;
                            }
                            break;
                        case HorizontalAlignment.Right:
                            if (m_sizOriginalSize.Width - localDeltaWidth > 0)
                            {
                                // At zero orientation the Y term vanishes and X shifts by minus
                                // half the delta, the mirror of the Left case.
                                offsetByResize.Y += Math.Sin(m_dOrigineAngle) * -localDeltaWidth / 2 -
                                                    AdornedItem.RenderTransformOrigin.X *
                                                    localDeltaWidth *
                                                    Math.Sin(m_dOrigineAngle);
                                offsetByResize.X += Math.Cos(m_dOrigineAngle) * -localDeltaWidth / 2 +
                                                    localDeltaWidth * (AdornedItem.RenderTransformOrigin.X) *
                                                    (1 - Math.Cos(m_dOrigineAngle));

                                // Same clamp order as the height: MinWidth is checked before
                                // MaxWidth, and either one sets minMaxWidthCrossed.
                                if (m_sizOriginalSize.Width - localDeltaWidth <= minWidth)
                                {
                                    targetWidth = minWidth;
                                    minMaxWidthCrossed = true;
                                }
                                else if (m_sizOriginalSize.Width - localDeltaWidth >= maxWidth)
                                {
                                    targetWidth = maxWidth;
                                    minMaxWidthCrossed = true;
                                }
                                else
                                {
                                    targetWidth = m_sizOriginalSize.Width - localDeltaWidth;
                                }
                            }
                            else
                            {
                                targetWidth = minWidth;
                                minMaxWidthCrossed = true;
                            }
                            break;
                    }
                    // When a corner resize is held at the minimum, the other dimension is rebuilt
                    // from the ratio. Example: MinHeight 50 and ratio 2 give width 100; MinWidth
                    // 40 and ratio 0.5 give height 80. A ratio of exactly 1 matches neither
                    // branch.
                    if (targetHeight <= minHeight && m_dRatio > 1.0 && bNonProportionalResize != false)
                    {
                        targetHeight = minHeight;
                        targetWidth = targetHeight * m_dRatio;
                    }
                    else if (targetWidth <= minWidth && m_dRatio < 1.0)
                    {
                        if (bNonProportionalResize != false)
                        {
                            targetWidth = minWidth;
                            targetHeight = targetWidth / m_dRatio;
                        }
                    }

                    // Without clamping, the new position is the original plus both rotation-aware
                    // offsets.
                    double newXPosition = m_ptOriginalPosition.X + offsetByAngle.X + offsetByResize.X;
                    double newYPosition = m_ptOriginalPosition.Y + offsetByAngle.Y + offsetByResize.Y;
                    // si on franchie un min/max on donne le gestion des alignements par défaut 
                    if (minMaxWidthCrossed || minMaxHeightCrossed)
                    {
                        // After clamping, the position moves by half the size change along each
                        // dragged axis, and the rotation offsets are dropped for that axis.
                        // Example: width 200 clamped to 120 with a Right handle gives X0 - 40; a
                        // Left handle gives X0 + 40. An axis with Center alignment keeps its
                        // offset-based value.
                        if (this.HorizontalAlignment == HorizontalAlignment.Right)
                        {
                            newXPosition = m_ptOriginalPosition.X - (m_sizOriginalSize.Width - targetWidth) / 2;
                        }
                        else if (this.HorizontalAlignment == HorizontalAlignment.Left)
                        {
                            newXPosition = m_ptOriginalPosition.X + (m_sizOriginalSize.Width - targetWidth) / 2;
                        }
                        if (this.VerticalAlignment == VerticalAlignment.Bottom)
                        {
                            newYPosition = m_ptOriginalPosition.Y - (m_sizOriginalSize.Height - targetHeight) / 2;
                        }
                        else if (this.VerticalAlignment == VerticalAlignment.Top)
                        {
                            newYPosition = m_ptOriginalPosition.Y + (m_sizOriginalSize.Height - targetHeight) / 2;
                        }
                    }
                    // Every intermediate step is written as not undoable.
                    UpdatePositionAndSizeProperties(newXPosition, newYPosition, targetWidth, targetHeight, false);
                }
            }
        }

        /// <summary>
        /// Closes the continuous changes opened by InitializeResize, picking
        /// MinimizedWidth/MinimizedHeight or Width/Height by the current minimized state.
        /// </summary>
        protected override void FinalizeResize(TimeSpan timDragTime, Point ptTotalDelta)
        {
            DesignPropertyVM designPropertyWidthV2M = DesignComposite.GetProperty(IsAdornedItemMinimized ? "MinimizedWidth" : "Width");
            if (designPropertyWidthV2M != null)
            {
                designPropertyWidthV2M.EndContinueousPropertyChange();
            }
            DesignPropertyVM designPropertyHeightV2M = DesignComposite.GetProperty(IsAdornedItemMinimized ? "MinimizedHeight" : "Height");
            if (designPropertyHeightV2M != null)
            {
                designPropertyHeightV2M.EndContinueousPropertyChange();
            }
        }

        /// <summary>
        /// Looks up the nearest scatter canvas ancestor of the adorned item, but only while that
        /// item is visible; otherwise the previously stored parent element is kept.
        /// </summary>
        public override void UpdateParentAdornerElement()
        {
            if (AdornedItem != null && AdornedItem.IsVisible)
            {
                m_refParentAdornedElement = AdornedItem.FindAncestor<IFWScatterCanvas>();
            }
        }

        #endregion
    }
}
