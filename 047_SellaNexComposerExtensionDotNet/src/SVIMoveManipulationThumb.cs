/*
 * Drag and arrow-key moving for a scatter-view item in the designer, disabled while that item is
 * maximized. Whenever the adorned item changes or the thumb loads, the thumb casts the item to a
 * manipulable container and stores it in a read-only dependency property. The change callback on
 * that property moves the Maximized and Unmaximized handlers from the old container to the new one
 * and recomputes a second read-only flag. That flag switches off hit testing and short-circuits
 * mouse, move and keyboard handling. Positions are written back as truncated integer strings to
 * the design properties X and Y.
 */
using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.Extension.DotNet;
using System.Windows.Input;
using SellaNex.Helpers;
using SellaNex.Composer.Utilities;
using SellaNex.Composer.Common;
using SellaNex.Controls.ItemsCollections;
using SellaNex.Assets.Containers.ContainerControls;
using System.Globalization;
using SellaNex.Assets.Containers;

namespace SellaNex.Composer.Extension.DotNet
{
	public class SVIMoveManipulationThumb : MoveManipulationThumb
    {
		#region Current MPV FW control Management
		/// <summary>
		/// Null when the adorned item is missing or is not a manipulable scatter-view container.
		/// Only this class and subclasses can set it, through the protected setter.
		/// </summary>
		public IFWAbstractManipulableScatterViewContainerControl CurrentContainerControl
        {
            get { return (IFWAbstractManipulableScatterViewContainerControl)GetValue(CurrentContainerControlProperty); }
        }

		protected void SetCurrentContainerControl(IFWAbstractManipulableScatterViewContainerControl value)
        {
			SetValue(CurrentContainerControlPropertyKey, value); 
		}

        private static readonly DependencyPropertyKey CurrentContainerControlPropertyKey = DependencyProperty.RegisterReadOnly("CurrentContainerControl", typeof(IFWAbstractManipulableScatterViewContainerControl), typeof(SVIMoveManipulationThumb), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(SVIMoveManipulationThumb.OnCurrentContainerControlChanged)));
        public static readonly DependencyProperty CurrentContainerControlProperty = CurrentContainerControlPropertyKey.DependencyProperty;

