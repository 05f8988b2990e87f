/*
 * Listens for one named event on a source object and calls Trigger with the originating domain
 * component, view, container and custom arguments taken from the event. The source is either a
 * composite, which it follows through EventDispatched and filters by part type and name, or a
 * library item, which it binds through a handler registered by method name. Changing EventName or
 * Source rewires side listeners on a visual source: Tapped and DoubleTapped need a tap listener on
 * its View, GestureDetected needs a gesture listener, and drag/drop names reference the visual as
 * draggable. ViewChanged keeps these listeners on whichever View the visual currently has. The
 * model feeds EventName, the part type and Source through SynchronizeVMFromModel. A Source given
 * as a property-value model is resolved by a binding helper only once the trigger is attached.
 * m_strListenedGestureName remembers which gesture is registered so that the same one can be
 * removed later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SellaNex.Assets.Attachments;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Events;
using SellaNex.Assets.Patterns.Dynamics;
using SellaNex.Assets.Visuals;
using SellaNex.Dynamic;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Parameters;
using SellaNex.Presentation.Triggers.Conditions;
using SellaNex.Presentation.Triggers.Conditions.Comparison;
using SellaNex.Presentation.Triggers.Conditions.List;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Presentation.Triggers.EventTriggers
{
    /// <summary>
    /// Contains information about an event which can be triggered.
    /// </summary>
    public class EventTriggerVM : AbstractTriggerVM
    {
        // Expose the model
        #region Model

        // Initialization
        #region Construction/Destruction

        /// <summary>
        /// Default constructor.
        /// </summary>
        public EventTriggerVM()
        {
        }

        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="refServicesLocator">A pointer on the current services locator.</param>
        /// <param name="refAttachedObject">The object to which the trigger is attached.</param>
        /// <param name="refModel">The model which the view model allows to manipulate.</param>
        public EventTriggerVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, EventTriggerModel refModel)
            : base(refServicesLocator, refAttachedObject, refModel)
        {
        }

        #endregion Construction/Destruction

        #region EventType

        /// <summary>
        /// Gets or sets the type of event to listen.
        /// </summary>
        public IFWCompositePartTypes CompositePartType
        {
            get
            {
                return m_eCompositePartType;
            }
            set
            {
                // Only a real change stores the value and notifies. OnCompositeEventDispatched
                // compares this value with each dispatched PartType, so a dispatched event fires
                // the trigger only when its part type matches.
                if (m_eCompositePartType != value)
                {
                    m_eCompositePartType = value;
                    NotifyPropertyChanged("CompositePartType");
                }
            }
        }

        #endregion EventType

        /// <summary>
        /// Name of the event to react to. It is compared with dispatched and library event names,
        /// and with the tap, double-tap, gesture and drag/drop trigger names to decide which extra
        /// listeners the source visual needs.
        /// </summary>
        public string EventName
        {
            get
            {
                return m_strEventName;
            }
            set
            {
                if (m_strEventName != value)
                {
                    // The previous name is kept so that HandleEventNameChanged can remove the
                    // listeners that name required before adding those the new name requires.
                    string strOldValue = m_strEventName;
                    m_strEventName = value;
                    // The listeners are rewired before NotifyPropertyChanged, so observers of
                    // EventName see the new name only after the source visual already carries the
                    // matching listeners.
                    HandleEventNameChanged(strOldValue, m_strEventName);
                    NotifyPropertyChanged("EventName");
                }
            }
        }

        /// <summary>
        /// Bind/Unbind the listeners of the source visual related to the event name.
        /// </summary>
        /// <param name="refOldValue">The replaced event name.</param>
        /// <param name="refNewValue">The replacing event name.</param>
        protected virtual void HandleEventNameChanged(string refOldValue, string refNewValue)
        {
            // Teardown is chosen by the old name. Tapped and DoubleTapped share one tap listener,
            // so either name removes it. Only visual-side listeners are touched here; the
            // composite EventDispatched subscription is name-independent because filtering by name
            // happens at dispatch time.
            if (refOldValue == IFWEventTriggers.Tapped.Name || refOldValue == IFWEventTriggers.DoubleTapped.Name)
            {
                IFWVisualVM refVisual = Source as IFWVisualVM;
                
                if (refVisual != null)
                {
                    refVisual.ViewChanged -= OnVisualViewChanged;
                    if (refVisual.View != null)
                    {
                        refVisual.View.RemoveTapListener();
                    }
                }
            }
            else if (refOldValue == IFWEventTriggers.GestureDetected.Name)
            {
                IFWVisualVM refVisual = Source as IFWVisualVM;

                if (refVisual != null)
                {
                    refVisual.ViewChanged -= OnVisualViewChanged;

                    // A gesture listener is removed only when a gesture name was recorded.
                    // Clearing the field afterwards marks that no gesture is registered any more.
                    if (refVisual.View != null && !string.IsNullOrWhiteSpace(m_strListenedGestureName))
                    {
                        refVisual.View.RemoveGestureListener(m_strListenedGestureName);
                        m_strListenedGestureName = null;
                    }
                }
            }
            // This is a separate if rather than part of the else-if chain, so the drag/drop check
            // runs regardless of the tap and gesture branches.
            if (IsDraggedAssetTriggerName(refOldValue))
            {
                IFWVisualVM refVisual = Source as IFWVisualVM;

                if (refVisual != null)
                {
                    refVisual.UnreferenceDraggableVisual();
                }
            }

            // Setup is chosen by the new name. The listener is added to the current View if there
            // is one. ViewChanged is subscribed even when View is null, so OnVisualViewChanged
            // adds the listener once a View appears.
            if (refNewValue == IFWEventTriggers.Tapped.Name || refNewValue == IFWEventTriggers.DoubleTapped.Name)
            {
                IFWVisualVM refVisual = Source as IFWVisualVM;

                if (refVisual != null)
                {
                    if (refVisual.View != null)
                    {
                        refVisual.View.AddTapListener();
                    }
                    refVisual.ViewChanged += OnVisualViewChanged;
                }
            }
            else if (refNewValue == IFWEventTriggers.GestureDetected.Name)
            {
                // The gesture name comes from the conditions list and is stored before the Source
                // check. If no condition names a gesture, it is null, no gesture listener is
                // added, and ViewChanged is still subscribed.
                m_strListenedGestureName = GetGestureNameFromConditions(this, ConditionsList);
                IFWVisualVM refVisual = Source as IFWVisualVM;

                if (refVisual != null)
                {
                    if (!string.IsNullOrWhiteSpace(m_strListenedGestureName) && refVisual.View != null)
                    {
                        refVisual.View.AddGestureListener(m_strListenedGestureName);
                    }
                    refVisual.ViewChanged += OnVisualViewChanged;
                }
            }
            if (IsDraggedAssetTriggerName(refNewValue))
            {
                IFWVisualVM refVisual = Source as IFWVisualVM;

                if (refVisual != null)
                {
                    refVisual.ReferenceDraggableVisual();
                }
            }
        }

        #region Source

        /// <summary>
        /// Source object on which bind the trigger to the right event.
        /// </summary>
        public object Source
        {
            get
            {
                return m_refSource;
            }
            set
            {
                object refOldValue = m_refSource;
                // ValidateSourceChange gates the whole update. The field is assigned before
                // HandleSourceChanged so that code reached from the bind step already sees the new
                // Source. Change notification and SourceChanged follow only after binding has
                // succeeded.
                if (ValidateSourceChange(refOldValue, value))
                {
                    m_refSource = value;
                    HandleSourceChanged(refOldValue, m_refSource);
                    NotifyPropertyChanged("Source");
                    RaiseSourceChanged(refOldValue, m_refSource);
                }
            }
        }

        /// <summary>
        /// Raised when the Source property value changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<object> SourceChanged;

        /// <summary>
        /// Raises the SourceChanged event.
        /// </summary>
        /// <param name="refOldValue">Property value before the change.</param>
        /// <param name="refNewValue">Property value after the change.</param>
        protected void RaiseSourceChanged(object refOldValue, object refNewValue)
        {
            // With no subscribers the event field is null, so nothing is raised.
            if (SourceChanged != null)
            {
                SourceChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a change of value.
        /// </summary>
        /// <param name="refOldValue">Current value of the property which is about to change.</param>
        /// <param name="refRequestedValue">Requested value for the property.</param>
        /// <returns>True, if the change if valide; False, if not.</returns>
        protected virtual bool ValidateSourceChange(object refOldValue, object refRequestedValue)
        {
            // Both operands are typed object, so this is reference inequality. Assigning the same
            // instance returns false and the setter does nothing; two distinct boxed values that
            // are equal still count as a change.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Bind/Unbind the trigger to/from the events of the source.
        /// </summary>
        /// <param name="refOldValue">The replaced source.</param>
        /// <param name="refNewValue">The replacing source.</param>
        protected virtual void HandleSourceChanged(object refOldValue, object refNewValue)
        {
            // Old-source teardown uses the current EventName, because the name has not changed
            // here; only the source has.
            if (refOldValue != null)
            {
                // If Global event.
                IIFWComposite refGlobalSource = refOldValue as IIFWComposite;

                if (refGlobalSource != null)
                {
                    // Disconnect the event from the source's parent method.
                    if ((refGlobalSource is IIFWDisposable) && (!(refGlobalSource as IIFWDisposable).HasBeenDisposed))
                    {
                        refGlobalSource.EventDispatched -= OnCompositeEventDispatched;
                    }

                    IFWVisualVM refVisual = refGlobalSource as IFWVisualVM;

                    if (refVisual != null)
                    {
                        if (EventName == IFWEventTriggers.Tapped.Name || EventName == IFWEventTriggers.DoubleTapped.Name)
                        {
                            refVisual.ViewChanged -= OnVisualViewChanged;
                            if (refVisual.View != null)
                            {
                                refVisual.View.RemoveTapListener();
                            }
                        }
                        else if (EventName == IFWEventTriggers.GestureDetected.Name)
                        {
                            refVisual.ViewChanged -= OnVisualViewChanged;

                            if (refVisual.View != null && !string.IsNullOrWhiteSpace(m_strListenedGestureName))
                            {
                                refVisual.View.RemoveGestureListener(m_strListenedGestureName);
                                m_strListenedGestureName = null;
                            }
                        }

                        if (IsDraggedAssetTriggerName(EventName))
                        {
                            refVisual.UnreferenceDraggableVisual();
                        }
                    }
                }
                else
                {
                    // If Library event.
                    UnbindFromLibraryItemEvent((refOldValue as IFWAbstractLibraryItem));
                }
            }

            if (refNewValue != null)
            {
                // Any other kind of new source throws. By this point the old source has already
                // been unbound and the field already holds the rejected value, and the exception
                // leaves the setter before notification and SourceChanged are raised.
                if (!(refNewValue is IIFWComposite || (refNewValue is IFWAbstractLibraryItem)))
                {
                    throw new Exception("Source of an EventTrigger must be an Composite or an AbstractLibraryItem.");
                }

                // If Global event.
                IIFWComposite refGlobalSource = refNewValue as IIFWComposite;
                if (refGlobalSource != null)
                {
                    // Connect the event from the source's parent method.
                    refGlobalSource.EventDispatched += OnCompositeEventDispatched;

                    IFWVisualVM refVisual = refGlobalSource as IFWVisualVM;

                    if (refVisual != null)
                    {
                        if (EventName == IFWEventTriggers.Tapped.Name || EventName == IFWEventTriggers.DoubleTapped.Name)
                        {
                            if (refVisual.View != null)
                            {
                                refVisual.View.AddTapListener();
                            }
                            refVisual.ViewChanged += OnVisualViewChanged;
                        }
                        else if (EventName == IFWEventTriggers.GestureDetected.Name)
                        {
                            // The gesture name is recomputed from the current ConditionsList each
                            // time a new source is bound.
                            m_strListenedGestureName = GetGestureNameFromConditions(this, ConditionsList);
                            if (!string.IsNullOrWhiteSpace(m_strListenedGestureName) && refVisual.View != null)
                            {
                                refVisual.View.AddGestureListener(m_strListenedGestureName);
                            }
                            refVisual.ViewChanged += OnVisualViewChanged;
                        }

                        if (IsDraggedAssetTriggerName(EventName))
                        {
                            refVisual.ReferenceDraggableVisual();
                        }
                    }
                }
                else
                {
                    // If Library event.
                    BindToLibraryItemEvent((refNewValue as IFWAbstractLibraryItem));
                }
            }
        }

        #endregion Source

        /// <summary>
        /// Bind to the event of a library item.
        /// </summary>
        /// <param name="refLibraryItem">The IFWAbstractLibraryItem of the visual.</param>
        protected void BindToLibraryItemEvent(IFWAbstractLibraryItem refLibraryItem)
        {
            // Nothing happens for a null or disposed item, or when EventName is empty. The handler
            // is registered by the string "OnLibraryItemEvent", so renaming that method breaks the
            // binding without a compile error. A missing event is logged rather than thrown.
            if (refLibraryItem == null
                || refLibraryItem.HasBeenDisposed)
            {
                return;
            }

            if (!string.IsNullOrEmpty(EventName))
            {
                IFWEventInfo refEvent = refLibraryItem.Infos.GetEventByName(refLibraryItem, EventName, true);

                if (refEvent != null)
                {
                    refEvent.RegisterEventHandler(refLibraryItem, this, "OnLibraryItemEvent");
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't find event '" + EventName + "' on " + refLibraryItem.Infos.Name + ".");
                }
            }
        }

        /// <summary>
        /// Unbind from the event of a library item.
        /// </summary>
        /// <param name="refLibraryItem">The IFWAbstractLibraryItem of the visual.</param>
        protected void UnbindFromLibraryItemEvent(IFWAbstractLibraryItem refLibraryItem)
        {
            // Mirrors BindToLibraryItemEvent with the same lookup. A missing event is ignored
            // silently here, since nothing was bound for it.
            if (refLibraryItem == null
                || refLibraryItem.HasBeenDisposed)
            {
                return;
            }

            if (!string.IsNullOrEmpty(EventName))
            {
                IFWEventInfo refEvent = refLibraryItem.Infos.GetEventByName(refLibraryItem, EventName, true);

                if (refEvent != null)
                {
                    refEvent.UnregisterEventHandler(refLibraryItem, this, "OnLibraryItemEvent");
                }
            }
        }

        /// <summary>
        /// Invoked each time the source raises an event.
        /// </summary>
        /// <param name="source">Specify the IIFWComposite from which the event is dispatched.</param>
        /// <param name="refDispatchedEventArgs">Specify the DispatchedEvent.</param>
        private void OnCompositeEventDispatched(IIFWComposite source, IFWDispatchedEventArgs refDispatchedEventArgs)
        {
            // Get the element name form the dispatched event and the name
            // (may be a dynamic event with a corresponding name)
            string strEventName = refDispatchedEventArgs.Name;
            // Dynamic events carry their real name in DynamicEventName. That name replaces the
            // dispatched Name before the comparison with EventName.
            EventArgs refEventArgs = refDispatchedEventArgs.DispatchedEvent;
            if (refEventArgs is IFWDynamicEventEventArgs)
            {
                strEventName = (refEventArgs as IFWDynamicEventEventArgs).DynamicEventName;
            }

            // Both the part type and the effective name must match; otherwise the event is
            // ignored.
            if ((refDispatchedEventArgs.PartType == CompositePartType) &&
                (strEventName == EventName))
            {
                IModelConsumer refModelConsumer = refDispatchedEventArgs.Source as IModelConsumer;
                // Events raised while the dispatching source is still initializing its properties
                // from its model are dropped, so loading state does not fire triggers.
                if (refModelConsumer != null && refModelConsumer.InitialazingPropertiesFromModel)
                {
                    return;
                }
                // For Shown and Hidden, an event whose dispatched Source is not this trigger's
                // Source is dropped, so these two names fire only for the trigger's own source.
                if (EventName == IFWEventTriggers.Shown.Name 
                    || EventName == IFWEventTriggers.Hidden.Name)
                {
                    if (refDispatchedEventArgs.Source != Source)
                    {
                        return;
                    }
                }
                
                // The originating composite is probed for three optional facets. Each is null when
                // OriginalSource does not implement the matching interface, so the action
                // arguments can carry any mix of them.
                IFWDomainComponentVM refDomainComponentFromOriginatorComposite = refDispatchedEventArgs.OriginalSource is IIFWDomainComponentComposite
                                                                                    ? (refDispatchedEventArgs.OriginalSource as IIFWDomainComponentComposite).DomainComponent
                                                                                    : null;

                IFWAbstractViewVM refViewFromOriginatorComposite = refDispatchedEventArgs.OriginalSource is IIFWViewComposite
                                                                        ? (refDispatchedEventArgs.OriginalSource as IIFWViewComposite).View
                                                                        : null;

                IFWContainerVM refContainerFromOriginatorComposite = refDispatchedEventArgs.OriginalSource is IIFWContainerComposite
                                                                        ? (refDispatchedEventArgs.OriginalSource as IIFWContainerComposite).ContainerInterface
                                                                        : null;

                // Custom arguments come from the marked properties of the underlying event args,
                // plus their dynamic parameters when present.
                Dictionary<string, object> refCustomArguments = BuildArgumentParametersMap(refEventArgs);

                bool bConditionIsTrue = Trigger(new EventTriggerActionArguments(refDomainComponentFromOriginatorComposite,
                                                                                refViewFromOriginatorComposite,
                                                                                refContainerFromOriginatorComposite,
                                                                                refCustomArguments));

                // Propagation stops only when Trigger returned true and the event is a tap, a
                // double tap, or was dispatched in tunnelling mode. Every other match lets the
                // event keep propagating.
                if (bConditionIsTrue && (EventName == IFWEventTriggers.Tapped.Name 
                                         || EventName == IFWEventTriggers.DoubleTapped.Name
                                         || refDispatchedEventArgs.DispatchingMode == IFWDispatchingModes.Tunnelling))
                {
                    // Global event => stop propagation
                    refDispatchedEventArgs.IsPropagating = false;
                }
            }
        }

        /// <summary>
        /// Called by IFWLibrary.
        /// </summary>
        protected void OnLibraryItemEvent(IFWTreeViewModel sender, IFWTreeEventArgs e)
        {
            // Library events are matched on name only. There is no part-type check and no
            // propagation control on this path.
            string strEventName = e.TreeEvent.Name;// TreeEvent is a dynamic event.

            if (strEventName == EventName)
            {
                // The sender is cast to all three facets; each cast is null unless the sender
                // implements that type.
                IFWDomainComponentVM refOriginatorDomainComponent = sender as IFWDomainComponentVM;
                IFWAbstractViewVM refOriginatorView = sender as IFWAbstractViewVM;
                IFWContainerVM refOriginatorContainer = sender as IFWContainerVM;
                Dictionary<string, object> refCustomArguments = BuildArgumentParametersMap(e);

                Trigger(new EventTriggerActionArguments(refOriginatorDomainComponent,
                                                        refOriginatorView,
                                                        refOriginatorContainer,
                                                        refCustomArguments));
            }
        }

        /// <summary>
        /// Called when the view of the visual changes to add the gesture handler (when there is one).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        protected void OnVisualViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractViewVM> args)
        {
            // The handler is subscribed only for Tapped, DoubleTapped and GestureDetected, so the
            // else branches cover the two tap names. The listener moves from the old View to the
            // new one.
            if (args.OldValue != null)
            {
                if (EventName == IFWEventTriggers.GestureDetected.Name)
                {
                    if (!string.IsNullOrWhiteSpace(m_strListenedGestureName))
                    {
                        args.OldValue.RemoveGestureListener(m_strListenedGestureName);
                        m_strListenedGestureName = null;
                    }
                }
                else
                {
                    args.OldValue.RemoveTapListener();
                }
            }
            if (args.NewValue != null)
            {
                if (EventName == IFWEventTriggers.GestureDetected.Name)
                {
                    // The gesture name is re-read on every View change, so the new View gets the
                    // gesture named by the current conditions.
                    m_strListenedGestureName = GetGestureNameFromConditions(this, ConditionsList);
                    if (!string.IsNullOrWhiteSpace(m_strListenedGestureName))
                    {
                        args.NewValue.AddGestureListener(m_strListenedGestureName);
                    }
                }
                else
                {
                    args.NewValue.AddTapListener();
                }
            }
        }

        /// <summary>
        /// Called when conditions list has been changed
        /// </summary>
        /// <param name="refOldValue">The replaced conditions list.</param>
        /// <param name="refNewValue">The replacing conditions list.</param>
        protected override void HandleConditionsListChanged(ConditionsListVM refOldValue, ConditionsListVM refNewValue)
        {
            // The gesture listener registered from the old list is removed before the base class
            // swaps lists. The new gesture name is then read from refNewValue and registered on
            // the current View.
            if (refOldValue != null)
            {
                // Unregister gestures
                if (EventName == IFWEventTriggers.GestureDetected.Name)
                {
                    IFWVisualVM refVisualVm = Source as IFWVisualVM; 
                    if (refVisualVm != null 
                        && !string.IsNullOrWhiteSpace(m_strListenedGestureName) 
                        && refVisualVm.View != null)
                    {
                        refVisualVm.View.RemoveGestureListener(m_strListenedGestureName);
                        m_strListenedGestureName = null;
                    } 
                }
            }

            base.HandleConditionsListChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                // Register gestures
                if (EventName == IFWEventTriggers.GestureDetected.Name)
                {
                    m_strListenedGestureName = GetGestureNameFromConditions(this, refNewValue);
                    IFWVisualVM refVisualVm = Source as IFWVisualVM;
                    if (refVisualVm != null 
                        && !string.IsNullOrWhiteSpace(m_strListenedGestureName) 
                        && refVisualVm.View != null)
                    {
                        refVisualVm.View.AddGestureListener(m_strListenedGestureName);
                    } 
                }
            }
        }

        /// <summary>
        /// Free memory and resources of the object.
        /// </summary>
        public override void Dispose()
        {
            // Clearing Model first runs HandleModelChanged with a null model, so nothing is
            // synchronized. Clearing Source then runs HandleSourceChanged, which unbinds
            // composite, library and visual listeners while EventName is still set.
            Model = null;
            Source = null;

            base.Dispose();
        }

        /// <summary>
        /// Build the dictionary of [Custom Argument Name, Runtime Value] from given arguments
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The dictionary built</returns>
        internal static Dictionary<string, object> BuildArgumentParametersMap(EventArgs args)
        {
            // Only properties marked with IFWViewModelInterfacePropertyAttribute and having a
            // getter are copied, keyed by property name. Dynamic parameters are written afterwards
            // with the indexer, so a dynamic parameter named A replaces a marked property also
            // named A.
            List<IFWTypePropertyInfo> allProperties = IFWReflection.ListAllProperties(args);
            Dictionary<string, object> customArguments = new Dictionary<string, object>();

            foreach (IFWTypePropertyInfo propertyInfo in allProperties)
            {
                // Passing false looks only at attributes declared on this property, not inherited
                // ones.
                if (propertyInfo.SystemInfo.GetCustomAttributes(typeof(IFWViewModelInterfacePropertyAttribute), false).Count() != 0)
                {
                    if (propertyInfo.HasGetMethod)
                    {
                        customArguments[propertyInfo.Name] = (propertyInfo.SystemInfo.GetValue(args, null));
                    }
                }
            }

            IFWDynamicTreeEventArgs refDynamicTreeEventArgs = args as IFWDynamicTreeEventArgs;
            if (refDynamicTreeEventArgs != null)
            {
                if (refDynamicTreeEventArgs.DynamicParameters != null)
                {
                    foreach (KeyValuePair<string, object> kvp in refDynamicTreeEventArgs.DynamicParameters)
                    {
                        customArguments[kvp.Key] = kvp.Value;
                    }
                }
            }

            return customArguments;
        }

        /// <summary>
        /// Tells whether a name is one of the drag/drop trigger names, which need the source visual
        /// referenced as draggable, by linear lookup in the static array.
        /// </summary>
        private static bool IsDraggedAssetTriggerName(string triggerName)
        {
            if (s_DraggedAssetTriggers.Contains(triggerName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Filled once at type initialization from the drag/drop trigger definitions.
        /// </summary>
        private static readonly string[] s_DraggedAssetTriggers =
        {
            IFWDragDropTriggers.DragStarted.Name,
            IFWDragDropTriggers.DragEnter.Name,
            IFWDragDropTriggers.DragLeave.Name,
            IFWDragDropTriggers.DroppedOver.Name
        };

        /// <summary>
        /// Get the gesture name from conditions relative to the specified gestre trigger (gesture condition has same name).
        /// </summary>
        /// <param name="trigger">The gesture trigger that is checking its conditions</param>
        /// <param name="conditions">The conditions to check</param>
        /// <returns>The gestures name from conditions</returns>
        private static string GetGestureNameFromConditions(EventTriggerVM trigger, ConditionsListVM conditions)
        {
            // The first comparison condition whose left operand is the argument "GestureName" and
            // whose right operand is a value parameter supplies the gesture. Its runtime value is
            // evaluated against the attached object and returned as a string. The result is null
            // when no condition matches, the list is null, or the value is not a string; later
            // matching conditions are ignored.
            if (conditions != null)
            {
                foreach (AbstractConditionVM refAbstractConditionVm in conditions.Conditions)
                {
                    ComparisonConditionVM refComparisonConditionVm = refAbstractConditionVm as ComparisonConditionVM;

                    // Check condition
                    if (refComparisonConditionVm != null
                        && refComparisonConditionVm.LeftOperand is ArgumentParameterVM
                        && ((ArgumentParameterVM)refComparisonConditionVm.LeftOperand).ArgumentName == "GestureName"
                        && refComparisonConditionVm.RightOperand is ValueParameterVM)
                    {
                        // Gesture condition found
                        return ((ValueParameterVM) refComparisonConditionVm.RightOperand).GetRuntimeArgumentValue(
                            null, trigger.AttachedObject as IIFWComposite, null) as string;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Bind/Unbind related to the new value
        /// </summary>
        /// <param name="refOldValue"> The old value</param>
        /// <param name="refNewValue"> The new value</param>
        protected override void HandleModelChanged(TriggerModel refOldValue,
            TriggerModel refNewValue)
        {
            // EventName is synchronized before Source, so HandleSourceChanged binds listeners for
            // the new name. The "EventType" key fills CompositePartType.
            base.HandleModelChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                SynchronizeVMFromModel("EventName");
                SynchronizeVMFromModel("EventType");
                SynchronizeVMFromModel("Source");
            }
        }

        /// <summary>
        /// Starts empty rather than null; the library bind and unbind steps skip empty names.
        /// </summary>
        protected string m_strEventName = "";

        /// <summary>
        /// Synchronize view model from the model.
        /// </summary>
        /// <param name="strModelPropertyNameToSynchronize">The name of the model property to which synchronize the view model property.</param>
        public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            // Returns without effect until the model is an EventTriggerModel. Unknown property
            // names fall through the switch untouched.
            EventTriggerModel refConcreteModel = Model as EventTriggerModel;
            if (refConcreteModel == null)
                return;

            switch (strModelPropertyNameToSynchronize)
            {
                case "EventName":
                    {
                        EventName = refConcreteModel.EventName;
                        break;
                    }
                case "EventType":
                    {
                        IFWCompositePartTypes refEventType;
                        // The model value is converted through its string form, so it maps to the
                        // IFWCompositePartTypes member with the same name. A name with no such
                        // member leaves CompositePartType unchanged.
                        if (Enum.TryParse(refConcreteModel.EventType.ToString(), out refEventType))
                        {
                            CompositePartType = refEventType;
                        }
                        break;
                    }
                case "Source":
                    {
                        // For these four property-value model kinds, the flag is set before trying
                        // to bind. If UpdateSourceBinding returns early because the trigger is not
                        // attached yet, the flag stays set and HandleAttachmentAttached retries.
                        // Other Source models leave Source as it is.
                        if (refConcreteModel.Source is SharedContractPropertyValueModel
                            || refConcreteModel.Source is ExternalAssetPropertyValueModel 
                            || refConcreteModel.Source is VisualPropertyValueModel
                            || refConcreteModel.Source is BindingPropertyValueModel)
                        {
                            m_bNeedToCreateSourceBinding = true;
                            UpdateSourceBinding();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// True while a model-described Source still has to be resolved through
        /// UpdateSourceBinding.
        /// </summary>
        protected bool m_bNeedToCreateSourceBinding;
        /// <summary>
        /// The gesture registered on the source visual's View; the same name is needed to remove
        /// that listener later.
        /// </summary>
        protected string m_strListenedGestureName;

        /// <summary>
        /// Called when this view model instance is attached
        /// Attach the bindings or affects the service locators
        /// </summary>
        /// <param name="refAttachable"> The attached object</param>
        protected override void HandleAttachmentAttached(IIFWAttachable refAttachable)
        {
            // Acts only when no Source is set. A pending binding is resolved, otherwise the
            // attached object itself becomes the source. A non-composite attached object gives
            // null, which is no change, so the setter does nothing.
            base.HandleAttachmentAttached(refAttachable);

            if (Source == null)
            {
                if ( m_bNeedToCreateSourceBinding )
                {
                    UpdateSourceBinding();
                }
                else
                {
                    Source = refAttachable as IIFWComposite;
                }
            }
        }

        /// <summary>
        /// Called when this view-model instance is detached.
        /// Detach the bindings or affects the service locators.
        /// </summary>
        /// <param name="refAttachable">The detached object.</param>
        protected override void HandleAttachmentDetached(IIFWAttachable refAttachable)
        {
            base.HandleAttachmentDetached(refAttachable);

            // Only a Source that is the detached object itself is cleared; a source obtained
            // through a binding stays in place.
            if (Source == refAttachable)
            {
                Source = null;
            }
        }

        /// <summary>
        /// Update source binding.
        /// </summary>
        protected void UpdateSourceBinding()
        {
            // Returns early, leaving m_bNeedToCreateSourceBinding set, when the model is not an
            // EventTriggerModel or nothing is attached. Each helper receives this trigger, the
            // property name "Source" and the attached composite, and its result is assigned
            // through the Source setter.
            EventTriggerModel refEventTriggerModel = Model as EventTriggerModel;
            if (refEventTriggerModel == null)
                return;

            if (AttachedObject == null)
                return;

            if (refEventTriggerModel.Source is SharedContractPropertyValueModel)
            {
                Source = PresentationHelper.BindValueToFullSharedContract(refEventTriggerModel.Source as SharedContractPropertyValueModel,
                                                                          this, "Source",
                                                                          AttachedObject as IIFWComposite);
            }
            else if (refEventTriggerModel.Source is ExternalAssetPropertyValueModel)
            {
                Source = PresentationHelper.BindValueToFullExternalAsset(refEventTriggerModel.Source as ExternalAssetPropertyValueModel,
                                                                         this, "Source",
                                                                         AttachedObject as IIFWComposite);
            }
            else if (refEventTriggerModel.Source is VisualPropertyValueModel)
            {
                Source = PresentationHelper.BindValueToFullVisualPropertyPath(refEventTriggerModel.Source as VisualPropertyValueModel,
                                                                              this, "Source",
                                                                              AttachedObject as IIFWComposite);
            }
            else if (refEventTriggerModel.Source is BindingPropertyValueModel)
            {
                Source = PresentationHelper.BindValueToRelativeVisualPropertyPath(refEventTriggerModel.Source as BindingPropertyValueModel,
                                                                                  this, "Source",
                                                                                  AttachedObject as IIFWComposite);
            }

            // Cleared after every attempt that got past the checks, even when the Source model
            // matched none of the four kinds.
            m_bNeedToCreateSourceBinding = false;
        }

        #endregion Model

        /// <summary>
        /// Starts at the enum's default value until set or synchronized from the model.
        /// </summary>
        protected IFWCompositePartTypes m_eCompositePartType;

        /// <summary>
        /// Backing field for Source. Reading it directly bypasses the setter's validation and
        /// binding.
        /// </summary>
        protected object m_refSource;
    }
}
