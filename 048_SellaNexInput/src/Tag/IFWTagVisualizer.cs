/*
 * Shows a visualization for each touch device that is recognized as a tag, and keeps it until the
 * device loses capture. On a preview touch-down, it scans Definitions in order and builds a
 * visualization from the first definition that matches. It then captures the device, records the
 * pair in the device map and inserts the visualization into the template's host. Later touch
 * events on a tracked device look it up in that map and mark the event handled; moves reposition
 * the visualization. Losing capture removes it from the map and the host. Each change raises a
 * tunnel preview event followed by a bubble event on this control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SellaNex.Input.Tag
{
    /// <summary>
    /// Defines a control that renders visualizations for recognized tags.
    /// </summary>
    [TemplatePart(Name = "PART_TagVisualizationHost", Type = typeof(FrameworkElement))]
    public class IFWTagVisualizer : ContentControl
    {
        #region Members
        /// <summary>
        /// Stays null until OnApplyTemplate runs, and also when the template has no element of that
        /// name or it is not a FrameworkElement. Visualizations are only inserted or removed when
        /// this is a Panel or an ItemsControl; any other host leaves them out of the visual tree.
        /// </summary>
        protected FrameworkElement m_refTagVisualizationHost = null;

        /// <summary>
        /// Scanned in index order by both creation and lost-capture bookkeeping, so when several
        /// definitions match a tag only the first one is ever used.
        /// </summary>
        protected IFWTagVisualizationDefinitionCollection m_lstTagVisualizationDefinitions = null;
                
        /// <summary>
        /// Having a key here is what makes a device "tracked". Entries are added only by
        /// CaptureInputToVisualization and removed only by OnLostTouchCapture, so there is at most
        /// one visualization per device.
        /// </summary>
        protected Dictionary<InputDevice, IFWTagVisualization> m_dicInputDevicesTagVisualizations = null;
        #endregion

        #region Constructor
        static IFWTagVisualizer()
        {
            // Makes the theme style for this type supply the template, and that template is where
            // the PART_TagVisualizationHost element has to come from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWTagVisualizer), new FrameworkPropertyMetadata(typeof(IFWTagVisualizer)));
        }

        /// <summary>
        /// Creates an instance of TagVisualizer.
        /// </summary>
        public IFWTagVisualizer()
        {
            // Both are created per instance here, so Definitions and the device map are non-null
            // from construction on.
            this.m_lstTagVisualizationDefinitions = new IFWTagVisualizationDefinitionCollection();
            this.m_dicInputDevicesTagVisualizations = new Dictionary<InputDevice, IFWTagVisualization>();
        }

        ~IFWTagVisualizer()
        {
            this.m_dicInputDevicesTagVisualizations.Clear();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Has no setter, so callers fill the one collection created in the constructor rather than
        /// replacing it.
        /// </summary>
        public IFWTagVisualizationDefinitionCollection Definitions
        {
            get
            {
                return this.m_lstTagVisualizationDefinitions;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Each Preview event tunnels and its partner bubbles. The raise helpers are always called
        /// in pairs on this control, preview first, then the bubbling event.
        /// </summary>
        public static readonly RoutedEvent PreviewVisualizationAddedEvent = EventManager.RegisterRoutedEvent("PreviewVisualizationAdded", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(IFWTagVisualizer));

        public event RoutedEventHandler PreviewVisualizationAdded
        {
            add { this.AddHandler(PreviewVisualizationAddedEvent, value); }
            remove { this.RemoveHandler(PreviewVisualizationAddedEvent, value); }
        }

        protected RoutedEventArgs RaisePreviewVisualizationAddedEvent(IFWTagVisualization refTagVisualization)
        {
            return RaisePreviewVisualizationAddedEvent(this, refTagVisualization);
        }

        /// <summary>
        /// Returns null without raising anything when target is null. A target that is not an
        /// IFWTagVisualizer also yields null, because RaiseTagVisualizerEvent checks the type.
        /// </summary>
        internal static RoutedEventArgs RaisePreviewVisualizationAddedEvent(DependencyObject target, IFWTagVisualization refTagVisualization)
        {
            if (target == null)
            {
                return null;
            }

            return RaiseTagVisualizerEvent(target, PreviewVisualizationAddedEvent, refTagVisualization);
        }

        public static readonly RoutedEvent VisualizationAddedEvent = EventManager.RegisterRoutedEvent("VisualizationAdded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTagVisualizer));

        public event RoutedEventHandler VisualizationAdded
        {
            add { this.AddHandler(VisualizationAddedEvent, value); }
            remove { this.RemoveHandler(VisualizationAddedEvent, value); }
        }

        protected RoutedEventArgs RaiseVisualizationAddedEvent(IFWTagVisualization refTagVisualization)
        {
            return RaiseVisualizationAddedEvent(this, refTagVisualization);
        }

        internal static RoutedEventArgs RaiseVisualizationAddedEvent(DependencyObject target, IFWTagVisualization refTagVisualization)
        {
            if (target == null)
            {
                return null;
            }

            return RaiseTagVisualizerEvent(target, VisualizationAddedEvent, refTagVisualization);
        }

        public static readonly RoutedEvent PreviewVisualizationRemovedEvent = EventManager.RegisterRoutedEvent("PreviewVisualizationRemoved", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(IFWTagVisualizer));

        public event RoutedEventHandler PreviewVisualizationRemoved
        {
            add { this.AddHandler(PreviewVisualizationRemovedEvent, value); }
            remove { this.RemoveHandler(PreviewVisualizationRemovedEvent, value); }
        }

        protected RoutedEventArgs RaisePreviewVisualizationRemovedEvent(IFWTagVisualization refTagVisualization)
        {
            return RaisePreviewVisualizationRemovedEvent(this, refTagVisualization);
        }

        internal static RoutedEventArgs RaisePreviewVisualizationRemovedEvent(DependencyObject target, IFWTagVisualization refTagVisualization)
        {
            if (target == null)
            {
                return null;
            }

            return RaiseTagVisualizerEvent(target, PreviewVisualizationRemovedEvent, refTagVisualization);
        }

        public static readonly RoutedEvent VisualizationRemovedEvent = EventManager.RegisterRoutedEvent("VisualizationRemoved", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTagVisualizer));

        public event RoutedEventHandler VisualizationRemoved
        {
            add { this.AddHandler(VisualizationRemovedEvent, value); }
            remove { this.RemoveHandler(VisualizationRemovedEvent, value); }
        }

        protected RoutedEventArgs RaiseVisualizationRemovedEvent(IFWTagVisualization refTagVisualization)
        {
            return RaiseVisualizationRemovedEvent(this, refTagVisualization);
        }

        internal static RoutedEventArgs RaiseVisualizationRemovedEvent(DependencyObject target, IFWTagVisualization refTagVisualization)
        {
            if (target == null)
            {
                return null;
            }

            return RaiseTagVisualizerEvent(target, VisualizationRemovedEvent, refTagVisualization);
        }

        public static readonly RoutedEvent PreviewVisualizationMovedEvent = EventManager.RegisterRoutedEvent("PreviewVisualizationMoved", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(IFWTagVisualizer));

        public event RoutedEventHandler PreviewVisualizationMoved
        {
            add { this.AddHandler(PreviewVisualizationMovedEvent, value); }
            remove { this.RemoveHandler(PreviewVisualizationMovedEvent, value); }
        }

        protected RoutedEventArgs RaisePreviewVisualizationMovedEvent(IFWTagVisualization refTagVisualization)
        {
            return RaisePreviewVisualizationMovedEvent(this, refTagVisualization);
        }

        internal static RoutedEventArgs RaisePreviewVisualizationMovedEvent(DependencyObject target, IFWTagVisualization refTagVisualization)
        {
            if (target == null)
            {
                return null;
            }

            return RaiseTagVisualizerEvent(target, PreviewVisualizationMovedEvent, refTagVisualization);
        }

        public static readonly RoutedEvent VisualizationMovedEvent = EventManager.RegisterRoutedEvent("VisualizationMoved", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTagVisualizer));

        public event RoutedEventHandler VisualizationMoved
        {
            add { this.AddHandler(VisualizationMovedEvent, value); }
            remove { this.RemoveHandler(VisualizationMovedEvent, value); }
        }

        protected RoutedEventArgs RaiseVisualizationMovedEvent(IFWTagVisualization refTagVisualization)
        {
            return RaiseVisualizationMovedEvent(this, refTagVisualization);
        }

        internal static RoutedEventArgs RaiseVisualizationMovedEvent(DependencyObject target, IFWTagVisualization refTagVisualization)
        {
            if (target == null)
            {
                return null;
            }

            return RaiseTagVisualizerEvent(target, VisualizationMovedEvent, refTagVisualization);
        }

        public static readonly RoutedEvent PreviewVisualizationInitializedEvent = EventManager.RegisterRoutedEvent("PreviewVisualizationInitialized", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(IFWTagVisualizer));

        public event RoutedEventHandler PreviewVisualizationInitialized
        {
            add { this.AddHandler(PreviewVisualizationInitializedEvent, value); }
            remove { this.RemoveHandler(PreviewVisualizationInitializedEvent, value); }
        }

        protected RoutedEventArgs RaisePreviewVisualizationInitializedEvent(IFWTagVisualization refTagVisualization)
        {
            return RaisePreviewVisualizationInitializedEvent(this, refTagVisualization);
        }

        internal static RoutedEventArgs RaisePreviewVisualizationInitializedEvent(DependencyObject target, IFWTagVisualization refTagVisualization)
        {
            if (target == null)
            {
                return null;
            }

            return RaiseTagVisualizerEvent(target, PreviewVisualizationInitializedEvent, refTagVisualization);
        }

        public static readonly RoutedEvent VisualizationInitializedEvent = EventManager.RegisterRoutedEvent("VisualizationInitialized", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTagVisualizer));

        public event RoutedEventHandler VisualizationInitialized
        {
            add { this.AddHandler(VisualizationInitializedEvent, value); }
            remove { this.RemoveHandler(VisualizationInitializedEvent, value); }
        }

        protected RoutedEventArgs RaiseVisualizationInitializedEvent(IFWTagVisualization refTagVisualization)
        {
            return RaiseVisualizationInitializedEvent(this, refTagVisualization);
        }

        internal static RoutedEventArgs RaiseVisualizationInitializedEvent(DependencyObject target, IFWTagVisualization refTagVisualization)
        {
            if (target == null)
            {
                return null;
            }

            return RaiseTagVisualizerEvent(target, VisualizationInitializedEvent, refTagVisualization);
        }

        /// <summary>
        /// Builds the args that carry the visualization and raises the given event on the target.
        /// It returns those args so a caller can inspect them. The callers in this class ignore the
        /// result, so handling a preview event does not keep its bubbling partner from being
        /// raised.
        /// </summary>
        internal static RoutedEventArgs RaiseTagVisualizerEvent(DependencyObject refTarget, RoutedEvent refEvent, IFWTagVisualization refTagVisualization)
        {
            if (refTarget == null)
            {
                return null;
            }

            // If refTarget is a TagVisualizer, raise the event on it

            if (refTarget is IFWTagVisualizer)
            {
                IFWTagVisualizer refTagVisualizer = refTarget as IFWTagVisualizer;

                IFWTagVisualizerEventArgs e = new IFWTagVisualizerEventArgs(refTagVisualization);
                // RaiseEvent needs RoutedEvent to be set on the args before it is called; without
                // it WPF throws InvalidOperationException.
                e.RoutedEvent = refEvent;
                refTagVisualizer.RaiseEvent(e);

                return e;
            }

            return null;
        }
        #endregion

        public override void OnApplyTemplate()
        {
            // GetTemplateChild gives null when the part is missing, and the "as" cast gives null
            // when the part is the wrong type; either way visualizations are not hosted.
            this.m_refTagVisualizationHost = (this.GetTemplateChild("PART_TagVisualizationHost") as FrameworkElement);
        }

        protected virtual IFWTagVisualization CreateVisualizationForTag(InputDevice refInputDevice)
        {
            return null;
        }

        /// <summary>
        /// Runs on the tunnelling pass, so a tag gets its visualization before any child element
        /// handles the touch. Marking it handled keeps the touch from reaching ordinary handlers in
        /// the bubbling pass.
        /// </summary>
        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            if (!e.Handled && TouchExtensions.GetIsTagRecognized(e.Device))
            {
                // Returns the existing visualization for a tracked device, or a new one. It
                // returns null when no definition matches, and the event is then left unhandled.
                IFWTagVisualization refTagVisualization = this.CaptureInputToVisualization(e.Device);
                if (refTagVisualization != null)
                {
                    e.Handled = true;
                }
            }
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            // Only looks the device up; the visualization is created earlier, in
            // OnPreviewTouchDown.
            IFWTagVisualization refTagVisualization = this.GetTagVisualizationForInput(e.Device);
            if (refTagVisualization != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Tells the visualization that it holds its tag, but only when the device is already in
        /// the device map.
        /// </summary>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            IFWTagVisualization refTagVisualization = this.GetTagVisualizationForInput(e.Device);
            if (refTagVisualization != null)
            {
                refTagVisualization.OnGotTagInternal();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Repositions the visualization from the device first, so handlers of both moved events
        /// see the new position.
        /// </summary>
        protected override void OnTouchMove(TouchEventArgs e)
        {
            IFWTagVisualization refTagVisualization = this.GetTagVisualizationForInput(e.Device);
            if (refTagVisualization != null)
            {
                refTagVisualization.UpdateVisualizationPosition(e.Device);
                this.RaisePreviewVisualizationMovedEvent(refTagVisualization);
                this.RaiseVisualizationMovedEvent(refTagVisualization);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only swallows the event; teardown waits for OnLostTouchCapture.
        /// </summary>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            IFWTagVisualization refTagVisualization = this.GetTagVisualizationForInput(e.Device);
            if (refTagVisualization != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Works in two independent parts. Any recognized tag decrements Count on its first
        /// matching definition, whether or not this device is tracked. A tracked device then has
        /// its visualization torn down.
        /// </summary>
        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            if (TouchExtensions.GetIsTagRecognized(e.Device))
            {
                TagData refTagVisualizationData = TouchExtensions.GetTagData(e.Device);
                if (this.Definitions != null)
                {
                    foreach (IFWTagVisualizationDefinition refTagDefinition in this.Definitions)
                    {
                        // The break limits the decrement to the first match, which is the same
                        // definition that creation would have chosen.
                        if (refTagDefinition.Matches(refTagVisualizationData))
                        {
                            refTagDefinition.Count--;
                            break;
                        }
                    }
                }
            }

            IFWTagVisualization refTagVisualization = this.GetTagVisualizationForInput(e.Device);
            if (refTagVisualization != null)
            {
                // Removed from the map before the callbacks and events below run, so during them
                // this device counts as untracked.
                this.m_dicInputDevicesTagVisualizations.Remove(e.Device);

                refTagVisualization.OnLostTagInternal();

                // Dispose of the object - remove it from the host

                if (this.m_refTagVisualizationHost != null)
                {
                    // Mirrors the insertion branch in CaptureInputToVisualization, so a
                    // visualization is removed from the same kind of collection it was added to.
                    if (this.m_refTagVisualizationHost is Panel)
                    {
                        (this.m_refTagVisualizationHost as Panel).Children.Remove(refTagVisualization);
                    }
                    else if (this.m_refTagVisualizationHost is ItemsControl)
                    {
                        (this.m_refTagVisualizationHost as ItemsControl).Items.Remove(refTagVisualization);
                    }
                }

                // Raise Events
                this.RaisePreviewVisualizationRemovedEvent(refTagVisualization);
                // Raised on this control after detaching, since the visualization is no longer in
                // the host at this point.
                this.RaiseVisualizationRemovedEvent(refTagVisualization);
            }
        }

        /// <summary>
        /// Only a TouchDevice is captured, and a device already captured to this control is left as
        /// it is. Capture routes that device's later touch events to this control.
        /// </summary>
        private void CaptureInputIfNeeded(InputDevice refInputDevice)
        {
            if (refInputDevice is TouchDevice)
            {
                TouchDevice refTouchDevice = refInputDevice as TouchDevice;
                if (refTouchDevice != null)
                {
                    if (refTouchDevice.Captured != this)
                    {
                        refTouchDevice.Capture(this);
                    }
                }
            }
        }

        /// <summary>
        /// For a device that is already tracked, this only updates the position. For a new one, the
        /// order is: set TrackedTouch and Visualizer, capture, record in the map, raise the
        /// initialized events, insert into the host, position, raise the added events. Initialized
        /// handlers therefore see the visualization before it is hosted, while added handlers see
        /// it hosted and placed. The result is null when no definition matches.
        /// </summary>
        private IFWTagVisualization CaptureInputToVisualization(InputDevice refInputDevice)
        {
            IFWTagVisualization refTagVisualization = null;

            refTagVisualization = this.GetTagVisualizationForInput(refInputDevice);
            if (refTagVisualization == null)
            {
                refTagVisualization = this.CreateTagVisualizationForInput(refInputDevice);
                if (refTagVisualization != null)
                {
                    refTagVisualization.TrackedTouch = refInputDevice;
                    refTagVisualization.Visualizer = this;

                    this.CaptureInputIfNeeded(refInputDevice);
                    // Dictionary.Add throws on a duplicate key; the lookup at the top of this
                    // method ensures the device is absent.
                    this.m_dicInputDevicesTagVisualizations.Add(refInputDevice, refTagVisualization);

                    // Raise Events
                    this.RaisePreviewVisualizationInitializedEvent(refTagVisualization);
                    this.RaiseVisualizationInitializedEvent(refTagVisualization);

                    if (this.m_refTagVisualizationHost != null)
                    {
                        if (this.m_refTagVisualizationHost is Panel)
                        {
                            (this.m_refTagVisualizationHost as Panel).Children.Add(refTagVisualization);
                        }
                        else if (this.m_refTagVisualizationHost is ItemsControl)
                        {
                            (this.m_refTagVisualizationHost as ItemsControl).Items.Add(refTagVisualization);
                        }
                    }

                    // Positioned only after insertion, so the visualization is already in the host
                    // when its first position is applied.
                    refTagVisualization.UpdateVisualizationPosition(refInputDevice);
                    this.RaisePreviewVisualizationAddedEvent(refTagVisualization);
                    this.RaiseVisualizationAddedEvent(refTagVisualization);
                }
            }
            else
            {
                refTagVisualization.UpdateVisualizationPosition(refInputDevice);
            }

            return refTagVisualization;
        }

        /// <summary>
        /// Returns null for an untracked device. A null device makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        private IFWTagVisualization GetTagVisualizationForInput(InputDevice refInputDevice)
        {
            IFWTagVisualization refTagVisualization = null;
            if (this.m_dicInputDevicesTagVisualizations.ContainsKey(refInputDevice))
            {
                refTagVisualization = this.m_dicInputDevicesTagVisualizations[refInputDevice];
            }
            return refTagVisualization;
        }

        /// <summary>
        /// Returns a visualization from the first definition that matches the tag data. With
        /// definitions [A, B, C] where B and C match, A fails at i=0 and B matches at i=1. The loop
        /// then stops at i=2 because a definition is set, so C is never tested and B.Create runs.
        /// </summary>
        private IFWTagVisualization CreateTagVisualizationForInput(InputDevice refInputDevice)
        {
            IFWTagVisualization refTagVisualization = null;
            if (TouchExtensions.GetIsTagRecognized(refInputDevice))
            {
                TagData refTagVisualizationData = TouchExtensions.GetTagData(refInputDevice);
                // A null or empty definition list, or a device not recognized as a tag, gives
                // null.
                if (this.Definitions != null && this.Definitions.Count > 0)
                {
                    int i = 0;
                    IFWTagVisualizationDefinition refTagVisualizationDefinition = null;

                    while (i < this.Definitions.Count && refTagVisualizationDefinition == null)
                    {
                        IFWTagVisualizationDefinition refTagDefinition = this.Definitions[i];
                        if (refTagDefinition.Matches(refTagVisualizationData))
                        {
                            refTagVisualizationDefinition = refTagDefinition;
                        }

                        i++;
                    }

                    if (refTagVisualizationDefinition != null)
                    {
                        refTagVisualization = refTagVisualizationDefinition.Create(refTagVisualizationData);
                    }
                }

            }

            return refTagVisualization;
        }
    }
}