        /// <summary>
        /// Reads the new value back from the property rather than from e.NewValue, then forwards to
        /// the virtual instance overload.
        /// </summary>
        private static void OnCurrentContainerControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
			SVIMoveManipulationThumb thumb = (SVIMoveManipulationThumb)d;
			IFWAbstractManipulableScatterViewContainerControl oldValue = (IFWAbstractManipulableScatterViewContainerControl)e.OldValue;
			IFWAbstractManipulableScatterViewContainerControl newValue = thumb.CurrentContainerControl;
			thumb.OnCurrentContainerControlChanged(oldValue, newValue);
        }
		#endregion

		#region Maximized state reflection Management
		public bool IsAdornedItemMaximized
        {
            get { return (bool)GetValue(IsAdornedItemMaximizedProperty); }
        }

		protected void SetIsAdornedItemMaximized(bool value)
        {
			SetValue(IsAdornedItemMaximizedPropertyKey, value); 
		}

        private static readonly DependencyPropertyKey IsAdornedItemMaximizedPropertyKey = DependencyProperty.RegisterReadOnly("IsAdornedItemMaximized", typeof(bool), typeof(SVIMoveManipulationThumb), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(SVIMoveManipulationThumb.OnIsAdornedItemMaximizedChanged)));
        public static readonly DependencyProperty IsAdornedItemMaximizedProperty = SVIMoveManipulationThumb.IsAdornedItemMaximizedPropertyKey.DependencyProperty;

        private static void OnIsAdornedItemMaximizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
			SVIMoveManipulationThumb thumb = (SVIMoveManipulationThumb)d;
			bool oldValue = (bool)e.OldValue;
			bool newValue = thumb.IsAdornedItemMaximized;
			thumb.OnIsAdornedItemMaximizedChanged(oldValue, newValue);
        }

		/// <summary>
		/// Hit testing is turned off while the item is maximized, so the thumb cannot be grabbed by
		/// the pointer.
		/// </summary>
		protected virtual void OnIsAdornedItemMaximizedChanged(bool oldIsAdornedItemMaximized, bool newIsAdornedItemMaximized)
		{
            UpdateIsHitTestVisibleProperty();
		}
		#endregion

		#region Common events Handlers
		protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
			UpdateCurrentContainerControl();
        }

		protected void OnAdornedItemIsMaximizedChanged(object sender, RoutedEventArgs e)
		{
			UpdateIsAdornedItemMaximizedProperty();
		}
        #endregion

		#region virtual methods
		/// <summary>
		/// Handlers are detached from the previous container before being attached to the new one,
		/// so a container that is replaced no longer drives this thumb. The flag is then
		/// recomputed, so it reflects the new container right away.
		/// </summary>
		protected virtual void OnCurrentContainerControlChanged(IFWAbstractManipulableScatterViewContainerControl refOldValue, IFWAbstractManipulableScatterViewContainerControl refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.Maximized -= OnAdornedItemIsMaximizedChanged;
				refOldValue.Unmaximized -= OnAdornedItemIsMaximizedChanged;
			}

			if (refNewValue != null)
			{
				refNewValue.Maximized += OnAdornedItemIsMaximizedChanged;
				refNewValue.Unmaximized += OnAdornedItemIsMaximizedChanged;
			}

			UpdateIsAdornedItemMaximizedProperty();
		}
        #endregion

        #region virtual methods overrding
        protected override void OnAdornedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnAdornedItemChanged(e);
			UpdateCurrentContainerControl();
        }

        /// <summary>
        /// The cast to int truncates toward zero, so 12.7 is written as "12" and -3.9 as "-3".
        /// Invariant culture keeps the text free of locale-specific formatting.
        /// </summary>
        protected override void UpdatePositionProperties(double dX, double dY, bool bUndoable)
        {
            UpdateProperty("X", ((int)dX).ToString(CultureInfo.InvariantCulture), bUndoable, true);
            UpdateProperty("Y", ((int)dY).ToString(CultureInfo.InvariantCulture), bUndoable, true);
        }
        #endregion

        #region Update Managemement
        /// <summary>
        /// Resetting to null first makes the change callback run even when the same container is
        /// assigned again. Its handlers are then detached and reattached instead of being attached
        /// twice.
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
        /// Pulls IsMaximized directly from the container rather than relying on the events. A
        /// container that is missing counts as not maximized.
        /// </summary>
        protected void UpdateIsAdornedItemMaximizedProperty()
		{
			if (CurrentContainerControl != null)
			{
                SetIsAdornedItemMaximized(CurrentContainerControl.IsMaximized);
			}
			else
			{
                SetIsAdornedItemMaximized(false);
            }
		}
        
		protected void UpdateIsHitTestVisibleProperty()
        {
            this.IsHitTestVisible = !this.IsAdornedItemMaximized;
        }
        #endregion

        #region Mouse Handling
        /// <summary>
        /// The flag is refreshed before the check, so a stale value cannot let a drag start on a
        /// maximized item.
        /// </summary>
        protected override void OnMouseDownEvent(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateIsAdornedItemMaximizedProperty();
            if (!IsAdornedItemMaximized)
            {
                base.OnMouseDownEvent(sender, e);
            }
        }
        #endregion

        #region Move
        /// <summary>
        /// When the item is maximized, or either design property is missing, the stored origin is
        /// left unchanged. The unboxing casts expect CurrentValue to hold a boxed double.
        /// </summary>
        public override void InitializeMove()
        {
            UpdateIsAdornedItemMaximizedProperty();
            if (!IsAdornedItemMaximized && (DesignComposite != null))
            {
                DesignPropertyVM xDesignProperty = DesignComposite.GetModelProperty("X");
                DesignPropertyVM yDesignProperty = DesignComposite.GetModelProperty("Y");

                if (xDesignProperty != null && yDesignProperty != null)
                {
                    double dInitialPositionX = (double)xDesignProperty.CurrentValue;
                    double dInitialPositionY = (double)yDesignProperty.CurrentValue;

                    m_bIsInitiallyMoving = false;
                    m_ptOriginalPosition = new Point(dInitialPositionX, dInitialPositionY);
                }
            }
        }

        /// <summary>
        /// The new position is the origin captured at the start of the move plus the cumulative
        /// offset. For example, an origin of (100, 50) and offsets of (15.6, -4.2) give (115.6,
        /// 45.8), which is written as "115" and "45". The write is not undoable, so intermediate
        /// drag positions are not recorded individually.
        /// </summary>
        protected override void PerformMove(double dCumulatedOffsetX, double dCumulatedOffetY)
        {
            double dNewPositionX = m_ptOriginalPosition.X + dCumulatedOffsetX;
            double dNewPositionY = m_ptOriginalPosition.Y + dCumulatedOffetY;

            UpdatePositionProperties(dNewPositionX, dNewPositionY, false);
        }
        #endregion

        #region Keyboard Shortcuts

        protected override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);

            // Key.Left through Key.Down covers exactly the four arrow keys. Only Control on its
            // own blocks the nudge, so other modifier combinations still move the item with the
            // default step.
            if (IsMainMoveManipulationThumb && !IsAdornedItemMaximized && refKey >= Key.Left && refKey <= Key.Down && refModifierKeys != ModifierKeys.Control && DesignComposite != null)
            {
                double dPositionX = (double)(DesignComposite.GetModelProperty("X")).CurrentValue;
                double dPositionY = (double)(DesignComposite.GetModelProperty("Y")).CurrentValue;

                // Shift alone selects the shift step. Any other modifier set uses the default
                // step.
                int nStep = (refModifierKeys == ModifierKeys.Shift)
                    ? m_dShiftStep
                    : m_dDefaultStep;

                if (refKey == Key.Right)
                {
                    dPositionX += nStep;
                }
                else if (refKey == Key.Left)
                {
                    dPositionX -= nStep;
                }
                else if (refKey == Key.Down)
                {
                    dPositionY += nStep;
                }
                else if (refKey == Key.Up)
                {
                    dPositionY -= nStep;
                }

                // Unlike a drag, a key nudge is written as undoable, so each press can be reverted
                // separately.
                UpdatePositionProperties(dPositionX, dPositionY, true);
            }
        }
        #endregion

        #region Update revised
        /// <summary>
        /// The ancestor scatter canvas is looked up only while the item is visible. Otherwise the
        /// previously found parent is kept.
        /// </summary>
        public override void UpdateParentAdornerElement()
        {
            if (AdornedItem != null && AdornedItem.IsVisible)
            {
                m_refParentAdornedElement = IFWVisualHelper.FindAncestor<IFWScatterCanvas>(AdornedItem);
            }
        }
        #endregion
    }
}
