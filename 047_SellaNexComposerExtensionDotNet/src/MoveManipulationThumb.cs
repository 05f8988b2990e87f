/*
 * Base for thumbs that move selected design items: a drag on one thumb moves every selected move
 * thumb by the same offset. A mouse-down on a thumb in the selection first calls InitializeMove on
 * each of them, so each records its own start. Each later drag step calls PerformMove on the
 * unlocked ones with the cumulative local offset, which left Shift can lock to one axis.
 * Subclasses turn those offsets into position property writes. When a main group-layout or SVI
 * thumb first becomes visible with the left button down, it starts a move by itself unless the
 * drag-and-drop manager has a draggable item focused.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Services;
using Scene.Plugin.Composer.Controls;

namespace SellaNex.Composer.Extension.DotNet
{
    public abstract class MoveManipulationThumb : ManipulationThumb, IGeometryProvider
    {
        /// <summary>
        /// Start position set by each subclass's InitializeMove and added to the drag offset in its
        /// PerformMove.
        /// </summary>
        protected Point m_ptOriginalPosition;
        /// <summary>
        /// Set on first visibility, so the automatic move start in OnThumbIsVisibleChanged runs at
        /// most once per thumb instance.
        /// </summary>
        protected Boolean m_bAsAlreadyBeenVisible;

        /// <summary>
        /// Contract for subclasses: InitializeMove runs on mouse-down, PerformMove receives the
        /// cumulative offset on each drag step, and UpdatePositionProperties writes the resulting
        /// values, undoable or not.
        /// </summary>
        protected abstract void UpdatePositionProperties(Double dX, Double dY, Boolean bUndoable);

        public abstract void InitializeMove();
        protected abstract void PerformMove(Double dX, Double dY);

        public Geometry Geometry
        {
            get
            {
                return (Geometry)GetValue(GeometryProperty);
            }
            set
            {
                SetValue(GeometryProperty, value);
            }
        }

        /// <summary>
        /// Default null; each change is forwarded to the instance OnGeometryChanged overload.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.Register("Geometry", typeof(Geometry),
              typeof(MoveManipulationThumb), new FrameworkPropertyMetadata(null, OnGeometryChanged));

        private static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MoveManipulationThumb refMoveManipulationThumb = (MoveManipulationThumb)d;
            Geometry oldGeometry = (Geometry)e.OldValue;
            Geometry newGeometry = refMoveManipulationThumb.Geometry;
            refMoveManipulationThumb.OnGeometryChanged(oldGeometry, newGeometry);
        }

        protected void OnGeometryChanged(Geometry oldGeometry, Geometry newGeometry)
        {

        }

        public bool IsMainMoveManipulationThumb
        {
            get { return (bool)GetValue(IsMainMoveManipulationThumbProperty); }
            set { SetValue(IsMainMoveManipulationThumbProperty, value); }
        }

        /// <summary>
        /// Default false. Only a thumb with this set can start a move automatically when it
        /// appears, and only such a thumb handles arrow keys in GroupLayoutMoveManipulationThumb.
        /// </summary>
        public static readonly DependencyProperty IsMainMoveManipulationThumbProperty =
            DependencyProperty.Register("IsMainMoveManipulationThumb", typeof(bool), typeof(MoveManipulationThumb),
               new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Arrow-key steps in model units: 1 normally, 10 with Shift.
        /// </summary>
        protected int m_dDefaultStep = 1;
        protected int m_dShiftStep = 10;


        public MoveManipulationThumb()
        {
        }



        protected override void ManageDrag(Point deltaPoint, Point localDeltaPoint)
        {
            // The deltaPoint arguments are not used. The offset comes from
            // m_ptCumulatedLocalDelta, the total since the drag began, so each PerformMove
            // recomputes from the stored start instead of accumulating small steps.
            Double dCumulatedOffsetX, dCumulatedOffsetY;

            //modify the drag operation when the shift key is pressed
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift))
            {
                // With left Shift held, only the axis with the larger absolute offset is kept,
                // truncated toward zero: (17.6, -5.2) becomes (17, 0). On a tie, the Y axis wins.
                Double dAbsoluteX = Math.Abs(m_ptCumulatedLocalDelta.X);
                Double dAbsoluteY = Math.Abs(m_ptCumulatedLocalDelta.Y);
                if (dAbsoluteX > dAbsoluteY)
                {
                    dCumulatedOffsetX = (Int32)m_ptCumulatedLocalDelta.X;
                    dCumulatedOffsetY = 0;
                }
                else
                {
                    dCumulatedOffsetX = 0;
                    dCumulatedOffsetY = (Int32)m_ptCumulatedLocalDelta.Y;
                }
            }
            else
            {
                dCumulatedOffsetX = m_ptCumulatedLocalDelta.X;
                dCumulatedOffsetY = m_ptCumulatedLocalDelta.Y;
            }

            // Every selected move thumb, this one included, gets the same offset and converts it
            // with its own start position.
            List<MoveManipulationThumb> refMoveManipulationThumbs = GetSelectedNewManipulationThumbs<MoveManipulationThumb>();

            foreach (MoveManipulationThumb refItem in refMoveManipulationThumbs)
            {
                // Locked items stay where they are while the rest of the selection moves.
                if (!refItem.IsLocked)
                {
                    refItem.PerformMove(dCumulatedOffsetX, dCumulatedOffsetY);
                }
            }

            //visual feedback           
            if (ServicesLocator != null && ServicesLocator.HasService<IVisualConfigurationService>())
            {
                IVisualConfigurationService srvVisualConfigurationService = ServicesLocator.Resolve<IVisualConfigurationService>();
                srvVisualConfigurationService.ShowSceneDragAndDropFeedback();
            }
        }




        protected override void OnServicesLocatorChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnServicesLocatorChanged(e);
        }

        protected override void OnDesignCompositeChanged(DesignLocalCompositeVM refOldAdornedItemComposite, DesignLocalCompositeVM refNewAdornedItemComposite)
        {
            base.OnDesignCompositeChanged(refOldAdornedItemComposite, refNewAdornedItemComposite);
        }

        protected override void OnThumbIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            base.OnThumbIsVisibleChanged(sender, e);

            // The flag is set before the checks below, so a thumb that first appears without the
            // button pressed never starts a move automatically later.
            if (IsVisible && !m_bAsAlreadyBeenVisible)
            {
                m_bAsAlreadyBeenVisible = true;
                if (IsMainMoveManipulationThumb && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    if (this is GroupLayoutMoveManipulationThumb || this is SVIMoveManipulationThumb)
                    {
                        bool bCurrentlyDragging = false;
                        // Without a locator or manager the dragging flag stays false, and the
                        // automatic move goes ahead.
                        if (ServicesLocator != null && ServicesLocator.HasService<IDragAndDropManager>())
                        {
                            IDragAndDropManager srvDragAndDropMgr = ServicesLocator.Resolve<IDragAndDropManager>();
                            bCurrentlyDragging = srvDragAndDropMgr.IsDraggableItemFocused;
                        }

                        if (!bCurrentlyDragging)       // Not while drag and droping in composer
                        {
                            // Marks a move begun without a real mouse-down;
                            // GroupLayoutMoveManipulationThumb.InitializeMove clears it again.
                            m_bIsInitiallyMoving = true;
                            SimulateMouseDownAndMoveItem();
                        }
                    }
                }
            }
        }

        protected override void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            List<MoveManipulationThumb> refMoveManipulationThumbs = GetSelectedNewManipulationThumbs<MoveManipulationThumb>();

            // A mouse-down on a thumb outside the selected list is ignored completely, base
            // handling included.
            if (refMoveManipulationThumbs.Contains(this))
            {
                base.OnMouseDownEvent(sender, e);

                // All selected thumbs record their start before any drag step, since PerformMove
                // adds offsets to that start.
                foreach (MoveManipulationThumb refItem in refMoveManipulationThumbs)
                {
                    refItem.InitializeMove();
                }
                // Takes keyboard focus so that the key presses that follow reach this thumb.
                Focus();
            }
        }

        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);

            // Mirrors the pressed state onto the manipulator's IsDragged while it is the data
            // context; any other data context is left alone.
            if (DataContext is Scene.Plugin.Composer.Manipulation.VisualManipulator)
            {
                (DataContext as Scene.Plugin.Composer.Manipulation.VisualManipulator).IsDragged = (bool)e.NewValue;
            }
        }
    }
}
