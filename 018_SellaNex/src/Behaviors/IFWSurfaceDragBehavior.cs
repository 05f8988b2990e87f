using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Input;

namespace SellaNex.Behaviors
{
    /// <summary>
    /// Surface drag source for any element: the ghost cursor pictures the dragged element (or
    /// templates the dragged data through DragCursorStyle) and all the devices captured within the
    /// element move it.
    /// </summary>
    public class IFWSurfaceDragBehavior : IFWAbstractSurfaceDragBehavior<FrameworkElement>
    {
        #region Public properties

        public static readonly DependencyProperty DraggedDataProperty = DependencyProperty.Register(
            "DraggedData", typeof(object), typeof(IFWSurfaceDragBehavior), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The data that is dragged; the element itself when null.
        /// </summary>
        public object DraggedData
        {
            get { return GetValue(DraggedDataProperty); }
            set { SetValue(DraggedDataProperty, value); }
        }

        public static readonly DependencyProperty IsGhostCenteredOnTouchesProperty = DependencyProperty.Register(
            "IsGhostCenteredOnTouches", typeof(bool), typeof(IFWSurfaceDragBehavior), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// If true, the ghost is centered on the mean position of the devices that drag it.
        /// </summary>
        public bool IsGhostCenteredOnTouches
        {
            get { return (bool)GetValue(IsGhostCenteredOnTouchesProperty); }
            set { SetValue(IsGhostCenteredOnTouchesProperty, value); }
        }

        #endregion

        protected override SurfaceDragCursor BeginDragOverride(InputEventArgs e)
        {
            object draggedData = DraggedData ?? AssociatedObject;

            // A loaded element is pictured through a VisualBrush, so it is not reparented.
            object cursorContent = draggedData;
            FrameworkElement elem = draggedData as FrameworkElement;
            if (elem != null && elem.IsLoaded)
            {
                cursorContent = new Rectangle() { Fill = new VisualBrush(elem) { Stretch = Stretch.Uniform }, Width = elem.ActualWidth, Height = elem.ActualHeight };
            }

            var dragCursor = new ContentControl()
            {
                Content = cursorContent,
                Style = DragCursorStyle,
            };

            // The triggering device first, then the others captured within the element once each.
            List<InputDevice> lstDevices = new List<InputDevice>();
            lstDevices.Add(e.Device);
            lstDevices.AddRange(AssociatedObject.TouchesCapturedWithin.Where(item => item != e.Device));

            SurfaceDragCursor refCursor = SurfaceDragDrop.BeginDragDrop(AssociatedObject, AssociatedObject, dragCursor, draggedData, lstDevices, DragDropEffects.Move);

            if (refCursor != null && IsGhostCenteredOnTouches)
            {
                ScatterViewItem refGhostItem = dragCursor.Parent as ScatterViewItem;
                Window refWindow = Window.GetWindow(AssociatedObject);
                if (refGhostItem != null && refWindow != null)
                {
                    refGhostItem.Center = new Point(lstDevices.Average(item => item.GetPosition(refWindow).X), lstDevices.Average(item => item.GetPosition(refWindow).Y));
                }
            }

            return refCursor;
        }
    }
}
