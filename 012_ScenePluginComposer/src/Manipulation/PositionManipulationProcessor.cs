/*
 * Applies move, resize and rotate gestures to one or more manipulated items. It supports snapping
 * to magnetism positions, and modifier keys change how each gesture behaves. Each gesture follows
 * the same order: a StartManipulation overload records the initial bounding box, pivot and snap
 * distance in fields. Each ExecuteManipulationIntent call then turns the cumulative offset or
 * angle into new coordinates for every item and hands them to the ConfigureVisual hooks, which
 * derived processors override. Resizing also opens a continuous change on each item's width and
 * height properties, which StopManipulation closes. Arrow-key shortcuts run the same start,
 * execute and stop cycle with a synthetic intent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Scene.Plugin.Composer.Manipulation.Managers;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace Scene.Plugin.Composer.Manipulation
{
    public abstract class PositionManipulationProcessor : ManipulationProcessor
    {
        /// <summary>
        /// Canvas units moved per arrow key press with no modifier.
        /// </summary>
        protected const int c_dDefaultStep = 1;
        /// <summary>
        /// Canvas units moved per arrow key press when Shift is the only modifier held.
        /// </summary>
        protected const int c_dShiftStep = 10;
        /// <summary>
        /// Snap distance expressed in screen pixels; StartManipulation converts it into canvas
        /// units for the current zoom.
        /// </summary>
        protected const double c_dMagnetismThresholdInPixels = 7;

        protected double m_dHorizontalRatio = 1;
        protected double m_dVerticalRatio = 1;

        /// <summary>
        /// Group bounding-box size captured at resize start; the multi-item resize measures scale
        /// and offsets against it.
        /// </summary>
        protected double m_dResizeInitialWidth;
        protected double m_dResizeInitialHeight;

        /// <summary>
        /// Pivot set by StartManipulation(RotateManipulationIntent) and read by
        /// ComputeRotationAngle and the multi-item rotation.
        /// </summary>
        protected Point m_ptRotationInitialCenter = new Point();

        /// <summary>
        /// Snap distance in canvas units. It is recomputed on every start and stays at 7 when the
        /// zoom cannot be measured.
        /// </summary>
        protected double m_dMagnetismThreshold = c_dMagnetismThresholdInPixels;

        /// <summary>
        /// Copied from the visual guides service at start; holding LeftCtrl inverts its effect.
        /// </summary>
        protected bool m_bIsMagnetismEnabled;
        /// <summary>
        /// Set only around keyboard nudges, and only HandleMoveMagnetism reads it.
        /// </summary>
        protected bool m_bIsMagnetismTemporaryDisabled;
        /// <summary>
        /// Stays false until a move or resize intent carries a non-zero cumulative offset, so a
        /// press without any drag is never snapped.
        /// </summary>
        protected bool m_bHasEffectiveMouseMoveBeenDetected;

        #region Constructors

        public PositionManipulationProcessor(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {

        }

        public PositionManipulationProcessor(CollectionManipulationManager refManipulationManager, List<VisualManipulator> lstManipulators, bool bInitializeManipulationInfos)
            : base(refManipulationManager, lstManipulators, bInitializeManipulationInfos)
        {

        }

        #endregion

        #region Magnetism handling

        /// <summary>
        /// Snaps a cumulative move offset. It tries to land the initial box's left edge, horizontal
        /// middle or right edge on a horizontal magnetism position, and the top, middle or bottom
        /// on a vertical one. Positions are tested in list order, and for each position the start,
        /// middle and end are tested in that order. The first hit within the threshold ends the
        /// loop, so an earlier position wins even when a later one is closer. Point is a struct, so
        /// the snapped value comes back through the return value.
        /// </summary>
        protected Point HandleMoveMagnetism(Point refCumulatedOffset)
        {
            if (!m_bIsMagnetismTemporaryDisabled)
            {
                // LeftCtrl inverts the setting: with magnetism enabled, snapping happens only
                // while LeftCtrl is up; with it disabled, only while LeftCtrl is down.
                if ((m_bIsMagnetismEnabled && Keyboard.IsKeyUp(Key.LeftCtrl)) || (!m_bIsMagnetismEnabled && Keyboard.IsKeyDown(Key.LeftCtrl)))
                {
                    // This value is the horizontal center of the initial box, and the next one is
                    // the vertical center; snapping the middle uses them.
                    double dCurrentWidth = (InitialBoundingBox.Left + InitialBoundingBox.Right) / 2;

                    double dCurrentHeight = (InitialBoundingBox.Top + InitialBoundingBox.Bottom) / 2;

                    // Where the box's edges and middle would land after applying the offset
                    // unchanged.
                    double dStartX = InitialBoundingBox.Left + refCumulatedOffset.X;
                    double dEndX = InitialBoundingBox.Right + refCumulatedOffset.X;
                    double dMiddleX = dCurrentWidth + refCumulatedOffset.X; ;

                    double dStartY = InitialBoundingBox.Top + refCumulatedOffset.Y;
                    double dEndY = InitialBoundingBox.Bottom + refCumulatedOffset.Y;
                    double dMiddleY = dCurrentHeight + refCumulatedOffset.Y;

                    foreach (double dPosition in HorizontalMagnetismPositions)
                    {
                        double dPositionX = dPosition;
                        // Example: Left 100, Right 200 and offset X 53 give start 153, middle 203
                        // and end 253. A position at 150 is 3 away, under a threshold of 7, so X
                        // becomes 150 - 100 = 50 and the left edge sits exactly on 150.
                        if (Math.Abs(dPositionX - dStartX) < m_dMagnetismThreshold)
                        {
                            refCumulatedOffset.X = dPositionX - InitialBoundingBox.Left;
                            break;
                        }

                        if (Math.Abs(dPositionX - dMiddleX) < m_dMagnetismThreshold)
                        {
                            refCumulatedOffset.X = dPositionX - dCurrentWidth;
                            break;
                        }

                        if (Math.Abs(dPositionX - dEndX) < m_dMagnetismThreshold)
                        {
                            refCumulatedOffset.X = dPositionX - InitialBoundingBox.Right;
                            break;
                        }
                    }

                    // The Y axis is handled independently, so a move may snap on one axis, both,
                    // or neither.
                    foreach (double dPosition in VerticalMagnetismPositions)
                    {
                        double dPositionY = dPosition;
                        if (Math.Abs(dPositionY - dStartY) < m_dMagnetismThreshold)
                        {
                            refCumulatedOffset.Y = dPositionY - InitialBoundingBox.Top;
                            break;
                        }

                        if (Math.Abs(dPositionY - dMiddleY) < m_dMagnetismThreshold)
                        {
                            refCumulatedOffset.Y = dPositionY - dCurrentHeight;
                            break;
                        }

                        if (Math.Abs(dPositionY - dEndY) < m_dMagnetismThreshold)
                        {
                            refCumulatedOffset.Y = dPositionY - InitialBoundingBox.Bottom;
                            break;
                        }
                    }
                }
            }

            return refCumulatedOffset;
        }

        /// <summary>
        /// Snaps only the edge that a resize actually moves. Left-side handles keep the initial
        /// Right fixed, right-side handles keep Left fixed, and top and bottom handles work the
        /// same way vertically. The fixed edge and any axis the handle does not touch are never
        /// compared. The out flags tell the caller which dimension was changed so it can restore an
        /// aspect ratio.
        /// </summary>
        protected Size HandleResizeMagnetism(Size refCandidateSize, ResizeDirections eDirection, out bool bHasWidthBeenForced, out bool bHasHeightBeenForced, bool bIsCentral = false)
        {
            bHasWidthBeenForced = false;
            bHasHeightBeenForced = false;
            // Uses the same LeftCtrl inversion as moves; this method looks only at the magnetism
            // setting and the key state.
            if ((m_bIsMagnetismEnabled && Keyboard.IsKeyUp(Key.LeftCtrl)) || (!m_bIsMagnetismEnabled && Keyboard.IsKeyDown(Key.LeftCtrl)))
            {
                double dStartX = 0;
                double dEndX = 0;
                
                double dStartY = 0;
                double dEndY = 0;

                // Rebuilds the candidate horizontal span: the left edge is Right - width for
                // left-side handles, the right edge is Left + width for right-side handles, and
                // any other direction keeps the initial span.
                if (eDirection == ResizeDirections.eLeft || eDirection == ResizeDirections.eTopLeft || eDirection == ResizeDirections.eBottomLeft)
                {
                    dStartX = InitialBoundingBox.Right - refCandidateSize.Width;
                    dEndX = InitialBoundingBox.Right;
                }
                else if (eDirection == ResizeDirections.eRight || eDirection == ResizeDirections.eTopRight || eDirection == ResizeDirections.eBottomRight)
                {
                    dStartX = InitialBoundingBox.Left;
                    dEndX = InitialBoundingBox.Left + refCandidateSize.Width;
                }
                else
                {
                    dStartX = InitialBoundingBox.Left;
                    dEndX = InitialBoundingBox.Right;
                }

                if (eDirection == ResizeDirections.eTop || eDirection == ResizeDirections.eTopLeft || eDirection == ResizeDirections.eTopRight)
                {
                    dStartY = InitialBoundingBox.Bottom - refCandidateSize.Height;
                    dEndY = InitialBoundingBox.Bottom;
                }
                else if (eDirection == ResizeDirections.eBottom || eDirection == ResizeDirections.eBottomLeft || eDirection == ResizeDirections.eBottomRight)
                {
                    dStartY = InitialBoundingBox.Top;
                    dEndY = InitialBoundingBox.Top + refCandidateSize.Height;
                }
                else
                {
                    dStartY = InitialBoundingBox.Top;
                    dEndY = InitialBoundingBox.Bottom;
                }

                foreach (double dPosition in HorizontalMagnetismPositions)
                {
                    double dPositionX = dPosition;
                    if (eDirection == ResizeDirections.eLeft || eDirection == ResizeDirections.eTopLeft || eDirection == ResizeDirections.eBottomLeft)
                    {
                        // Example: Right 300 and a candidate width of 120 put the left edge at
                        // 180. A position at 185 is within 7, so the width becomes |300 - 185| =
                        // 115 and the width flag is set.
                        if (Math.Abs(dPositionX - dStartX) < m_dMagnetismThreshold)
                        {
                            refCandidateSize.Width = Math.Abs(InitialBoundingBox.Right - dPositionX);
                            bHasWidthBeenForced = true;
                            break;
                        }
                    }
                    else if (eDirection == ResizeDirections.eRight || eDirection == ResizeDirections.eTopRight || eDirection == ResizeDirections.eBottomRight)
                    {
                        // For right-side handles the moving edge is Left + width, and the width
                        // becomes that edge's distance from the fixed Left.
                        if (Math.Abs(dPositionX - dEndX) < m_dMagnetismThreshold)
                        {
                            refCandidateSize.Width = Math.Abs(dPositionX - InitialBoundingBox.Left);
                            bHasWidthBeenForced = true;
                            break;
                        }
                    }
                }

                foreach (double dPosition in VerticalMagnetismPositions)
                {
                    double dPositionY = dPosition;
                    // The vertical mirror of the horizontal pass: top handles move the top edge
                    // against a fixed Bottom, and bottom handles move the bottom edge against a
                    // fixed Top.
                    if (eDirection == ResizeDirections.eTop || eDirection == ResizeDirections.eTopLeft || eDirection == ResizeDirections.eTopRight)
                    {
                        if (Math.Abs(dPositionY - dStartY) < m_dMagnetismThreshold)
                        {
                            refCandidateSize.Height = Math.Abs(InitialBoundingBox.Bottom - dPositionY);
                            bHasHeightBeenForced = true;
                            break;
                        }
                    }
                    else if (eDirection == ResizeDirections.eBottom || eDirection == ResizeDirections.eBottomLeft || eDirection == ResizeDirections.eBottomRight)
                    {
                        if (Math.Abs(dPositionY - dEndY) < m_dMagnetismThreshold)
                        {
                            refCandidateSize.Height = Math.Abs(InitialBoundingBox.Top - dPositionY);
                            bHasHeightBeenForced = true;
                            break;
                        }
                    }
                }
            }
            return refCandidateSize;
        }

        #endregion

        /// <summary>
        /// Resets the effective-move flag, reads the magnetism setting, and scales the snap
        /// distance so that it stays about 7 screen pixels at any zoom.
        /// </summary>
        public override void StartManipulation(IManipulationIntent refIntent)
        {
            base.StartManipulation(refIntent);

            m_bHasEffectiveMouseMoveBeenDetected = false;

            IVisualGuidesManagementService visualGuidesManagementService = ServicesLocator.Resolve<IVisualGuidesManagementService>();
            m_bIsMagnetismEnabled = visualGuidesManagementService.IsMagnetismEnabled;

            // Reset before measuring, so any failure below leaves the 7-unit default from the
            // previous line in place.
            m_dMagnetismThreshold = c_dMagnetismThresholdInPixels;
            // Any exception from the measurement is swallowed and the default is kept. For
            // example, PointToScreen throws when the visual is not connected to a presentation
            // source.
            try
            {
                if (ManipulationManagers.Count() > 0)
                {
                    // Only the view of the first manipulation manager is measured.
                    var visual = ManipulationManagers.First().Key.ViewControl as FrameworkElement;
                    if (visual != null && visual.ActualWidth != 0)
                    {
                        // Maps the canvas's top edge, from (0,0) to (ActualWidth,0), into screen
                        // space. Its Euclidean screen length divided by ActualWidth gives screen
                        // pixels per canvas unit, even under rotation. Example: an 800-wide canvas
                        // spanning 1600 screen pixels gives a ratio of 2, so the threshold becomes
                        // 3.5 canvas units.
                        Point canvasZeroPixel = visual.PointToScreen(new Point(0, 0));
                        Point canvasOnePixelWidth = visual.PointToScreen(new Point(visual.ActualWidth, 0));
                        double initialLength = Math.Sqrt((canvasOnePixelWidth.X - canvasZeroPixel.X) * (canvasOnePixelWidth.X - canvasZeroPixel.X) + (canvasOnePixelWidth.Y - canvasZeroPixel.Y) * (canvasOnePixelWidth.Y - canvasZeroPixel.Y));
                        double dMostZoomedArea = initialLength / visual.ActualWidth;
                        if (dMostZoomedArea != 0)
                        {
                            m_dMagnetismThreshold = c_dMagnetismThresholdInPixels / dMostZoomedArea;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Captures the group size, opens a continuous change on each width and height property,
        /// and sets the content-impacting flags. It must be paired with
        /// StopManipulation(ResizeManipulationIntent), which clears those flags and ends the
        /// changes.
        /// </summary>
        public override void StartManipulation(ResizeManipulationIntent refResizeManipulationIntent)
        {
            base.StartManipulation(refResizeManipulationIntent);

            m_dResizeInitialWidth = InitialBoundingBox.Size.Width;
            m_dResizeInitialHeight = InitialBoundingBox.Size.Height;

            foreach (ManipulationInfos manipulationInfos in ManipulatedManipulationInfos)
            {
                // Each manipulated entry must implement IPositionManipulationInfos, because the
                // result of the as-cast is dereferenced directly. Null width or height properties
                // are skipped.
                DesignPropertyVM widthProperty = (manipulationInfos as IPositionManipulationInfos).WidthProperty;
                if (widthProperty != null)
                {
                    widthProperty.InitializeContinueousPropertyChange();
                    // For width, resizing per lower bound means the left edge moves (left,
                    // top-left or bottom-left handles); the height block below uses the top edge
                    // instead.
                    if (widthProperty is IContentImpactingSizeProperty)
                    {
                        (widthProperty as IContentImpactingSizeProperty).DontImpactContentSize = refResizeManipulationIntent.KeepContentUnchanged;
                        (widthProperty as IContentImpactingSizeProperty).IsResizingPerLowerBound = refResizeManipulationIntent.Direction == ResizeDirections.eTopLeft || refResizeManipulationIntent.Direction == ResizeDirections.eLeft || refResizeManipulationIntent.Direction == ResizeDirections.eBottomLeft;
                    }
                }

                DesignPropertyVM heightProperty = (manipulationInfos as IPositionManipulationInfos).HeightProperty;
                if (heightProperty != null)
                {
                    heightProperty.InitializeContinueousPropertyChange();
                    if (heightProperty is IContentImpactingSizeProperty)
                    {
                        (heightProperty as IContentImpactingSizeProperty).DontImpactContentSize = refResizeManipulationIntent.KeepContentUnchanged;
                        (heightProperty as IContentImpactingSizeProperty).IsResizingPerLowerBound = refResizeManipulationIntent.Direction == ResizeDirections.eTopLeft || refResizeManipulationIntent.Direction == ResizeDirections.eTop || refResizeManipulationIntent.Direction == ResizeDirections.eTopRight;
                    }
                }
            }
        }

        /// <summary>
        /// The rotation pivot is the center of the initial bounding box when several items are
        /// rotated, and the single item's own X and Y otherwise.
        /// </summary>
        public override void StartManipulation(RotateManipulationIntent refIntent)
        {
            base.StartManipulation(refIntent);

            if (ManipulatedManipulationInfos.Count() > 1)
            {
                m_ptRotationInitialCenter = new Point((InitialBoundingBox.Left + InitialBoundingBox.Right) / 2, (InitialBoundingBox.Top + InitialBoundingBox.Bottom) / 2);
            }
            else
            {
                IPositionManipulationInfos manipulationInfos = ManipulatedManipulationInfos.OfType<IPositionManipulationInfos>().FirstOrDefault();
                m_ptRotationInitialCenter = new Point(manipulationInfos.X, manipulationInfos.Y);
            }
        }

        /// <summary>
        /// Order of steps: detect a real drag, snap the offset, constrain it to one axis, move
        /// every item by the result, then expose the same translation as CurrentTransform before
        /// calling the base implementation.
        /// </summary>
        public override void ExecuteManipulationIntent(MoveManipulationIntent refMoveManipulationIntent)
        {
            Point ptCumulatedOffset = refMoveManipulationIntent.CumulatedOffset;
            // Once set, the flag stays true for the rest of the gesture, so dragging back to the
            // start point still snaps.
            if (ptCumulatedOffset.X != 0 || ptCumulatedOffset.Y != 0)
            {
                m_bHasEffectiveMouseMoveBeenDetected = true;   
            }
            
            if(m_bHasEffectiveMouseMoveBeenDetected)
            {
                ptCumulatedOffset = HandleMoveMagnetism(ptCumulatedOffset);
            }

            double dAxeCumulatedOffsetX = ptCumulatedOffset.X;
            double dAxeCumulatedOffsetY = ptCumulatedOffset.Y;

            // The axis constraint applies only when Shift is the sole modifier, and it runs after
            // snapping. Example: (12, -5) becomes (12, 0). On a tie, where |X| equals |Y|, X is
            // zeroed.
            if (Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Shift)
            {
                if (Math.Abs(dAxeCumulatedOffsetX) > Math.Abs(dAxeCumulatedOffsetY))
                {
                    dAxeCumulatedOffsetY = 0;
                }
                else
                {
                    dAxeCumulatedOffsetX = 0;
                }
            }

            // The offset is cumulative from the start of the manipulation and is added to each
            // item's X and Y. The ConfigureVisual override applies the result.
            foreach (IPositionManipulationInfos manipulationInfos in ManipulatedManipulationInfos.OfType<IPositionManipulationInfos>())
            {
                double dNewX = manipulationInfos.X + dAxeCumulatedOffsetX;
                double dNewY = manipulationInfos.Y + dAxeCumulatedOffsetY;

                ConfigureVisual(manipulationInfos, dNewX, dNewY, manipulationInfos.Orientation);
            }

            CurrentTransform = new TranslateTransform(dAxeCumulatedOffsetX, dAxeCumulatedOffsetY);

            base.ExecuteManipulationIntent(refMoveManipulationIntent);
        }

        /// <summary>
        /// Has two paths. Several items are scaled together as one group box; a single item is
        /// resized in its own rotated frame. With no items, or with one item whose manipulator
        /// forbids resizing, only the drag flag is updated.
        /// </summary>
        public override void ExecuteManipulationIntent(ResizeManipulationIntent refResizeManipulationIntent)
        {
            if (refResizeManipulationIntent.CumulatedOffset.X != 0 || refResizeManipulationIntent.CumulatedOffset.Y != 0)
            {
                m_bHasEffectiveMouseMoveBeenDetected = true;
            }

            if (ManipulatedManipulationInfos.Count() > 1)
            {
                Point ptCumulatedOffset = refResizeManipulationIntent.CumulatedOffset;

                // ClampValue receives the initial group size, that axis's offset and the handle
                // direction; true selects the width axis.
                ptCumulatedOffset.X = ClampValue(m_dResizeInitialWidth, ptCumulatedOffset.X, refResizeManipulationIntent.Direction, true);
                ptCumulatedOffset.Y = ClampValue(m_dResizeInitialHeight, ptCumulatedOffset.Y, refResizeManipulationIntent.Direction, false);

                // The group ratio is locked only for corner handles while Shift is the sole
                // modifier.
                bool bLockRatio = (refResizeManipulationIntent.Direction == ResizeDirections.eTopLeft || refResizeManipulationIntent.Direction == ResizeDirections.eTopRight || refResizeManipulationIntent.Direction == ResizeDirections.eBottomLeft || refResizeManipulationIntent.Direction == ResizeDirections.eBottomRight) && Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Shift;

                // The direction factor turns the raw screen offset into a signed change in width
                // and height for the dragged handle.
                Point ptFactor = ComputeWidthAndHeightOffsetFactorFromResizeDirection(refResizeManipulationIntent.Direction);

                double dWidthOffset = ptCumulatedOffset.X * ptFactor.X;
                double dHeightOffset = ptCumulatedOffset.Y * ptFactor.Y;

                double dNewAbsoluteWidth = m_dResizeInitialWidth + dWidthOffset;
                double dNewAbsoluteHeight = m_dResizeInitialHeight + dHeightOffset;

                // The lock keeps the larger of the two scale ratios and applies it to the other
                // dimension. Example: 200 × 100 dragged to 260 × 110 gives ratios 1.3 and 1.1, so
                // the height becomes 130 and the size 260 × 130.
                if (bLockRatio)
                {
                    double dCurrentRatioX = dNewAbsoluteWidth / InitialBoundingBox.Width;
                    double dCurrentRatioY = dNewAbsoluteHeight / InitialBoundingBox.Height;

                    if (dCurrentRatioX > dCurrentRatioY)
                    {
                        dNewAbsoluteHeight = InitialBoundingBox.Height * dCurrentRatioX;
                    }
                    else
                    {
                        dNewAbsoluteWidth = InitialBoundingBox.Width * dCurrentRatioY;
                    }
                }

                bool bHasWidthBeenForced = false;
                bool bHasHeightBeenForced = false;
                Size forcedSize = new Size(dNewAbsoluteWidth, dNewAbsoluteHeight);
                // Snapping waits until a non-zero offset has been seen during this gesture.
                if (m_bHasEffectiveMouseMoveBeenDetected)
                {
                    forcedSize = HandleResizeMagnetism(new Size(dNewAbsoluteWidth, dNewAbsoluteHeight), refResizeManipulationIntent.Direction, out bHasWidthBeenForced, out bHasHeightBeenForced);
                }

                dNewAbsoluteWidth = forcedSize.Width;
                dNewAbsoluteHeight = forcedSize.Height;

                // When snapping changed one dimension, the other is rebuilt from the initial
                // aspect ratio, with width taking precedence. Example: a 200 × 100 box whose width
                // snaps to 240 gets a height of 120.
                if (bLockRatio)
                {
                    if (bHasWidthBeenForced)
                    {
                        dNewAbsoluteHeight = dNewAbsoluteWidth * InitialBoundingBox.Height / InitialBoundingBox.Width;
                    }
                    else if (bHasHeightBeenForced)
                    {
                        dNewAbsoluteWidth = dNewAbsoluteHeight * InitialBoundingBox.Width / InitialBoundingBox.Height;
                    }
                }

                // Offsets are recomputed from the final sizes so that the center shift reflects
                // both ratio locking and snapping.
                dWidthOffset = dNewAbsoluteWidth - m_dResizeInitialWidth;
                dHeightOffset = dNewAbsoluteHeight - m_dResizeInitialHeight;

                Point ptCurrentVectoralCenter = new Point(InitialBoundingBox.X + InitialBoundingBox.Width / 2, InitialBoundingBox.Y + InitialBoundingBox.Height / 2);

                // When Alt is the sole modifier, ComputeCenterOffset returns zero, so the group
                // grows symmetrically about its center.
                Point ptCenterOffset = ComputeCenterOffset(refResizeManipulationIntent.Direction, 0, dWidthOffset, dHeightOffset, Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Alt);

                foreach (IPositionManipulationInfos manipulationInfos in ManipulatedManipulationInfos.OfType<IPositionManipulationInfos>())
                {
                    // A NaN coordinate is treated as 0 for the position arithmetic.
                    double dX = !double.IsNaN(manipulationInfos.X) ? manipulationInfos.X : 0;
                    double dY = !double.IsNaN(manipulationInfos.Y) ? manipulationInfos.Y : 0;

                    // Each item keeps its fractional place inside the group box, measured about
                    // the shifted center. Example: Left 100, width 200 and item X 150, with a
                    // right-edge drag to width 300 giving a center offset of 50: 300*0.25 + 200 -
                    // 150 + 50 = 175, which is 25% across a box that still starts at 100.
                    double dNewX = (dNewAbsoluteWidth * ((dX - InitialBoundingBox.Left) / m_dResizeInitialWidth)) + ptCurrentVectoralCenter.X - (dNewAbsoluteWidth / 2) + ptCenterOffset.X;

                    double dNewY = (dNewAbsoluteHeight * ((dY - InitialBoundingBox.Top) / m_dResizeInitialHeight)) + ptCurrentVectoralCenter.Y - (dNewAbsoluteHeight / 2) + ptCenterOffset.Y;

                    double widthOrigin = 0;
                    double heightOrigin = 0;

                    // Each item's size scales with the group: its share of the initial group width
                    // or height multiplied by the new group size.
                    double widthOffset = dNewAbsoluteWidth * (manipulationInfos.InitialBoundingBox.Width / (m_dResizeInitialWidth));
                    double heightOffset = dNewAbsoluteHeight * (manipulationInfos.InitialBoundingBox.Height / m_dResizeInitialHeight);

                    /*width and size on canvas*/
                    double angleOriginFactor = manipulationInfos.Orientation / 90;
                    // The fractional part of the orientation counted in quarter turns; zero means
                    // the item is axis-aligned.
                    double modulo = angleOriginFactor - Math.Truncate(angleOriginFactor);

                    if (modulo == 0)
                    {
                        int angle = (int)angleOriginFactor;
                        // At 0 or 180 degrees the item's width lies along screen X; otherwise the
                        // targets are swapped. A negative odd value such as -1 leaves a remainder
                        // of -1, so it also takes the swapped branch.
                        if (angle % 2 == 0)
                        {
                            widthOrigin = widthOffset;
                            heightOrigin = heightOffset;
                        }
                        else
                        {
                            widthOrigin = heightOffset;
                            heightOrigin = widthOffset;
                        }
                    }
                    else
                    {
                        // At other angles the item is scaled uniformly by the smaller of the two
                        // axis factors, applied to its own Width and Height. Example: an initial
                        // box of 50 × 100 scaled to 75 × 120 gives factors 1.5 and 1.2, so both
                        // dimensions are multiplied by 1.2.
                        double max = Math.Min(widthOffset / manipulationInfos.InitialBoundingBox.Width, heightOffset / manipulationInfos.InitialBoundingBox.Height);
                        widthOrigin = manipulationInfos.Width * max;
                        heightOrigin = manipulationInfos.Height * max;
                    }

                    ConfigureVisual(manipulationInfos, dNewX, dNewY, widthOrigin, heightOrigin, refResizeManipulationIntent.KeepContentUnchanged, refResizeManipulationIntent.Direction);
                }

                double dScaleX = dNewAbsoluteWidth / m_dResizeInitialWidth;
                double dScaleY = dNewAbsoluteHeight / m_dResizeInitialHeight;

                // Unless Alt is held, the scale origin moves from the box center by half the box
                // along the direction factor. For instance, if the factor's X is 1, the origin X
                // is center - W/2 = Left, which leaves the left edge fixed.
                double dCenterScaleXOffset = Keyboard.PrimaryDevice.Modifiers != ModifierKeys.Alt ? -ptFactor.X * InitialBoundingBox.Width / 2 : 0;
                double dCenterScaleYOffset = Keyboard.PrimaryDevice.Modifiers != ModifierKeys.Alt ? -ptFactor.Y * InitialBoundingBox.Height / 2 : 0;

                CurrentTransform = new ScaleTransform(dScaleX, dScaleY, (InitialBoundingBox.Left + InitialBoundingBox.Right) / 2 + dCenterScaleXOffset, (InitialBoundingBox.Top + InitialBoundingBox.Bottom) / 2 + dCenterScaleYOffset);
            }
            else if (ManipulatedManipulationInfos.Count() == 1 && ManipulatedManipulationInfos.First().Manipulator.IsResizeForbidden == false)
            {
                // Single-item path; the offset is worked in the item's local axes so that rotated
                // items resize along their own edges.
                Point ptCumulatedOffset = refResizeManipulationIntent.CumulatedOffset;

                IPositionManipulationInfos manipulationInfos = ManipulatedManipulationInfos.OfType<IPositionManipulationInfos>().FirstOrDefault();
                // In this path the intent's KeepRatio also locks the ratio, in addition to a
                // corner handle with Shift.
                bool bLockRatio = refResizeManipulationIntent.KeepRatio || ((refResizeManipulationIntent.Direction == ResizeDirections.eTopLeft || refResizeManipulationIntent.Direction == ResizeDirections.eTopRight || refResizeManipulationIntent.Direction == ResizeDirections.eBottomLeft || refResizeManipulationIntent.Direction == ResizeDirections.eBottomRight) && Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Shift);

                double dRotationAngle = manipulationInfos.Orientation * Math.PI / 180;

                // Rotates the screen offset by the negative of the orientation so that it lies
                // along the item's width and height. Example: at 90 degrees a drag of (0, 10)
                // becomes (10, 0), purely along the item's width.
                double dRotatedCumulatedOffsetX = ptCumulatedOffset.X * Math.Cos(dRotationAngle) + ptCumulatedOffset.Y * Math.Sin(dRotationAngle);
                double dRotatedCumulatedOffsetY = -ptCumulatedOffset.X * Math.Sin(dRotationAngle) + ptCumulatedOffset.Y * Math.Cos(dRotationAngle);

                // Clamped against the item's current Width and Height rather than a group size.
                dRotatedCumulatedOffsetX = ClampValue(manipulationInfos.Width, dRotatedCumulatedOffsetX, refResizeManipulationIntent.Direction, true);
                dRotatedCumulatedOffsetY = ClampValue(manipulationInfos.Height, dRotatedCumulatedOffsetY, refResizeManipulationIntent.Direction, false);

                Point ptFactor = ComputeWidthAndHeightOffsetFactorFromResizeDirection(refResizeManipulationIntent.Direction);

                double dWidthOffset = ptFactor.X * dRotatedCumulatedOffsetX;
                double dHeightOffset = ptFactor.Y * dRotatedCumulatedOffsetY;

                double dNewWidth = manipulationInfos.Width + dWidthOffset;
                double dNewHeight = manipulationInfos.Height + dHeightOffset;

                // Same larger-ratio rule as the group path, but relative to the item's current
                // Width and Height.
                if (bLockRatio)
                {
                    double dCurrentRatioX = dNewWidth / manipulationInfos.Width;
                    double dCurrentRatioY = dNewHeight / manipulationInfos.Height;

                    if (dCurrentRatioX > dCurrentRatioY)
                    {
                        dNewHeight = manipulationInfos.Height * dCurrentRatioX;
                    }
                    else
                    {
                        dNewWidth = manipulationInfos.Width * dCurrentRatioY;
                    }
                }

                double angleFactor = manipulationInfos.Orientation / 90;
                double rest = angleFactor - Math.Truncate(angleFactor);

                // Snapping happens only when the orientation is an exact multiple of 90 degrees,
                // where the item's edges line up with the screen axes; other angles skip
                // magnetism.
                if (rest == 0)
                {
                    // Normalizes quarter turns into the range 0 to 3. The C# remainder keeps the
                    // sign, so -1 becomes 3, which treats -90 degrees as 270.
                    int angle = ((int)angleFactor % 4);
                    if (angle < 0)
                    {
                        angle = 4 - Math.Abs(angle);
                    }
                    if (angle % 2 == 0)
                    {
                        // The targeted angle here is 0 or 180. The handle direction is turned into
                        // screen terms so that magnetism moves the edge that is actually dragged
                        // on screen.
                        int targetedAngle = (angle % 4) * 90;
                        double targetedWidth = dNewWidth;
                        double targetedHeight = dNewHeight;
                        bool bHasWidthBeenForced = false;
                        bool bHasHeightBeenForced = false;
                        Size forcedSize = new Size(targetedWidth, targetedHeight);
                        if (m_bHasEffectiveMouseMoveBeenDetected)
                        {
                            forcedSize = HandleResizeMagnetism(new Size(targetedWidth, targetedHeight), ComputeAbsoluteResizeDirectionFromAngle(targetedAngle, refResizeManipulationIntent.Direction), out bHasWidthBeenForced, out bHasHeightBeenForced);
                        }
                        dNewWidth = forcedSize.Width;
                        dNewHeight = forcedSize.Height;
                        if (bLockRatio)
                        {
                            if (bHasWidthBeenForced)
                            {
                                dNewHeight = dNewWidth * manipulationInfos.Height / manipulationInfos.Width;
                            }
                            else if (bHasHeightBeenForced)
                            {
                                dNewWidth = dNewHeight * manipulationInfos.Width / manipulationInfos.Height;
                            }
                        }
                    }
                    else if (angle % 2 == 1)
                    {
                        // At 90 or 270 degrees the item's width lies along screen Y, so width and
                        // height are swapped going in and swapped back afterwards. A forced screen
                        // width therefore means the item's height snapped, and the item's width is
                        // rebuilt from it.
                        int targetedAngle = (angle % 4) * 90;
                        double targetedWidth = dNewHeight;
                        double targetedHeight = dNewWidth;
                        bool bHasWidthBeenForced = false;
                        bool bHasHeightBeenForced = false;
                        Size forcedSize = HandleResizeMagnetism(new Size(targetedWidth, targetedHeight), ComputeAbsoluteResizeDirectionFromAngle(targetedAngle, refResizeManipulationIntent.Direction), out bHasWidthBeenForced, out bHasHeightBeenForced);
                        dNewWidth = forcedSize.Height;
                        dNewHeight = forcedSize.Width;
                        if (bLockRatio)
                        {
                            if (bHasWidthBeenForced)
                            {
                                dNewWidth = dNewHeight * manipulationInfos.Width / manipulationInfos.Height;
                            }
                            else if (bHasHeightBeenForced)
                            {
                                dNewHeight = dNewWidth * manipulationInfos.Height / manipulationInfos.Width;
                            }
                        }
                    }
                }

                // Offsets are taken from the final sizes so that the center shift includes
                // snapping.
                dWidthOffset = dNewWidth - manipulationInfos.Width;
                dHeightOffset = dNewHeight - manipulationInfos.Height;

                // ComputeCenterOffset works in the item's local frame. The following two lines
                // rotate that shift by the item's orientation, back into canvas coordinates,
                // before it is added to X and Y.
                Point ptCenterOffset = ComputeCenterOffset(refResizeManipulationIntent.Direction, dRotationAngle, dWidthOffset, dHeightOffset, Keyboard.PrimaryDevice.Modifiers == ModifierKeys.Alt);
                double dFinalCenterNonRotatedOffsetX = ptCenterOffset.X * Math.Cos(-dRotationAngle) + ptCenterOffset.Y * Math.Sin(-dRotationAngle);
                double dFinalCenterNonRotatedOffsetY = -ptCenterOffset.X * Math.Sin(-dRotationAngle) + ptCenterOffset.Y * Math.Cos(-dRotationAngle);

                ConfigureVisual(manipulationInfos, manipulationInfos.X + dFinalCenterNonRotatedOffsetX, manipulationInfos.Y + dFinalCenterNonRotatedOffsetY, dNewWidth, dNewHeight, refResizeManipulationIntent.KeepContentUnchanged, refResizeManipulationIntent.Direction);
            }
        }

        /// <summary>
        /// For several items, the angle is measured around the pivot, each item's position is
        /// rotated around it, and each orientation grows by the same angle. For a single item, only
        /// the orientation changes.
        /// </summary>
        public override void ExecuteManipulationIntent(RotateManipulationIntent refRotateManipulationIntent)
        {
            if (ManipulatedManipulationInfos.Count() > 1)
            {
                double dRotationAngle = ComputeRotationAngle(refRotateManipulationIntent);

                // Truncation toward zero snaps the delta to 15-degree steps: 37 becomes 30 and -37
                // becomes -30. This reads LeftShift directly, so other held modifiers do not
                // prevent the snap.
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    dRotationAngle = ((int)(dRotationAngle / 15)) * 15;
                }

                RotateTransform rotateTransform = new RotateTransform(dRotationAngle, m_ptRotationInitialCenter.X, m_ptRotationInitialCenter.Y);

                foreach (IPositionManipulationInfos manipulationInfos in ManipulatedManipulationInfos.OfType<IPositionManipulationInfos>())
                {
                    double dX = !double.IsNaN(manipulationInfos.X) ? manipulationInfos.X : 0;
                    double dY = !double.IsNaN(manipulationInfos.Y) ? manipulationInfos.Y : 0;

                    Point ptRotatedPosition = rotateTransform.Transform(new Point(dX, dY));

                    double dNewX = ptRotatedPosition.X;
                    double dNewY = ptRotatedPosition.Y;

                    ConfigureVisual(manipulationInfos, dNewX, dNewY, manipulationInfos.Orientation + dRotationAngle);
                }

                // The preview rotation uses the initial box center, which for several items is
                // also the pivot set at start.
                CurrentTransform = new RotateTransform(dRotationAngle, (InitialBoundingBox.Left + InitialBoundingBox.Right) / 2, (InitialBoundingBox.Top + InitialBoundingBox.Bottom) / 2);
            }
            else if (ManipulatedManipulationInfos.Count() == 1)
            {
                double dRotationAngle = ComputeRotationAngle(refRotateManipulationIntent);

                IPositionManipulationInfos manipulationInfos = ManipulatedManipulationInfos.OfType<IPositionManipulationInfos>().FirstOrDefault();
                double dNewOrientation = manipulationInfos.Orientation + dRotationAngle;

                // Here the resulting orientation is snapped rather than the delta. Example: 10 +
                // 38 = 48 snaps to 45.
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    dNewOrientation = ((int)(dNewOrientation / 15)) * 15;
                }

                ConfigureVisual(manipulationInfos, manipulationInfos.X, manipulationInfos.Y, dNewOrientation);
            }
        }

        /// <summary>
        /// Calls the base implementation first, then clears the content-impacting flags before
        /// closing each continuous property change, mirroring the resize start.
        /// </summary>
        public override void StopManipulation(ResizeManipulationIntent refResizeManipulationIntent)
        {
            base.StopManipulation(refResizeManipulationIntent);

            foreach (ManipulationInfos manipulationInfos in ManipulatedManipulationInfos)
            {
                DesignPropertyVM widthProperty = (manipulationInfos as IPositionManipulationInfos).WidthProperty;
                if (widthProperty != null)
                {
                    if (widthProperty is IContentImpactingSizeProperty)
                    {
                        (widthProperty as IContentImpactingSizeProperty).DontImpactContentSize = false;
                        (widthProperty as IContentImpactingSizeProperty).IsResizingPerLowerBound = false;
                    }

                    widthProperty.EndContinueousPropertyChange();
                }

                DesignPropertyVM heightProperty = (manipulationInfos as IPositionManipulationInfos).HeightProperty;
                if (heightProperty != null)
                {
                    if (heightProperty is IContentImpactingSizeProperty)
                    {
                        (heightProperty as IContentImpactingSizeProperty).DontImpactContentSize = false;
                        (heightProperty as IContentImpactingSizeProperty).IsResizingPerLowerBound = false;
                    }

                    heightProperty.EndContinueousPropertyChange();
                }
            }
        }

        /// <summary>
        /// Turns a handle direction by quarter turns. It treats ResizeDirections as eight
        /// consecutive values, where a quarter turn is two steps wrapping modulo 8. Example: value
        /// 7 at 90 degrees becomes (7+2)%8 = 1. Only exactly 0, 90, 180 or 270 is accepted and
        /// anything else throws; the callers here pass (angle % 4) * 90.
        /// </summary>
        protected ResizeDirections ComputeAbsoluteResizeDirectionFromAngle(double dAngle, ResizeDirections eRelativeResizeDirection)
        {
            if (dAngle == 0)
            {
                return eRelativeResizeDirection;
            }
            else if (dAngle == 90)
            {
                return (ResizeDirections)(((int)eRelativeResizeDirection + 2) % 8);
            }
            else if (dAngle == 180)
            {
                return (ResizeDirections)(((int)eRelativeResizeDirection + 4) % 8);
            }
            else if (dAngle == 270)
            {
                return (ResizeDirections)(((int)eRelativeResizeDirection + 6) % 8);
            }
            else
            {
                throw new Exception("Invalid parameter : dAngle should be 0, 90, 180 or 270");
            }
        }

        /// <summary>
        /// Returns how far the center must move so that the edge opposite the dragged handle stays
        /// put: half of each size change, toward the dragged side. Example: eTopLeft growing by 20
        /// × 10 returns (-10, -5). When bInhibateCenterMove is true it returns zero, and an
        /// unrecognised direction throws.
        /// </summary>
        protected virtual Point ComputeCenterOffset(ResizeDirections eResizeDirections, double dAngleRad, double dOffsetX, double dOffsetY, bool bInhibateCenterMove)
        {
            if (!bInhibateCenterMove)
            {
                if (eResizeDirections == ResizeDirections.eTopLeft)
                {
                    return new Point(-dOffsetX / 2, -dOffsetY / 2);
                }
                else if (eResizeDirections == ResizeDirections.eTop)
                {
                    return new Point(0, -dOffsetY / 2);
                }
                else if (eResizeDirections == ResizeDirections.eTopRight)
                {
                    return new Point(dOffsetX / 2, -dOffsetY / 2);
                }
                else if (eResizeDirections == ResizeDirections.eRight)
                {
                    return new Point(dOffsetX / 2, 0);
                }
                else if (eResizeDirections == ResizeDirections.eBottomRight)
                {
                    return new Point(dOffsetX / 2, dOffsetY / 2);
                }
                else if (eResizeDirections == ResizeDirections.eBottom)
                {
                    return new Point(0, dOffsetY / 2);
                }
                else if (eResizeDirections == ResizeDirections.eBottomLeft)
                {
                    return new Point(-dOffsetX / 2, dOffsetY / 2);
                }
                else if (eResizeDirections == ResizeDirections.eLeft)
                {
                    return new Point(-dOffsetX / 2, 0);
                }
                else
                {
                    throw new Exception();
                }
            }

            return new Point();
        }

        /// <summary>
        /// Returns degrees. Without a preset cumulative angle, it is the signed angle from the
        /// pivot-to-start vector to the pivot-to-current vector, which Vector.AngleBetween gives in
        /// the range -180 to 180. Otherwise the preset value is returned, as keyboard shortcuts
        /// supply. It depends on the pivot having been set at start.
        /// </summary>
        protected double ComputeRotationAngle(RotateManipulationIntent refRotateManipulationIntent)
        {
            if (refRotateManipulationIntent.CumulatedAngleOffset == null)
            {
                Point ptStart = refRotateManipulationIntent.StartRotationPosition;
                Point ptCurrent = refRotateManipulationIntent.CurrentRotationPosition;
                Vector v1 = new Vector(ptStart.X - m_ptRotationInitialCenter.X, refRotateManipulationIntent.StartRotationPosition.Y - m_ptRotationInitialCenter.Y);
                Vector v2 = new Vector(ptCurrent.X - m_ptRotationInitialCenter.X, refRotateManipulationIntent.CurrentRotationPosition.Y - m_ptRotationInitialCenter.Y);

                return Vector.AngleBetween(v1, v2);
            }
            else
            {
                return refRotateManipulationIntent.CumulatedAngleOffset.Value;
            }
        }

        /// <summary>
        /// Hook that applies a new position and size during a resize. The base version does
        /// nothing, so a derived processor must override it for items to change.
        /// </summary>
        protected virtual void ConfigureVisual(IPositionManipulationInfos refManipulationInfos, double dX, double dY, double dWidth, double dHeight, bool bKeepContentUnchanged, ResizeDirections eResizeDirection)
        {

        }

        /// <summary>
        /// Hook that applies a new position and orientation during moves and rotations; the base
        /// version does nothing.
        /// </summary>
        protected virtual void ConfigureVisual(IPositionManipulationInfos refManipulationInfos, double dX, double dY, double dOrientation)
        {

        }

        /// <summary>
        /// Returns true when the key was handled. When Control is the sole modifier, only Left and
        /// Right are handled. Every shortcut runs a complete start, execute and stop cycle through
        /// the general IManipulationIntent entry points.
        /// </summary>
        public override bool HandleKeyShortcut(Key refKey, ModifierKeys refModifier)
        {
            if(refModifier == ModifierKeys.Control)
            {
                if(refKey == Key.Left || refKey == Key.Right)
                {
                    RotateManipulationIntent refIntent = new RotateManipulationIntent();
                    // A preset angle of -1 or +1 degree makes ComputeRotationAngle skip the mouse
                    // geometry.
                    refIntent.CumulatedAngleOffset =(refKey == Key.Left) ? -1 : 1;
                    
                    StartManipulation((IManipulationIntent)refIntent);
                    ExecuteManipulationIntent((IManipulationIntent)refIntent);
                    StopManipulation((IManipulationIntent)refIntent);
                    return true;
                }
                return false;
            }
            // Any modifier combination other than Control alone reaches this branch, but only
            // Shift alone gives the 10-unit step; for example, Ctrl+Shift moves by 1.
            if (refKey == Key.Right || refKey == Key.Left || refKey == Key.Down || refKey == Key.Up)
            {
                double dMoveX = 0;
                double dMoveY = 0;
                int iSpeed;
                if (refModifier == ModifierKeys.Shift)
                {
                    iSpeed = c_dShiftStep;
                }
                else
                {
                    iSpeed = c_dDefaultStep;
                }

                if (refKey == Key.Right)
                {
                    dMoveX = iSpeed;
                }
                else if (refKey == Key.Left)
                {
                    dMoveX = -iSpeed;
                }
                else if (refKey == Key.Down)
                {
                    dMoveY = iSpeed;
                }
                else if (refKey == Key.Up)
                {
                    dMoveY = -iSpeed;
                }

                MoveManipulationIntent moveIntent = new MoveManipulationIntent();
                moveIntent.CumulatedOffset = new Point(dMoveX, dMoveY);

                // Suspends move snapping during the nudge, so a 1-unit step near a guide is not
                // pulled onto it. The flag is cleared again after the cycle.
                m_bIsMagnetismTemporaryDisabled = true;
                StartManipulation((IManipulationIntent)moveIntent);
                ExecuteManipulationIntent((IManipulationIntent)moveIntent);
                StopManipulation((IManipulationIntent)moveIntent);
                m_bIsMagnetismTemporaryDisabled = false;

                return true;
            }
            return false;
        }
    }
}
