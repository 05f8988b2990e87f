/*
 * Turns touch movement on an element into a Surface drag-and-drop once the touch moves outward
 * from the element's center, and builds the ghost cursor shown during that drag. OnInputDeviceMove
 * checks each device against an origin point held in m_dicOriginPoints. It measures angle and
 * radius around the element's center, then either stops tracking the device or calls BeginDrag.
 * BeginDragOverride picks the dragged data, wraps it in a styled ContentControl, starts
 * SurfaceDragDrop with every touch captured inside the element, and can recenter the cursor on the
 * touches.
 */
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Input;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    public class IFWCircularDragBehavior : SellaNex.Behaviors.IFWAbstractSurfaceDragBehavior<FrameworkElement>
    {
        #region Dependency properties

        /// <summary>
        /// Defaults to null, which BeginDragOverride reads as "drag the associated element itself".
        /// </summary>
        public static readonly DependencyProperty DraggedDataProperty = DependencyProperty.Register("DraggedData", typeof(object), typeof(SellaNex.Assets.Collections.CollectionViewControls.Controls.IFWCircularDragBehavior), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Gets or sets the data that is being dragged.
        /// You may need to change the template of the visual in order for this to work.
        /// </summary>
        public Object DraggedData
        {
            get { return GetValue(DraggedDataProperty); }
            set { SetValue(DraggedDataProperty, value); }
        }

        public static readonly DependencyProperty IsGhostCenteredOnTouchesProperty = DependencyProperty.Register("IsGhostCenteredOnTouches", typeof(bool), typeof(SellaNex.Assets.Collections.CollectionViewControls.Controls.IFWCircularDragBehavior), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// If True and a center can be found (a captured inputDevice), the Ghost drag cursor is centered on the mean position of all the devices
        /// </summary>
        public bool IsGhostCenteredOnTouches
        {
            get { return (bool)GetValue(IsGhostCenteredOnTouchesProperty); }
            set { SetValue(IsGhostCenteredOnTouchesProperty, value); }
        }

        #endregion

        protected override SurfaceDragCursor BeginDragOverride(InputEventArgs e)
        {
            InputDevice inputDevice = e.Device;

            //the DraggedData default is the associated object
            Object draggedData = DraggedData;
            // With no DraggedData set, the element is both what is dragged and the drop data.
            if (draggedData == null)
            {
                draggedData = AssociatedObject;
            }

            Object cursorContent = draggedData;

            //try to capture the dragged element
            if (draggedData is FrameworkElement)
            {
                FrameworkElement elem = draggedData as FrameworkElement;
                // Only a loaded element is painted through a VisualBrush into a uniformly
                // stretched Rectangle; other data, or an unloaded element, becomes the cursor
                // content as is.
                if (elem.IsLoaded)
                {
                    VisualBrush vb = new VisualBrush(elem);
                    vb.Stretch = Stretch.Uniform;
                    cursorContent = new Rectangle() { Fill = vb };
                }
            }

            //generate the Ghost Drag Cursor
            var dragCursor = new ContentControl()
            {
                Content = cursorContent,
                Style = DragCursorStyle,
            };

            //Start the drag
            List<InputDevice> fullInputDevices = new List<InputDevice>();
            fullInputDevices.Add(inputDevice);
            // The triggering device is listed first and skipped here so it appears once; every
            // other touch captured within the element joins the drag.
            foreach (var item in AssociatedObject.TouchesCapturedWithin)
            {
                if (item != inputDevice)
                    fullInputDevices.Add(item);
            }

            SurfaceDragCursor surfaceDragCursor = SurfaceDragDrop.BeginDragDrop(AssociatedObject, //the element to drag
                                                                          AssociatedObject, //source for the event
                                                                          dragCursor, //drag cursor
                                                                          draggedData, //drag droped data
                                                                          fullInputDevices, //the input devices to capture
                                                                          DragDropEffects.Move); //caller accepted drag effects

            //recalculate the barycenter of the captured devices to center the dragging Ghost correctly
            if (IsGhostCenteredOnTouches)
            {
                // The cursor's parent is read as a ScatterViewItem and its Center set to the
                // touches' mean position; a cursor with no parent is left where it is.
                if (dragCursor != null && dragCursor.Parent != null)
                {
                    ScatterViewItem si = (dragCursor.Parent as ScatterViewItem);
                    si.Center = CalculateBarycenter(fullInputDevices);
                }
            }

            return surfaceDragCursor;
        }

        /// <summary>
        /// Averages device positions relative to the enclosing Window: touches at (100,200) and
        /// (300,400) give (200,300). Returns (0,0) with no Window ancestor, no devices, or as soon
        /// as any GetPosition throws.
        /// </summary>
        protected Point CalculateBarycenter(IEnumerable<InputDevice> devices)
        {
            Point barycenter = new System.Windows.Point();
            int count = 0;

            Window win = GetParentElement<Window>(AssociatedObject);
            if (win != null)
            {
                foreach (InputDevice item in devices)
                {
                    try
                    {
                        barycenter.X += item.GetPosition(win).X;
                        barycenter.Y += item.GetPosition(win).Y;
                        count++;
                    }
                    catch (Exception)
                    {
                        return new Point();
                    }
                }
                if (count == 0)
                    return new Point();

                barycenter.X /= count;
                barycenter.Y /= count;
            }

            return barycenter;
        }

        /// <summary>
        /// Starts at the element itself, so an element that already is a T is returned; gives null
        /// when the tree root is passed without a match.
        /// </summary>
        private T GetParentElement<T>(DependencyObject element) where T : DependencyObject
        {
            DependencyObject parentElement = element;
            while (parentElement != null && !(parentElement is T))
            {
                parentElement = VisualTreeHelper.GetParent(parentElement);
            }

            return parentElement as T;
        }

        /// <summary>
        /// For a tracked, captured device, decides whether the move is an outward pull that starts
        /// a drag, a sideways move that ends tracking, or neither, in which case the origin is kept
        /// for later moves.
        /// </summary>
        protected override void OnInputDeviceMove(InputEventArgs e)
        {
            var device = e.Device;
            var captured = device.GetCaptured() as DependencyObject;
            Point originPoint;

            //It's not the surface that dispatch this message cause this surfce have captured the input device 
            //before the drag starting
            if (m_dicOriginPoints.TryGetValue(e.Device, out originPoint) && captured != null)
            {
                try
                {
                    Point p = device.GetPosition(AssociatedObject);

                    double angleOrigin = CalculateAngle(originPoint);
                    double anglePoint = CalculateAngle(p);

                    double distanceOrigin = CalculateDistanceFromCenter(originPoint);
                    double distancePoint = CalculateDistanceFromCenter(p);

                    // Angle change in radians times origin radius approximates the arc moved
                    // around the center; an origin 80 from center turning 0.25 rad gives 20,
                    // compared with the captured element's threshold.
                    bool bWrongDirection = Math.Abs(angleOrigin - anglePoint) * distanceOrigin >= SellaNex.Controls.Common.IFWCaptureThief.GetParentStealCaptureWrongDirectionThreshold(captured);
                    // An origin radius of 80 and a current radius of 110 give 30 of outward
                    // progress, which must reach the captured element's radius threshold.
                    bool bProgressInRadius = !bWrongDirection && (distancePoint - distanceOrigin >= SellaNex.Controls.Common.IFWCaptureThief.GetParentStealCaptureRadiusThreshold(captured));

                    if (bProgressInRadius)
                    {
                        FrameworkElement elem = Microsoft.Surface.Presentation.Input.TouchExtensions.GetCaptured(e.Device) as FrameworkElement;
                        // When UseChildCaptureThiefProperties is set, the captured child can veto
                        // the drag through its allows-parent-to-steal flag.
                        if (elem != null && UseChildCaptureThiefProperties)
                        {
                            if (!SellaNex.Controls.Common.IFWCaptureThief.GetAllowsParentToStealCapture(elem))
                            {
                                bProgressInRadius = false;
                            }
                            else
                            {
                                // bProgressInRadius is true here, so the origin entry is also
                                // removed below while the drag begins.
                                bWrongDirection = bProgressInRadius;// it overrides the default parameter
                            }
                        }
                    }

                    // With its origin removed, the TryGetValue above fails on later moves, so this
                    // device is no longer checked.
                    if (bWrongDirection)
                    {
                        m_dicOriginPoints.Remove(e.Device);
                    }
                    if (bProgressInRadius)
                    {
                        BeginDrag(e);
                        e.Handled = true;
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading positions or thresholds ends tracking for this
                    // device.
                    m_dicOriginPoints.Remove(e.Device);
                }
            }
        }
        /// <summary>
        /// Polar angle in radians of a point around the element's center, with Y flipped to point
        /// up; on a 200x200 element, (200,100) gives 0 and (100,0) gives π/2.
        /// </summary>
        protected double CalculateAngle(Point position)
        {
            if (AssociatedObject != null)
            {
                Point vector = new Point(position.X - AssociatedObject.ActualWidth / 2, AssociatedObject.ActualHeight / 2 - position.Y);
                return Math.Atan2(vector.Y, vector.X);
            }

            return 0;
        }
        /// <summary>
        /// Distance from the point to the element's center; on a 200x200 element, (100,0) gives
        /// 100. Returns 0 with no associated element.
        /// </summary>
        protected double CalculateDistanceFromCenter(Point position)
        {
            if (AssociatedObject != null)
            {
                Point vector1 = new Point(position.X, position.Y);
                Point vector2 = new Point(AssociatedObject.ActualWidth / 2, AssociatedObject.ActualHeight / 2);
                return (vector1 - vector2).Length;
            }

            return 0;
        }
    }
}
