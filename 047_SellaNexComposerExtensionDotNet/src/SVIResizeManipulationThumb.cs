using System;
using System.ComponentModel.Composition;
using System.Globalization;
using SellaNex.Assets.Containers.ContainerControls;
using System.Windows;
using SellaNex.Controls.ItemsCollections;
using System.Windows.Input;
using System.Windows.Controls;
using SellaNex.Composer.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Resize handle for scatter-view items. It adds minimized and maximized awareness,
    /// rotation-aware edge math and bound-property locking to the base resize thumb.
    /// </summary>
    public class SVIResizeManipulationThumb : ResizeManipulationThumb
    {
        /// <summary>
        /// These are set when a drag collapses a dimension to 0, and reset at the start of every
        /// PerformResize.
        /// </summary>
        protected bool minMaxWidthCrossed;
        protected bool minMaxHeightCrossed;

        #region CurrentContainerControl property

        private static readonly DependencyPropertyKey CurrentContainerControlPropertyKey =
            DependencyProperty.RegisterReadOnly("CurrentContainerControl", typeof(IFWAbstractManipulableScatterViewContainerControl), typeof(SVIResizeManipulationThumb),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCurrentContainerControlChanged)));

        /// <summary>
        /// Identifies the <see cref="CurrentContainerControl"/> dependency property
        /// </summary>
        public static readonly DependencyProperty CurrentContainerControlProperty = CurrentContainerControlPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets current container control if any
        /// </summary>
        public IFWAbstractManipulableScatterViewContainerControl CurrentContainerControl
        {
            get
            {
                return (IFWAbstractManipulableScatterViewContainerControl)GetValue(CurrentContainerControlProperty);
            }
        }

        /// <summary>
        /// Provides a secured Set accessor for the property
        /// </summary>
        /// <param name="value">new value for the property</param>
        protected void SetCurrentContainerControl(IFWAbstractManipulableScatterViewContainerControl value)
        {
            SetValue(CurrentContainerControlPropertyKey, value);
        }
        
        /// <summary>
        /// Provides modifications handling consecutive to <see cref="CurrentContainerControl"/> dependency property value change
        /// </summary>
        /// <param name="d">dependency object raising the change</param>
        /// <param name="e">event data for the change</param>
        private static void OnCurrentContainerControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SVIResizeManipulationThumb resizeManipulationThumb = (SVIResizeManipulationThumb)d;
            IFWAbstractManipulableScatterViewContainerControl oldCurrentContainerControl = (IFWAbstractManipulableScatterViewContainerControl)e.OldValue;
            IFWAbstractManipulableScatterViewContainerControl newCurrentContainerControl = resizeManipulationThumb.CurrentContainerControl;
            resizeManipulationThumb.OnCurrentContainerControlChanged(oldCurrentContainerControl, newCurrentContainerControl);
        }

        #endregion

        #region IsAdornedItemMinimized property

        private static readonly DependencyPropertyKey IsAdornedItemMinimizedPropertyKey =
            DependencyProperty.RegisterReadOnly("IsAdornedItemMinimized", typeof(bool), typeof(SVIResizeManipulationThumb),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsAdornedItemMinimizedChanged)));

        /// <summary>
        /// Identifies the <see cref="IsAdornedItemMinimized"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsAdornedItemMinimizedProperty = IsAdornedItemMinimizedPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets if the adorned item is minimized
        /// </summary>
        public bool IsAdornedItemMinimized
        {
            get
            {
                return (bool)GetValue(IsAdornedItemMinimizedProperty);
            }
        }

        /// <summary>
        /// Provides a secured Set accessor for the property
        /// </summary>
        /// <param name="value">new value for the property</param>
        protected void SetIsAdornedItemMinimized(bool value)
        {
            SetValue(IsAdornedItemMinimizedPropertyKey, value);
        }

        /// <summary>
        /// Provides modifications handling consecutive to <see cref="IsAdornedItemMinimized"/> dependency property value change
        /// </summary>
        /// <param name="d">dependency object raising the change</param>
        /// <param name="e">event data for the change</param>
        private static void OnIsAdornedItemMinimizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SVIResizeManipulationThumb resizeManipulationThumb = (SVIResizeManipulationThumb)d;
            bool oldIsAdornedItemMinimized = (bool)e.OldValue;
            bool newIsAdornedItemMinimized = resizeManipulationThumb.IsAdornedItemMinimized;
            resizeManipulationThumb.OnIsAdornedItemMinimizedChanged(oldIsAdornedItemMinimized, newIsAdornedItemMinimized);
        }

        /// <summary>
        /// Carries out actions when <see cref="IsAdornedItemMinimized"/> value changes
        /// </summary>
        /// <param name="oldIsAdornedItemMinimized">old value of the property</param>
        /// <param name="newIsAdornedItemMinimized">new value of the property</param>
        protected virtual void OnIsAdornedItemMinimizedChanged(bool oldIsAdornedItemMinimized, bool newIsAdornedItemMinimized)
        {
            UpdateIsEnabledProperty();
        }

        #endregion

        #region IsAdornedItemMaximized property

        private static readonly DependencyPropertyKey IsAdornedItemMaximizedPropertyKey =
            DependencyProperty.RegisterReadOnly("IsAdornedItemMaximized", typeof(bool), typeof(SVIResizeManipulationThumb),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsAdornedItemMaximizedChanged)));

        /// <summary>
        /// Identifies the <see cref="IsAdornedItemMaximized"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsAdornedItemMaximizedProperty = IsAdornedItemMaximizedPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets if the adorned item is maximized
        /// </summary>
        public bool IsAdornedItemMaximized
        {
            get
            {
                return (bool)GetValue(IsAdornedItemMaximizedProperty);
            }
        }

        /// <summary>
        /// Provides a secured Set accessor for the property
        /// </summary>
        /// <param name="value">new value for the property</param>
        protected void SetIsAdornedItemMaximized(bool value)
        {
            SetValue(IsAdornedItemMaximizedPropertyKey, value);
        }

        /// <summary>
        /// Provides modifications handling consecutive to <see cref="IsAdornedItemMaximized"/> dependency property value change
        /// </summary>
        /// <param name="d">dependency object raising the change</param>
        /// <param name="e">event data for the change</param>
        private static void OnIsAdornedItemMaximizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SVIResizeManipulationThumb resizeManipulationThumb = (SVIResizeManipulationThumb)d;
            bool oldIsAdornedItemMaximized = (bool)e.OldValue;
            bool newIsAdornedItemMaximized = resizeManipulationThumb.IsAdornedItemMaximized;
            resizeManipulationThumb.OnIsAdornedItemMaximizedChanged(oldIsAdornedItemMaximized, newIsAdornedItemMaximized);
        }

        /// <summary>
        /// Carries out actions when <see cref="IsAdornedItemMaximized"/> value changes
        /// </summary>
        /// <param name="oldIsAdornedItemMaximized">old value of the property</param>
        /// <param name="newIsAdornedItemMaximized">new value of the property</param>
        protected virtual void OnIsAdornedItemMaximizedChanged(bool oldIsAdornedItemMaximized, bool newIsAdornedItemMaximized)
        {
            UpdateIsVisibleProperty();
        }

        #endregion

        #region IsMinimizedWidthPropertyBound property

        private static readonly DependencyPropertyKey IsMinimizedWidthPropertyBoundPropertyKey =
            DependencyProperty.RegisterReadOnly("IsMinimizedWidthPropertyBound", typeof(bool), typeof(SVIResizeManipulationThumb),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsMinimizedWidthPropertyBoundChanged)));

        /// <summary>
        /// Identifies the <see cref="IsMinimizedWidthPropertyBound"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsMinimizedWidthPropertyBoundProperty = IsMinimizedWidthPropertyBoundPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets if minimized width property is bound
        /// </summary>
        public bool IsMinimizedWidthPropertyBound
        {
            get
            {
                return (bool)GetValue(IsMinimizedWidthPropertyBoundProperty);
            }
        }

        /// <summary>
        /// Provides a secured Set accessor for IsMinimizedWidthPropertyBound
        /// </summary>
        /// <param name="value">new value for IsMinimizedWidthPropertyBound</param>
        protected void SetIsMinimizedWidthPropertyBound(bool value)
        {
            SetValue(IsMinimizedWidthPropertyBoundPropertyKey, value);
        }

        /// <summary>
        /// Provides modifications handling consecutive to <see cref="IsMinimizedWidthPropertyBound"/> dependency property value change
        /// </summary>
        /// <param name="d">dependency object raising the change</param>
        /// <param name="e">event data for the change</param>
        private static void OnIsMinimizedWidthPropertyBoundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SVIResizeManipulationThumb resizeManipulationThumb = (SVIResizeManipulationThumb)d;
            bool oldIsMinimizedWidthPropertyBound = (bool)e.OldValue;
            bool newIsMinimizedWidthPropertyBound = resizeManipulationThumb.IsMinimizedWidthPropertyBound;
            resizeManipulationThumb.OnIsMinimizedWidthPropertyBoundChanged(oldIsMinimizedWidthPropertyBound, newIsMinimizedWidthPropertyBound);
        }

        /// <summary>
        /// Carries out actions when <see cref="IsMinimizedWidthPropertyBound"/> value changes
        /// </summary>
        /// <param name="oldIsMinimizedWidthPropertyBound">old value of the property</param>
        /// <param name="newIsMinimizedWidthPropertyBound">new value of the property</param>
        protected virtual void OnIsMinimizedWidthPropertyBoundChanged(bool oldIsMinimizedWidthPropertyBound, bool newIsMinimizedWidthPropertyBound)
        {
            UpdateIsEnabledProperty();
        }

        #endregion

        #region IsMinimizedHeightPropertyBound property

        private static readonly DependencyPropertyKey IsMinimizedHeightPropertyBoundPropertyKey =
            DependencyProperty.RegisterReadOnly("IsMinimizedHeightPropertyBound", typeof(bool), typeof(SVIResizeManipulationThumb),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsMinimizedHeightPropertyBoundChanged)));

        /// <summary>
        /// Identifies the <see cref="IsMinimizedHeightPropertyBound"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsMinimizedHeightPropertyBoundProperty = IsMinimizedHeightPropertyBoundPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets if minimized height property is bound
        /// </summary>
        public bool IsMinimizedHeightPropertyBound
        {
            get
            {
                return (bool)GetValue(IsMinimizedHeightPropertyBoundProperty);
            }
        }

        /// <summary>
        /// Provides a secured Set accessor for IsMinimizedHeightPropertyBound
        /// </summary>
        /// <param name="value">new value for IsMinimizedHeightPropertyBound</param>
        protected void SetIsMinimizedHeightPropertyBound(bool value)
        {
            SetValue(IsMinimizedHeightPropertyBoundPropertyKey, value);
        }

        /// <summary>
        /// Provides modifications handling consecutive to <see cref="IsMinimizedHeightPropertyBound"/> dependency property value change
        /// </summary>
        /// <param name="d">dependency object raising the change</param>
        /// <param name="e">event data for the change</param>
        private static void OnIsMinimizedHeightPropertyBoundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SVIResizeManipulationThumb resizeManipulationThumb = (SVIResizeManipulationThumb)d;
            bool oldIsMinimizedHeightPropertyBound = (bool)e.OldValue;
            bool newIsMinimizedHeightPropertyBound = resizeManipulationThumb.IsMinimizedHeightPropertyBound;
            resizeManipulationThumb.OnIsMinimizedHeightPropertyBoundChanged(oldIsMinimizedHeightPropertyBound, newIsMinimizedHeightPropertyBound);
        }

        /// <summary>
        /// Carries out actions when <see cref="IsMinimizedHeightPropertyBound"/> value changes
        /// </summary>
        /// <param name="oldIsMinimizedHeightPropertyBound">old value of the property</param>
        /// <param name="newIsMinimizedHeightPropertyBound">new value of the property</param>
        protected virtual void OnIsMinimizedHeightPropertyBoundChanged(bool oldIsMinimizedHeightPropertyBound, bool newIsMinimizedHeightPropertyBound)
        {
            UpdateIsEnabledProperty();
        }

        #endregion

        #region DesignMinimizedWidth property

        private static readonly DependencyPropertyKey DesignMinimizedWidthPropertyPropertyKey =
            DependencyProperty.RegisterReadOnly("DesignMinimizedWidthProperty", typeof(DesignPropertyVM), typeof(SVIResizeManipulationThumb),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnDesignMinimizedWidthPropertyChanged)));

        /// <summary>
        /// Identifies the <see cref="DesignMinimizedWidthProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty DesignMinimizedWidthPropertyProperty = DesignMinimizedWidthPropertyPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets design minimized width property
        /// </summary>
        public DesignPropertyVM DesignMinimizedWidthProperty
        {
            get
            {
                return (DesignPropertyVM)GetValue(DesignMinimizedWidthPropertyProperty);
            }
        }

        /// <summary>
        /// Provides a secured Set accessor for the property
        /// </summary>
        /// <param name="value">new value for the property</param>
        protected void SetDesignMinimizedWidthProperty(DesignPropertyVM value)
        {
            SetValue(DesignMinimizedWidthPropertyPropertyKey, value);
        }

        /// <summary>
        /// Provides modifications handling consecutive to <see cref="DesignMinimizedWidthProperty"/> dependency property value change
        /// </summary>
        /// <param name="d">dependency object raising the change</param>
        /// <param name="e">event data for the change</param>
        private static void OnDesignMinimizedWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SVIResizeManipulationThumb resizeManipulationThumb = (SVIResizeManipulationThumb)d;
            DesignPropertyVM oldDesignMinimizedWidthProperty = (DesignPropertyVM)e.OldValue;
            DesignPropertyVM newDesignMinimizedWidthProperty = resizeManipulationThumb.DesignMinimizedWidthProperty;
            resizeManipulationThumb.OnDesignMinimizedWidthPropertyChanged(oldDesignMinimizedWidthProperty, newDesignMinimizedWidthProperty);
        }

        /// <summary>
        /// Provides actions to carry out when <see cref="DesignMinimizedWidthProperty"/> value changes
        /// </summary>
        /// <param name="oldDesignMinimizedWidthProperty">old value of the property</param>
        /// <param name="newDesignMinimizedWidthProperty">new value of the property</param>
        protected virtual void OnDesignMinimizedWidthPropertyChanged(DesignPropertyVM oldDesignMinimizedWidthProperty, DesignPropertyVM newDesignMinimizedWidthProperty)
        {
            // Each view model is reference counted under this key. The old one is unhooked and
            // released before the new one is taken, so a handler is never left attached to a
            // replaced property.
            if (oldDesignMinimizedWidthProperty != null)
            {
                oldDesignMinimizedWidthProperty.ValueChanged -= OnDesignMinimizedWidthPropertyValueChanged;
                oldDesignMinimizedWidthProperty.RemoveReference("SVIRMT_DMWP");
            }

            if (newDesignMinimizedWidthProperty != null)
            {
                newDesignMinimizedWidthProperty.AddReference("SVIRMT_DMWP");
                newDesignMinimizedWidthProperty.ValueChanged += OnDesignMinimizedWidthPropertyValueChanged;
            }

            // The bound flag is recomputed both on replacement and on every value change, and it
            // feeds UpdateIsEnabledProperty.
            SetIsMinimizedWidthPropertyBound(IsBoundProperty(newDesignMinimizedWidthProperty));
        }

        /// <summary>
        /// Called when value of <see cref="DesignMinimizedWidthProperty"/> changes
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="args">event data</param>
        protected void OnDesignMinimizedWidthPropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            SetIsMinimizedWidthPropertyBound(IsBoundProperty(DesignMinimizedWidthProperty));
        }

        #endregion

        #region DesignMinimizedHeight property

        private static readonly DependencyPropertyKey DesignMinimizedHeightPropertyPropertyKey =
            DependencyProperty.RegisterReadOnly("DesignMinimizedHeightProperty", typeof(DesignPropertyVM), typeof(SVIResizeManipulationThumb),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnDesignMinimizedHeightPropertyChanged)));

        /// <summary>
        /// Identifies the <see cref="DesignMinimizedHeightProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty DesignMinimizedHeightPropertyProperty = DesignMinimizedHeightPropertyPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets design minimized height property
        /// </summary>
        public DesignPropertyVM DesignMinimizedHeightProperty
        {
            get
            {
                return (DesignPropertyVM)GetValue(DesignMinimizedHeightPropertyProperty);
            }
        }

        /// <summary>
        /// Provides a secured Set accessor for the property
        /// </summary>
        /// <param name="value">new value for the property</param>
        protected void SetDesignMinimizedHeightProperty(DesignPropertyVM value)
        {
            SetValue(DesignMinimizedHeightPropertyPropertyKey, value);
        }

        /// <summary>
        /// Provides modifications handling consecutive to <see cref="DesignMinimizedHeightProperty"/> dependency property value change
        /// </summary>
        /// <param name="d">dependency object raising the change</param>
        /// <param name="e">event data for the change</param>
        private static void OnDesignMinimizedHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SVIResizeManipulationThumb resizeManipulationThumb = (SVIResizeManipulationThumb)d;
            DesignPropertyVM oldDesignMinimizedHeightProperty = (DesignPropertyVM)e.OldValue;
            DesignPropertyVM newDesignMinimizedHeightProperty = resizeManipulationThumb.DesignMinimizedHeightProperty;
            resizeManipulationThumb.OnDesignMinimizedHeightPropertyChanged(oldDesignMinimizedHeightProperty, newDesignMinimizedHeightProperty);
        }

        /// <summary>
        /// Provides actions to carry out when <see cref="DesignMinimizedHeightProperty"/> value changes
        /// </summary>
        /// <param name="oldDesignMinimizedHeightProperty">old value of the property</param>
        /// <param name="newDesignMinimizedHeightProperty">new value of the property</param>
        protected virtual void OnDesignMinimizedHeightPropertyChanged(DesignPropertyVM oldDesignMinimizedHeightProperty, DesignPropertyVM newDesignMinimizedHeightProperty)
        {
            if (oldDesignMinimizedHeightProperty != null)
            {
                oldDesignMinimizedHeightProperty.ValueChanged -= OnDesignMinimizedHeightPropertyValueChanged;
                oldDesignMinimizedHeightProperty.RemoveReference("SVIRMT_DMHP");
            }

            if (newDesignMinimizedHeightProperty != null)
            {
                newDesignMinimizedHeightProperty.AddReference("SVIRMT_DMHP");
                newDesignMinimizedHeightProperty.ValueChanged += OnDesignMinimizedHeightPropertyValueChanged;
            }

            SetIsMinimizedHeightPropertyBound(IsBoundProperty(newDesignMinimizedHeightProperty));
        }

        /// <summary>
        /// Called when value of <see cref="DesignMinimizedHeightProperty"/> changes
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="args">event data</param>
        protected void OnDesignMinimizedHeightPropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            SetIsMinimizedHeightPropertyBound(IsBoundProperty(DesignMinimizedHeightProperty));
        }

        #endregion

        #region CurrentContainerControlChanged event

        /// <summary>
        /// Occurs when <see cref="CurrentContainerControl"/> changes
        /// </summary>
        public event EventHandler CurrentContainerControlChanged;

        /// <summary>
        /// Raises the <see cref="CurrentContainerControlChanged"/> event
        /// </summary>
        protected void RaiseCurrentContainerControlChanged()
        {
            if (CurrentContainerControlChanged != null)
            {
                CurrentContainerControlChanged(this, new EventArgs());
            }
        }

        #endregion

        #region Event handling methods

        /// <summary>
        /// Provides actions to carry out when the control is loaded
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event data</param>
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            UpdateCurrentContainerControl();
        }

        /// <summary>
        /// Carries out actions when <see cref="CurrentContainerControl"/> value changes
        /// </summary>
        /// <param name="refOldValue">reference of the old value of the property</param>
        /// <param name="refNewValue">reference of the new value of the property</param>
        protected virtual void OnCurrentContainerControlChanged(IFWAbstractManipulableScatterViewContainerControl refOldValue, IFWAbstractManipulableScatterViewContainerControl refNewValue)
        {
            // Minimize and maximize events, together with their reverses, all lead back to
            // re-reading both flags from the container. Unhooking the old container stops stale
            // updates.
            if (refOldValue != null)
            {
                refOldValue.Minimized -= OnAdornedItemIsMinimizedChanged;
                refOldValue.Maximized -= OnAdornedItemIsMaximizedChanged;
                refOldValue.Unminimized -= OnAdornedItemIsMinimizedChanged;
                refOldValue.Unmaximized -= OnAdornedItemIsMaximizedChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.Minimized += OnAdornedItemIsMinimizedChanged;
                refNewValue.Maximized += OnAdornedItemIsMaximizedChanged;
                refNewValue.Unminimized += OnAdornedItemIsMinimizedChanged;
                refNewValue.Unmaximized += OnAdornedItemIsMaximizedChanged;
            }

            UpdateIsAdornedItemMinimizedMaximizedProperty();
            RaiseCurrentContainerControlChanged();
        }

        /// <summary>
        /// Called when <see cref="ContainerResizeManipulationThumb.AdornedItem"/> changes
        /// </summary>
        /// <param name="e">event data</param>
        protected override void OnAdornedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnAdornedItemChanged(e);
            UpdateCurrentContainerControl();
        }
        /// <summary>
        /// Updates position and size desing properties of bound model
        /// </summary>
        /// <param name="dX">x property value</param>
        /// <param name="dY">y property value</param>
        /// <param name="dWidth">width property value</param>
        /// <param name="dHeight">height property value</param>
        /// <param name="bUndoable">if update is undoable</param>
        protected override void UpdatePositionAndSizeProperties(double dX, double dY, double dWidth, double dHeight, bool bUndoable)
        {
            // A minimized item stores its size in separate properties, so both the names and their
            // bound flags switch on the minimized state.
            string strWidthPropertyName = IsAdornedItemMinimized ? "MinimizedWidth" : "Width";
            string strHeightPropertyName = IsAdornedItemMinimized ? "MinimizedHeight" : "Height";
            bool bIsWidthPropertyBound = IsAdornedItemMinimized ? IsMinimizedWidthPropertyBound : IsWidthPropertyBound;
            bool bIsHeightPropertyBound = IsAdornedItemMinimized ? IsMinimizedHeightPropertyBound : IsHeightPropertyBound;
            bool allowWidthChange = true;
            bool allowHeightChange = true;
            bool allowXChange = true;
            bool allowYChange = true;

            // In proportional mode, a bound width or height blocks the whole update, because
            // changing only one side would break the ratio.
            if (AllowNonProportionalResize == false)
            {
                if (bIsWidthPropertyBound == true || bIsHeightPropertyBound == true)
                {
                    allowXChange = false;
                    allowYChange = false;
                    allowWidthChange = false;
                    allowHeightChange = false;
                }
            }
            else
            {
                // In free mode, a bound size still allows the other axis to change. Size and
                // position are frozen on the bound axis, so the item does not drift while its size
                // is fixed.
                allowXChange = !bIsWidthPropertyBound;
                allowYChange = !bIsHeightPropertyBound;
                allowWidthChange = !bIsWidthPropertyBound;
                allowHeightChange = !bIsHeightPropertyBound;
            }

            //if Alt key is pressed, don't change position
            if (Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Alt)
            {
                allowXChange = false;
                allowYChange = false;
            }

            //Added for SVI : Alt pressed -> No position change
            //If user only drags, keyboard modifier = none and AllowNonProportionalResize = false
            //Then, result is proportional resize without position change
            if (Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Alt)
            {
                allowXChange = false;
                allowYChange = false;
            }

            // Coordinates and sizes are truncated to int and written in invariant culture, so the
            // stored text does not depend on the locale. 12.9 is written as "12".
            if (allowXChange)
            {
                UpdateProperty("X", ((int)dX).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }
            if (allowYChange)
            {
                UpdateProperty("Y", ((int)dY).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }

            //Right fix : after a resize, adding an adjustor to a scatterview element does not change its width
            DesignPropertyVM minWidthDP = this.DesignComposite.GetModelProperty("MinWidth");
            DesignPropertyVM minHeightDP = this.DesignComposite.GetModelProperty("MinHeight");
            DesignPropertyVM maxWidthDP = this.DesignComposite.GetModelProperty("MaxWidth");
            DesignPropertyVM maxHeightDP = this.DesignComposite.GetModelProperty("MaxHeight");

            if (minWidthDP != null && minHeightDP != null && maxWidthDP != null && maxHeightDP != null)
            {
                if ((double)(minWidthDP.CurrentValue) > dWidth)
                    UpdateProperty("MinWidth", ((int)dWidth).ToString(CultureInfo.InvariantCulture), bUndoable, true);
                if ((double)(minHeightDP.CurrentValue) > dHeight)
                    UpdateProperty("MinHeight", ((int)dHeight).ToString(CultureInfo.InvariantCulture), bUndoable, true);
                if ((double)(maxWidthDP.CurrentValue) < dWidth)
                    UpdateProperty("MaxWidth", ((int)dWidth).ToString(CultureInfo.InvariantCulture), bUndoable, true);
                if ((double)(maxHeightDP.CurrentValue) < dHeight)
                    UpdateProperty("MaxHeight", ((int)dHeight).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }
                    
            if (allowWidthChange)
            {
                UpdateProperty(strWidthPropertyName, ((int)dWidth).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }
            if (allowHeightChange)
            {
                UpdateProperty(strHeightPropertyName, ((int)dHeight).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            }
        }

        /// <summary>
        /// Handles substantial logic when adorned item reaches a minimum change notification
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event data</param>
        protected void OnAdornedItemIsMinimizedChanged(object sender, RoutedEventArgs e)
        {
            UpdateIsAdornedItemMinimizedMaximizedProperty();
        }

        /// <summary>
        /// Handles substantial logic when adorned item reaches a maximum change notification
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event data</param>
        protected void OnAdornedItemIsMaximizedChanged(object sender, RoutedEventArgs e)
        {
            UpdateIsAdornedItemMinimizedMaximizedProperty();
        }
        
        #endregion

        #region Update methods

        /// <summary>
        /// Updates current container control property
        /// </summary>
        protected void UpdateCurrentContainerControl()
        {
            // Setting null first makes re-adorning the same item raise a change. That rewires the
            // events and refreshes the state.
            SetCurrentContainerControl(null);
            if (AdornedItem != null)
            {
                SetCurrentContainerControl(AdornedItem as IFWAbstractManipulableScatterViewContainerControl);
            }
        }

        /// <summary>
        /// Updates <see cref="IsAdornedItemMinimized"/> and <see cref="IsAdornedItemMaximized"/> properties
        /// </summary>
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
        #endregion

        #region Support

        /// <summary>
        /// Resets resizing specific design properties
        /// </summary>
        protected override void ResetDesignProperties()
        {
            base.ResetDesignProperties();
            SetDesignMinimizedWidthProperty(null);
            SetDesignMinimizedHeightProperty(null);
        }

        /// <summary>
        /// Sets resizing specific design properties
        /// </summary>
        /// <param name="refDesignCompositeVM">adorned item design view model</param>
        protected override void SetDesignProperties(DesignLocalCompositeVM refDesignCompositeVM)
        {
            base.SetDesignProperties(refDesignCompositeVM);
            // GetPropertyForBindingPath takes a temporary reference under "SVIRMT_SDP". It is
            // dropped after the setters have added their own keys, so each property ends up with
            // exactly one reference held by this thumb.
            DesignPropertyVM refDesignMinPropertyWidth = refDesignCompositeVM.GetPropertyForBindingPath("ContainerInterface/MinimizedWidth", "SVIRMT_SDP");
            DesignPropertyVM refDesignMinPropertyHeight = refDesignCompositeVM.GetPropertyForBindingPath("ContainerInterface/MinimizedHeight", "SVIRMT_SDP");
            SetDesignMinimizedWidthProperty(refDesignMinPropertyWidth);
            SetDesignMinimizedHeightProperty(refDesignMinPropertyHeight);
            
            if (refDesignMinPropertyWidth != null)
                refDesignMinPropertyWidth.RemoveReference("SVIRMT_SDP");
            if (refDesignMinPropertyHeight != null)
                refDesignMinPropertyHeight.RemoveReference("SVIRMT_SDP");
        }

        /// <summary>
        /// Updates <see cref="IsEnabled"/> dependency property
        /// </summary>
        protected override void UpdateIsEnabledProperty()
        {
            // The choice of bound flags follows the minimized state, just as in
            // UpdatePositionAndSizeProperties.
            bool bIsWidthPropertyBound = IsAdornedItemMinimized ? IsMinimizedWidthPropertyBound : IsWidthPropertyBound;
            bool bIsHeightPropertyBound = IsAdornedItemMinimized ? IsMinimizedHeightPropertyBound : IsHeightPropertyBound;
            bool bIsEnabled = true;

            // Proportional mode disables the handle when either size is bound, because both sizes
            // would change.
            if (AllowNonProportionalResize == false)
            {
                if (bIsWidthPropertyBound == true || bIsHeightPropertyBound == true)
                {
                    bIsEnabled = false;
                }
            }
            else
            {
                //Resize is not possible only when width or height is bound and one of the reference edges is used
                if ((bIsWidthPropertyBound) && (
                    (HorizontalAlignment == HorizontalAlignment.Left) || (HorizontalAlignment == HorizontalAlignment.Right)))
                {
                    bIsEnabled = false;
                }
                else if ((bIsHeightPropertyBound) && (
                    (VerticalAlignment == VerticalAlignment.Top) || (VerticalAlignment == VerticalAlignment.Bottom)))
                {
                    bIsEnabled = false;
                }
            }

            IsEnabled = bIsEnabled;
        }

        /// <summary>
        /// Updates visibility and hit testing of the thumb
        /// </summary>
        protected void UpdateIsVisibleProperty()
        {
            // A maximized item hides the handle and stops it from taking input, rather than
            // disabling it.
            Opacity = IsAdornedItemMaximized ? 0 : 1;
            IsHitTestVisible = IsAdornedItemMaximized ? false : true;
        }

        /// <summary>
        /// Initializes resizing global variables
        /// </summary>
        protected override void InitializeResize()
        {
            // The minimized and maximized flags are refreshed before the snapshot is taken. A
            // maximized item keeps whatever snapshot it had before.
            UpdateIsAdornedItemMinimizedMaximizedProperty();
            if (!IsAdornedItemMaximized)
            {
                //Get size and position properties
                DesignPropertyVM refDesignObserveCanvasX = DesignComposite.GetModelProperty("X");
                DesignPropertyVM refDesignObserveCanvasY = DesignComposite.GetModelProperty("Y");
                DesignPropertyVM refDesignObserveCanvasWidth = DesignComposite.GetModelProperty("Width");
                DesignPropertyVM refDesignObserveCanvasHeight = DesignComposite.GetModelProperty("Height");
                DesignPropertyVM refDesignObserveCanvasOrigin = DesignComposite.GetModelProperty("Orientation");

                // The original position, size and angle are captured only when all five model
                // properties exist. Otherwise the values from an earlier resize are left in place.
                if (refDesignObserveCanvasX != null && refDesignObserveCanvasY != null && refDesignObserveCanvasWidth != null && refDesignObserveCanvasHeight != null && refDesignObserveCanvasOrigin != null)
                {
                    //Store graphic property
                    double dX = (double)refDesignObserveCanvasX.CurrentValue;
                    double dY = (double)refDesignObserveCanvasY.CurrentValue;

                    //Store Inc_Dec ratio
                    double dWidth = (double)(refDesignObserveCanvasWidth.CurrentValue);
                    double dHeight = (double)(refDesignObserveCanvasHeight.CurrentValue);
                    double dOrigin = (double)(refDesignObserveCanvasOrigin.CurrentValue);

                    // The ratio is used for proportional clamping in PerformResize. A stored
                    // height of 0 makes it infinite or NaN.
                    m_dRatio = dWidth / dHeight;

                    // The Orientation value is stored in degrees and converted to radians for
                    // Math.Sin and Math.Cos. For example, 90 becomes PI/2.
                    m_dOrigineAngle = dOrigin * System.Math.PI / 180;

                    m_ptOriginalPosition = new Point(dX, dY);

                    m_sizOriginalSize = new Size(dWidth, dHeight);
               }
            }
        }

        /// <summary>
        /// Performs the resize logic and updates the position and size properties
        /// Needs to be override for MC of elements because of crossed edges
        /// </summary>
        /// <param name="deltaPoint">Mouse delta values for resize</param>
        /// <param name="localDeltaPoint">The Dragging of the bottom thumb does not match with the position with the mouse, we make a delta compensation</param>
        protected override void PerformResize(Point deltaPoint, Point localDeltaPoint)
        {
            //Initialize temporary position and size
            minMaxWidthCrossed = false;
            minMaxHeightCrossed = false;

            Point positionDelta = new Point(0, 0);
            Point positionDelta_bis = new Point(0, 0);

            // Every step starts from the size captured in InitializeResize, and the deltas are
            // cumulative from the start of the drag. An alignment that matches no case keeps the
            // original size.
            double dNewHeight = m_sizOriginalSize.Height;
            double dNewWidth = m_sizOriginalSize.Width;
            // Proportion can only be kept from a corner. A centre-aligned handle moves a single
            // edge, so it always resizes freely.
            bool bKeepProportion = (this.HorizontalAlignment != HorizontalAlignment.Center) && (this.VerticalAlignment != VerticalAlignment.Center);

            //Added for SVI compatibility
            bKeepProportion = (AllowNonProportionalResize == false || Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Shift) ? bKeepProportion : false;

            VerticalAlignment refReferenceVerticalEdge = VerticalAlignment;
            HorizontalAlignment refReferenceHorizontalEdge = HorizontalAlignment;

            //Update Drag depending on reference edge
            double dDragY = (refReferenceVerticalEdge == VerticalAlignment.Bottom) ? -localDeltaPoint.Y : localDeltaPoint.Y;
            double dDragX = (refReferenceHorizontalEdge == HorizontalAlignment.Left) ? localDeltaPoint.X : -localDeltaPoint.X;

            if (bKeepProportion == true)
            {
                // (1) Both Drag have to be the same magnitude; so take only the smallest one
                if (refReferenceHorizontalEdge == HorizontalAlignment.Right)
                {
                    // With the right edge as reference, -X is the outward drag. Dividing by the
                    // width/height ratio turns it into the matching height change, so 20 px on a
                    // 2:1 item allows 10 px of height.
                    double dDist = -localDeltaPoint.X / m_dRatio;

                    // The smaller drag in height units wins, so the item never grows faster on one
                    // axis than the ratio allows.
                    if (dDragY > dDist)
                    {
                        dDragY = dDist;
                    }
                }
                else
                {
                    double dDist = localDeltaPoint.X / m_dRatio;

                    if (dDragY > dDist)
                    {
                        dDragY = dDist;
                    }
                }
                if (refReferenceVerticalEdge == VerticalAlignment.Bottom)
                {
                    // The same clamp in the other direction: a vertical drag times the ratio gives
                    // the largest matching width change.
                    double dDist = -localDeltaPoint.Y * m_dRatio;

                    if (dDragX > dDist)
                    {
                        dDragX = dDist;
                    }
                }
                else
                {
                    double dDist = localDeltaPoint.Y * m_dRatio;

                    if (dDragX > dDist)
                    {
                        dDragX = dDist;
                    }
                }
            }

            switch (VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    //Compute height variation & Vertical translation
                    if (m_sizOriginalSize.Height - dDragY > 0)
                    {
                        // Bottom edge, rotated by the stored angle: half the height change moves
                        // the centre along the item's own vertical axis, and the
                        // RenderTransformOrigin term compensates for rotation about a pivot that
                        // is not the centre. At angle 0 with drag 10 this gives X 0 and Y -5.
                        positionDelta.Y = System.Math.Cos(m_dOrigineAngle) * (-dDragY / 2) + AdornedItem.RenderTransformOrigin.Y * dDragY * (1 - System.Math.Cos(m_dOrigineAngle));
                        positionDelta.X = System.Math.Sin(m_dOrigineAngle) * (dDragY / 2) - dDragY * AdornedItem.RenderTransformOrigin.Y * System.Math.Sin(-m_dOrigineAngle);
                        dNewHeight = m_sizOriginalSize.Height - dDragY;
             }
                    else
                    {
                        minMaxHeightCrossed = true;
                        dNewHeight = 0;
                    }
                    break;

                case VerticalAlignment.Top:
                    //Compute height variation & Vertical translation
                    if (m_sizOriginalSize.Height - dDragY > 0)
                    {
                        // Top edge: the extra dDragY*cos term shifts the item so the bottom edge
                        // stays put while the top moves. At angle 0, drag 10 and origin Y 0.5, Y
                        // moves by 5 and X by 0.
                        positionDelta.Y = System.Math.Cos(m_dOrigineAngle) * (-dDragY / 2) + dDragY * System.Math.Cos(-m_dOrigineAngle) +
                                                    AdornedItem.RenderTransformOrigin.Y * dDragY * (1 - System.Math.Cos(-m_dOrigineAngle));
                        positionDelta.X = System.Math.Sin(m_dOrigineAngle) * (dDragY / 2) + dDragY * System.Math.Sin(-m_dOrigineAngle) - AdornedItem.RenderTransformOrigin.Y * dDragY * System.Math.Sin(-m_dOrigineAngle);
                        dNewHeight = m_sizOriginalSize.Height - dDragY;
                    }
                    else
                    {
                        minMaxHeightCrossed = true;
                        dNewHeight = 0;
                    }
                    break;
            }


            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    //Compute width variation & Horizontal translation
                    if (m_sizOriginalSize.Width - dDragX > 0)
                    {
                        // Left edge, mirroring the Top case on the horizontal axis: the position
                        // moves by the full drag less half of it, rotated by the stored angle. At
                        // angle 0, drag 10 and origin X 0.5, X moves by 5 and Y by 0.
                        positionDelta_bis.Y = System.Math.Sin(m_dOrigineAngle) * (-dDragX) / 2 + dDragX * System.Math.Sin(m_dOrigineAngle) - AdornedItem.RenderTransformOrigin.X * dDragX * System.Math.Sin(m_dOrigineAngle);
                        positionDelta_bis.X = System.Math.Cos(m_dOrigineAngle) * (-dDragX) / 2 + dDragX * System.Math.Cos(m_dOrigineAngle) + AdornedItem.RenderTransformOrigin.X * dDragX * (1 - System.Math.Cos(m_dOrigineAngle));
                        dNewWidth = m_sizOriginalSize.Width - dDragX;
                    }
                    else
                    {
                        minMaxWidthCrossed = true;
                        dNewWidth = 0;
                    }
                    break;

                case HorizontalAlignment.Right:
                    //Compute width variation & Horizontal translation
                    if (m_sizOriginalSize.Width - dDragX > 0)
                    {
                        // Right edge, mirroring the Bottom case: only half the drag moves the
                        // position, plus the pivot correction. At angle 0, drag 10 and origin X
                        // 0.5, X moves by -5.
                        positionDelta_bis.Y = System.Math.Sin(m_dOrigineAngle) * (-dDragX) / 2 - AdornedItem.RenderTransformOrigin.X * dDragX * System.Math.Sin(m_dOrigineAngle);
                        positionDelta_bis.X = System.Math.Cos(m_dOrigineAngle) * (-dDragX) / 2 + dDragX * AdornedItem.RenderTransformOrigin.X * (1 - System.Math.Cos(m_dOrigineAngle));
                        dNewWidth = m_sizOriginalSize.Width - dDragX;
                    }
                    else
                    {
                        minMaxWidthCrossed = true;
                        dNewWidth = 0;
                    }
                    break;
            }

            //Update the position
            double position_x = m_ptOriginalPosition.X + positionDelta.X + positionDelta_bis.X;
            double position_y = m_ptOriginalPosition.Y + positionDelta.Y + positionDelta_bis.Y;
            
            //Min-max has been crossed
            if (minMaxWidthCrossed == true || minMaxHeightCrossed == true)
            {
                //We have to recompute position if min-max has been crossed for width or height
                if (this.HorizontalAlignment == HorizontalAlignment.Right)
                {
                    position_x = m_ptOriginalPosition.X - (m_sizOriginalSize.Width - dNewWidth) / 2;
                }
                else if (this.HorizontalAlignment == HorizontalAlignment.Left)
                {
                    position_x = m_ptOriginalPosition.X + (m_sizOriginalSize.Width - dNewWidth) / 2;
                }
                if (this.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    position_y = m_ptOriginalPosition.Y - (m_sizOriginalSize.Height - dNewHeight) / 2;
                }
                else if (this.VerticalAlignment == VerticalAlignment.Top)
                {
                    position_y = m_ptOriginalPosition.Y + (m_sizOriginalSize.Height - dNewHeight) / 2;
                }
            }

            // Intermediate updates are not undoable. FinalizeResize does nothing here.
            UpdatePositionAndSizeProperties(position_x, position_y, dNewWidth, dNewHeight, false);
        }

        /// <summary>
        /// Finalizes the resize; nothing is carried out for this thumb
        /// </summary>
        /// <param name="timDragTime">total drag duration</param>
        /// <param name="ptTotalDelta">total drag values after resize</param>
        protected override void FinalizeResize(TimeSpan timDragTime, Point ptTotalDelta)
        {
        }

        /// <summary>
        /// Updates the parent container adorner element
        /// </summary>
        public override void UpdateParentAdornerElement()
        {
            // The canvas is looked up only for a visible item.
            if (AdornedItem != null && AdornedItem.IsVisible)
            {
				m_refParentAdornedElement = IFWVisualHelper.FindAncestor<IFWScatterCanvas>(AdornedItem);
			}
        }

        #endregion

    }
}
