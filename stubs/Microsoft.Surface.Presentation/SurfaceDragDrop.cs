// Stands in for the drag-and-drop events of Microsoft.Surface.Presentation (Microsoft Surface SDK
// 2.0): SurfaceDragDrop with its routed events and handlers, the cursor that a drag moves, and the
// arguments that the events carry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Surface.Presentation
{
    /// <summary>
    /// A drag in progress: its data, the element it started from, the visual that follows the
    /// contact, and the target it is over.
    /// </summary>
    public class SurfaceDragCursor
    {
        public SurfaceDragCursor(FrameworkElement dragSource, FrameworkElement visual, object data, InputDevice device, DragDropEffects allowedEffects)
        {
            DragSource = dragSource;
            Visual = visual;
            Data = data;
            Device = device;
            AllowedEffects = allowedEffects;
        }

        public FrameworkElement DragSource { get; private set; }
        public FrameworkElement Visual { get; private set; }
        public object Data { get; private set; }
        public InputDevice Device { get; private set; }
        public DragDropEffects AllowedEffects { get; private set; }
        public DragDropEffects Effects { get; set; }
        public IInputElement CurrentTarget { get; set; }
        public bool IsCanceled { get; set; }

        /// <summary>
        /// Position of the contact that moves the cursor, relative to relativeTo.
        /// </summary>
        public Point GetPosition(IInputElement relativeTo)
        {
            return Input.InputDeviceExtensions.GetPosition(Device, relativeTo);
        }

        /// <summary>
        /// Orientation of the contact that moves the cursor, in degrees, relative to relativeTo.
        /// </summary>
        public double GetOrientation(IInputElement relativeTo)
        {
            return Input.TouchExtensions.GetOrientation(Device, relativeTo);
        }
    }

    public class SurfaceDragDropEventArgs : RoutedEventArgs
    {
        public SurfaceDragDropEventArgs(RoutedEvent routedEvent, SurfaceDragCursor cursor)
            : base(routedEvent)
        {
            Cursor = cursor;
        }

        public SurfaceDragCursor Cursor { get; private set; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((EventHandler<SurfaceDragDropEventArgs>)genericHandler)(genericTarget, this);
        }
    }

    /// <summary>
    /// Asks the element under the cursor which element takes the drop: ProposedTarget, unless
    /// UseDefault leaves the choice to the hit element itself.
    /// </summary>
    public class QueryTargetEventArgs : SurfaceDragDropEventArgs
    {
        public QueryTargetEventArgs(RoutedEvent routedEvent, SurfaceDragCursor cursor)
            : base(routedEvent, cursor)
        {
            UseDefault = true;
        }

        public IInputElement ProposedTarget { get; set; }
        public bool UseDefault { get; set; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((EventHandler<QueryTargetEventArgs>)genericHandler)(genericTarget, this);
        }
    }

    /// <summary>
    /// Raised on the drag source once the drop is done.
    /// </summary>
    public class SurfaceDragCompletedEventArgs : SurfaceDragDropEventArgs
    {
        public SurfaceDragCompletedEventArgs(RoutedEvent routedEvent, SurfaceDragCursor cursor)
            : base(routedEvent, cursor)
        {
        }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((EventHandler<SurfaceDragCompletedEventArgs>)genericHandler)(genericTarget, this);
        }
    }

    public static class SurfaceDragDrop
    {
        public static readonly RoutedEvent DragCompletedEvent = EventManager.RegisterRoutedEvent("DragCompleted", RoutingStrategy.Bubble, typeof(EventHandler<SurfaceDragCompletedEventArgs>), typeof(SurfaceDragDrop));
        public static readonly RoutedEvent DragCanceledEvent = EventManager.RegisterRoutedEvent("DragCanceled", RoutingStrategy.Bubble, typeof(EventHandler<SurfaceDragDropEventArgs>), typeof(SurfaceDragDrop));

        /// <summary>
        /// Drags data from dragSource through the platform drag and drop, which runs until the drop
        /// (the contacts themselves are not tracked: no cursor visual is shown). Then raises
        /// DragCompleted, or DragCanceled when nothing took the drop, on dragSource.
        /// </summary>
        public static SurfaceDragCursor BeginDragDrop(FrameworkElement dragSource, FrameworkElement draggedElement, FrameworkElement cursorVisual, object data, IEnumerable<InputDevice> devices, DragDropEffects allowedEffects)
        {
            // Only the first device is kept, and it is null when devices is empty. Nothing here
            // moves the cursor visual with that device, while in the Surface SDK the visual
            // follows the contacts.
            SurfaceDragCursor cursor = new SurfaceDragCursor(dragSource, cursorVisual, data, devices.FirstOrDefault(), allowedEffects);

            // DoDragDrop blocks until the drop ends, so this method returns only after
            // DragCompleted or DragCanceled has been raised. In the Surface SDK, BeginDragDrop
            // returns as soon as the drag starts.
            cursor.Effects = DragDrop.DoDragDrop(draggedElement, data, allowedEffects);
            // The platform gives None both when the user cancels and when no target accepts, so
            // both count as canceled here. CurrentTarget is never set by this stub and stays null.
            cursor.IsCanceled = cursor.Effects == DragDropEffects.None;

            if (cursor.IsCanceled)
                dragSource.RaiseEvent(new SurfaceDragDropEventArgs(DragCanceledEvent, cursor));
            else
                dragSource.RaiseEvent(new SurfaceDragCompletedEventArgs(DragCompletedEvent, cursor));
            return cursor;
        }

        public static void AddDragCompletedHandler(DependencyObject element, EventHandler<SurfaceDragCompletedEventArgs> handler)
        {
            AddHandler(element, DragCompletedEvent, handler);
        }

        public static void RemoveDragCompletedHandler(DependencyObject element, EventHandler<SurfaceDragCompletedEventArgs> handler)
        {
            RemoveHandler(element, DragCompletedEvent, handler);
        }

        public static void AddDragCanceledHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler)
        {
            AddHandler(element, DragCanceledEvent, handler);
        }

        public static void RemoveDragCanceledHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler)
        {
            RemoveHandler(element, DragCanceledEvent, handler);
        }

        /// <summary>
        /// These five events are registered so that handlers can be attached, but this stub never
        /// raises them. The Surface SDK raises them on the targets as the cursor moves and drops.
        /// </summary>
        public static readonly RoutedEvent DragEnterEvent = EventManager.RegisterRoutedEvent("DragEnter", RoutingStrategy.Bubble, typeof(EventHandler<SurfaceDragDropEventArgs>), typeof(SurfaceDragDrop));
        public static readonly RoutedEvent DragLeaveEvent = EventManager.RegisterRoutedEvent("DragLeave", RoutingStrategy.Bubble, typeof(EventHandler<SurfaceDragDropEventArgs>), typeof(SurfaceDragDrop));
        public static readonly RoutedEvent DragOverEvent = EventManager.RegisterRoutedEvent("DragOver", RoutingStrategy.Bubble, typeof(EventHandler<SurfaceDragDropEventArgs>), typeof(SurfaceDragDrop));
        public static readonly RoutedEvent DropEvent = EventManager.RegisterRoutedEvent("Drop", RoutingStrategy.Bubble, typeof(EventHandler<SurfaceDragDropEventArgs>), typeof(SurfaceDragDrop));
        public static readonly RoutedEvent QueryTargetEvent = EventManager.RegisterRoutedEvent("QueryTarget", RoutingStrategy.Bubble, typeof(EventHandler<QueryTargetEventArgs>), typeof(SurfaceDragDrop));

        public static void AddDragEnterHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler)
        {
            AddHandler(element, DragEnterEvent, handler);
        }

        public static void RemoveDragEnterHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler)
        {
            RemoveHandler(element, DragEnterEvent, handler);
        }

        public static void AddDragLeaveHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler)
        {
            AddHandler(element, DragLeaveEvent, handler);
        }

        public static void RemoveDragLeaveHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler)
        {
            RemoveHandler(element, DragLeaveEvent, handler);
        }

        public static void AddDragOverHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler)
        {
            AddHandler(element, DragOverEvent, handler);
        }

        public static void RemoveDragOverHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler)
        {
            RemoveHandler(element, DragOverEvent, handler);
        }

        public static void AddDropHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler)
        {
            AddHandler(element, DropEvent, handler);
        }

        public static void RemoveDropHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler)
        {
            RemoveHandler(element, DropEvent, handler);
        }

        public static void AddQueryTargetHandler(DependencyObject element, EventHandler<QueryTargetEventArgs> handler)
        {
            AddHandler(element, QueryTargetEvent, handler);
        }

        public static void RemoveQueryTargetHandler(DependencyObject element, EventHandler<QueryTargetEventArgs> handler)
        {
            RemoveHandler(element, QueryTargetEvent, handler);
        }

        private static void AddHandler(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            UIElement uiElement = element as UIElement;
            if (uiElement != null)
            {
                uiElement.AddHandler(routedEvent, handler);
                return;
            }
            ContentElement contentElement = element as ContentElement;
            if (contentElement != null)
                contentElement.AddHandler(routedEvent, handler);
        }

        private static void RemoveHandler(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            UIElement uiElement = element as UIElement;
            if (uiElement != null)
            {
                uiElement.RemoveHandler(routedEvent, handler);
                return;
            }
            ContentElement contentElement = element as ContentElement;
            if (contentElement != null)
                contentElement.RemoveHandler(routedEvent, handler);
        }
    }
}
