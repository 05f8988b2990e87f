/*
 * Defines three value types that describe containers, domain components and asset visual styles,
 * and an abstract base class that wraps a composer backend. Subclasses answer the abstract query
 * methods, such as the available styles, converters and components and the property, event, method
 * and gesture definitions of a composite. When definitions, containers or readiness change,
 * subclasses call the protected Notify methods. Listeners register through the public Bind and
 * Listen methods, which keep delegates in per-id lists inside ten dictionaries keyed by composite
 * or runtime instance id. The Notify methods look up an id's list and call each delegate in
 * registration order, and the Unbind methods drop an id's entry once its list is empty.
 */
namespace SellaNex.Composer.Wrapper
{
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.SystemCore.Reflection;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Structure defining the informations of a container and its collectionView.
    /// </summary>
    public struct WrapperInstanceContainer
    {
        /// <summary>
        /// Because this is a struct, default(WrapperInstanceContainer) holds null in both strings,
        /// and assigning it copies the value, so changing a returned instance does not change what
        /// the wrapper holds.
        /// </summary>
        public string CollectionViewName { get; set; }
        public string Container { get; set; }
    }

    /// <summary>
    /// Structure defining the informations of a domain component.
    /// </summary>
    public struct WrapperDomainComponentInfo
    {
        /// <summary>
        /// Plain data record returned in lists by GetAvailableDomainComponents; nothing in this
        /// class reads its fields.
        /// </summary>
        public string Name { get; set; }
        public string DomainName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Structure defining the informations of a asset visual style.
    /// </summary>
    public struct WrapperAssetVisualStyleInfo
    {
        /// <summary>
        /// Priority is held as a plain int; no code here sorts or compares by it, so any ordering
        /// is left to whoever reads GetAvailableAssetVisualStyles.
        /// </summary>
        public int Priority { get; set; }
        public string Name { get; set; }
        public string DomainName { get; set; }
        public string ViewName { get; set; }
        public string StyleName { get; set; }
        public string Icon { get; set; }
        public string IconOver { get; set; }
        public string BigIcon { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Like every bool in a default-constructed struct, IsBrowsable is false unless an
        /// implementation sets it.
        /// </summary>
        public bool IsBrowsable { get; set; }
    }

    /// <summary>
    /// Abstract class to wrap IFS Composer.
    /// </summary>
    public abstract class AbstractPlayerWrapper
    {
        #region Attributes	

        /// <summary>
        /// Registry of listeners for property additions. Each key is a composite id matched by its
        /// Equals and GetHashCode, and each value is the ordered list of delegates bound to it. A
        /// list is created on the first bind and removed when it becomes empty.
        /// </summary>
        protected Dictionary<object, List<CompositePropertyDefinitionsAddedDelegate>> m_mapCompositeToPropertyDefinitionAddedListener =
            new Dictionary<object, List<CompositePropertyDefinitionsAddedDelegate>>();

        /// <summary>
        /// Registry of listeners for property removals, kept in the same way as the additions map
        /// above but filled only through the removed-event bind methods.
        /// </summary>
        protected Dictionary<object, List<CompositePropertyDefinitionsRemovedDelegate>> m_mapCompositeToPropertyDefinitionRemovedListener =
            new Dictionary<object, List<CompositePropertyDefinitionsRemovedDelegate>>();

        /// <summary>
        /// Event-definition additions, keyed by composite id; read only by
        /// NotifyCompositeEventAdded.
        /// </summary>
        protected Dictionary<object, List<CompositeEventDefinitionsAddedDelegate>> m_mapCompositeToEventDefinitionAddedListener =
            new Dictionary<object, List<CompositeEventDefinitionsAddedDelegate>>();

        /// <summary>
        /// Event-definition removals, keyed by composite id; read only by
        /// NotifyCompositeEventRemoved.
        /// </summary>
        protected Dictionary<object, List<CompositeEventDefinitionsRemovedDelegate>> m_mapCompositeToEventDefinitionRemovedListener =
            new Dictionary<object, List<CompositeEventDefinitionsRemovedDelegate>>();

        /// <summary>
        /// Method-definition additions, keyed by composite id; read only by
        /// NotifyCompositeMethodAdded.
        /// </summary>
        protected Dictionary<object, List<CompositeMethodDefinitionsAddedDelegate>> m_mapCompositeToMethodDefinitionAddedListener =
            new Dictionary<object, List<CompositeMethodDefinitionsAddedDelegate>>();

        /// <summary>
        /// Method-definition removals, keyed by composite id; read only by
        /// NotifyCompositeMethodRemoved.
        /// </summary>
        protected Dictionary<object, List<CompositeMethodDefinitionsRemovedDelegate>> m_mapCompositeToMethodDefinitionRemovedListener =
            new Dictionary<object, List<CompositeMethodDefinitionsRemovedDelegate>>();

        /// <summary>
        /// Listeners for combined property, event and method additions; these are separate from the
        /// three single-kind maps, so a delegate bound here is not called by the single-kind Notify
        /// methods.
        /// </summary>
        protected Dictionary<object, List<CompositePropertyEventMethodDefinitionsAddedDelegate>> m_mapCompositeToPropertyEventMethodDefinitionAddedListener =
            new Dictionary<object, List<CompositePropertyEventMethodDefinitionsAddedDelegate>>();

        /// <summary>
        /// Listeners for combined removals; as with the combined additions map, these are reached
        /// only through NotifyCompositePropertyEventMethodRemoved.
        /// </summary>
        protected Dictionary<object, List<CompositePropertyEventMethodDefinitionsRemovedDelegate>> m_mapCompositeToPropertyEventMethodDefinitionRemovedListener =
            new Dictionary<object, List<CompositePropertyEventMethodDefinitionsRemovedDelegate>>();

        /// <summary>
        /// The bind and unbind methods key this map by a runtime instance id, while
        /// NotifyCompositeContainerChanged looks it up by its refCompositeId parameter, so the
        /// notifying code must pass an id object equal to the one listeners bound with.
        /// </summary>
        protected Dictionary<object, List<ContainerChangedDelegate>> m_mapCompositeToContainerChangedListener =
            new Dictionary<object, List<ContainerChangedDelegate>>();

        /// <summary>
        /// Readiness handlers per runtime instance id, filled by ListenCompositeIsReadyChanged and
        /// read by NotifyRuntimeIdIsReadyChanged.
        /// </summary>
        protected Dictionary<object, List<IFWPropertyChangedEventHandler<bool>>> m_mapRuntimeIdToIsReadyChangedListeners =
            new Dictionary<object, List<IFWPropertyChangedEventHandler<bool>>>();
        #endregion


        #region Wrapping methods


        /// <summary>
        /// Subclasses return the loading indicators the backend offers; the base class never calls
        /// this or any other abstract query method itself.
        /// </summary>
        public abstract List<WrapperLoadingIndicatorInfo> GetAvailableLoadingIndicators();

        /// <summary>
        /// Get available native converters.
        /// </summary>
        public abstract List<WrapperNativeConverterInfos> GetAvailableNativeConverters();


        /// <summary>
        /// Get available domain components.
        /// </summary>
        public abstract List<WrapperDomainComponentInfo> GetAvailableDomainComponents();


        /// <summary>
        /// Get available asset visual styles.
        /// </summary>
        public abstract List<WrapperAssetVisualStyleInfo> GetAvailableAssetVisualStyles();


        /// <summary>
        /// Get available collection visual styles.
        /// </summary>
        public abstract List<WrapperCollectionVisualStyleInfo> GetAvailableCollectionVisualStyles();


        /// <summary>
        /// Get available space visual styles.
        /// </summary>
        public abstract List<WrapperSpaceVisualStyleInfo> GetAvailableSpaceVisualStyles();


        /// <summary>
        /// Get available container styles.
        /// </summary>
        public abstract List<WrapperContainerStyleInfo> GetAvailableContainerStyles();


        /// <summary>
        /// Get property definitions of a composite.
        /// </summary>
        public abstract List<WrapperPropertyInfo> GetCompositePropertyDefinitions(object refCompositeId);


        /// <summary>
        /// Get event definitions of a composite.
        /// </summary>
        public abstract List<WrapperEventInfo> GetCompositeEventDefinitions(object refCompositeId);


        /// <summary>
        /// Get method definitions of a composite.
        /// </summary>
        public abstract List<WrapperMethodInfo> GetCompositeMethodDefinitions(object refCompositeId);

        /// <summary>
        /// Properties, events and methods have listener maps here, but gestures have neither a map
        /// nor a Notify method, so callers see gesture changes only by calling this again.
        /// </summary>
        public abstract List<WrapperGestureInfos> GetCompositeGestureDefinitions(object refCompositeId);


        /// <summary>
        ///  Get if a container property is in a variation.
        /// </summary>
        public abstract bool IsContainerPropertyInVariation(string strContainerName, string strPropertyName);
        /// <summary>
        /// Reports the container and collection view of a runtime instance, which is the same
        /// struct that NotifyCompositeContainerChanged sends, possibly null, to listeners added
        /// with BindToContainerChanged.
        /// </summary>
        public abstract WrapperInstanceContainer GetCompositeContainerInfo(object refRuntimeInstanceId);

        /// <summary>
        /// Lets callers poll the current readiness of a runtime instance; later changes arrive
        /// through handlers added with ListenCompositeIsReadyChanged.
        /// </summary>
        public abstract bool IsRuntimeInstanceReady(Object objRuntimeInstanceId);

        #endregion


        #region Notification methods

        /// <summary>
        /// Notify that a property definition has been added on a composite.
        /// </summary>
        protected void NotifyCompositePropertyAdded(object refCompositeId
            , PartEnumType ePartType, IFWPropertyInfo refPropertyInfo)
        {
            // Pairs the single definition with its part type so that this overload can reuse the
            // list-based delivery below; listeners always receive a list, here one with exactly
            // one element.
            WrapperPropertyInfo refProperty = new WrapperPropertyInfo()
            {
                PartType = ePartType,
                PropertyInfos = refPropertyInfo
            };

            List<WrapperPropertyInfo> refList = new List<WrapperPropertyInfo>();
            refList.Add(refProperty);

            // Because the list has one element, the empty-list guard in the overload below always
            // passes, and delivery depends only on whether any listeners are bound to
            // refCompositeId.
            NotifyCompositePropertyAdded(refCompositeId, refList);
        }

        /// <summary>
        /// Notify that properties definition has been added on a composite.
        /// </summary>
        protected void NotifyCompositePropertyAdded(object refCompositeId
            , List<WrapperPropertyInfo> lstPropertyInfos)
        {
            // Nothing is delivered for an empty list or for an id with no bound listeners, and a
            // null list makes Count() throw ArgumentNullException. The loop enumerates the stored
            // list itself, so a delegate that binds or unbinds a property-added listener for the
            // same id during its call makes the enumerator throw InvalidOperationException.
            if (lstPropertyInfos.Count() != 0)
                if (m_mapCompositeToPropertyDefinitionAddedListener.ContainsKey(refCompositeId))
                    foreach (CompositePropertyDefinitionsAddedDelegate dlgDelegate in m_mapCompositeToPropertyDefinitionAddedListener[refCompositeId])
                    {
                        // Every delegate receives the same list instance, so a change one listener
                        // makes to it is seen by later listeners and by the caller.
                        dlgDelegate(refCompositeId, lstPropertyInfos);
                    }
        }


        /// <summary>
        /// Notify that a property definition has been removed on a composite.
        /// </summary>
        protected void NotifyCompositePropertyRemoved(object refCompositeId
            , PartEnumType ePartType, string strPropertyName)
        {
            // A removal carries only the part type and the property name, whereas an addition
            // carries the full IFWPropertyInfo.
            WrappedRemovedProperty refProperty = new WrappedRemovedProperty()
            {
                PartType = ePartType,
                PropertyName = strPropertyName
            };

            List<WrappedRemovedProperty> refList = new List<WrappedRemovedProperty>();
            refList.Add(refProperty);

            // Passes a one-element list on, so bound removal listeners are called exactly once
            // each for this name.
            NotifyCompositePropertyRemoved(refCompositeId, refList);
        }

        /// <summary>
        /// Notify that properties definition has been removed on a composite.
        /// </summary>
        protected void NotifyCompositePropertyRemoved(object refCompositeId
            , List<WrappedRemovedProperty> lstPropertyInfos)
        {
            // The same guards apply as for additions: empty lists and ids without listeners are
            // skipped, and the live list is enumerated, so listeners must not change the
            // removed-property bindings for this id while being called.
            if (lstPropertyInfos.Count() != 0)
                if (m_mapCompositeToPropertyDefinitionRemovedListener.ContainsKey(refCompositeId))
                    foreach (CompositePropertyDefinitionsRemovedDelegate dlgDelegate in m_mapCompositeToPropertyDefinitionRemovedListener[refCompositeId])
                    {
                        // All removal listeners for the id share this one list, in the order they
                        // were bound.
                        dlgDelegate(refCompositeId, lstPropertyInfos);
                    }
        }

        /// <summary>
        /// Notify that a event definition has been added on a composite.
        /// </summary>
        protected void NotifyCompositeEventAdded(object refCompositeId
            , PartEnumType ePartType, IFWEventInfo refEventInfo)
        {
            // Wraps the event definition with its part type, following the same single-to-list
            // pattern as the property overloads.
            WrapperEventInfo refEvent = new WrapperEventInfo()
            {
                PartType = ePartType,
                EventInfos = refEventInfo
            };

            List<WrapperEventInfo> refList = new List<WrapperEventInfo>();
            refList.Add(refEvent);

            // Sends one element through the list overload, so listeners do not need to handle a
            // single-item form.
            NotifyCompositeEventAdded(refCompositeId, refList);
        }

        /// <summary>
        /// Notify that events definition has been added on a composite.
        /// </summary>
        protected void NotifyCompositeEventAdded(object refCompositeId
            , List<WrapperEventInfo> lstEventInfos)
        {
            // For example, a list of three event infos reaches each bound delegate once as a
            // whole, not as three separate calls; an empty list reaches no one.
            if (lstEventInfos.Count() != 0)
                if (m_mapCompositeToEventDefinitionAddedListener.ContainsKey(refCompositeId))
                    foreach (CompositeEventDefinitionsAddedDelegate dlgDelegate in m_mapCompositeToEventDefinitionAddedListener[refCompositeId])
                    {
                        // The stored list is enumerated directly, so binding or unbinding for this
                        // id from inside a handler throws InvalidOperationException.
                        dlgDelegate(refCompositeId, lstEventInfos);
                    }
        }


        /// <summary>
        /// Notify that a event definition has been removed on a composite.
        /// </summary>
        protected void NotifyCompositeEventRemoved(object refCompositeId
            , PartEnumType ePartType, string strEventName)
        {
            // An event removal is identified only by part type and event name, so listeners must
            // match on the name to find what disappeared.
            WrappedRemovedEvent refEvent = new WrappedRemovedEvent()
            {
                PartType = ePartType,
                EventName = strEventName
            };

            List<WrappedRemovedEvent> refList = new List<WrappedRemovedEvent>();
            refList.Add(refEvent);

            // The one-element list always passes the emptiness check below.
            NotifyCompositeEventRemoved(refCompositeId, refList);
        }

        /// <summary>
        /// Notify that events definition has been removed on a composite.
        /// </summary>
        protected void NotifyCompositeEventRemoved(object refCompositeId
            , List<WrappedRemovedEvent> lstEventInfos)
        {
            // Skips empty lists and ids with no listeners; a null list throws at Count().
            if (lstEventInfos.Count() != 0)
                if (m_mapCompositeToEventDefinitionRemovedListener.ContainsKey(refCompositeId))
                    foreach (CompositeEventDefinitionsRemovedDelegate dlgDelegate in m_mapCompositeToEventDefinitionRemovedListener[refCompositeId])
                    {
                        // Delegates run in the order they were bound, and each receives the same
                        // list reference.
                        dlgDelegate(refCompositeId, lstEventInfos);
                    }
        }


        /// <summary>
        /// Notify that a method definition has been added on a composite.
        /// </summary>
        protected void NotifyCompositeMethodAdded(object refCompositeId
            , PartEnumType ePartType, IFWMethodInfo refMethodInfo)
        {
            // Builds the one-entry payload for a single method definition before the list overload
            // is used.
            WrapperMethodInfo refMethod = new WrapperMethodInfo()
            {
                PartType = ePartType,
                MethodInfos = refMethodInfo
            };

            List<WrapperMethodInfo> refList = new List<WrapperMethodInfo>();
            refList.Add(refMethod);

            // Funnels the single method through the list-based path, so both overloads reach the
            // same set of listeners.
            NotifyCompositeMethodAdded(refCompositeId, refList);
        }

        /// <summary>
        /// Notify that methods definition has been added on a composite.
        /// </summary>
        protected void NotifyCompositeMethodAdded(object refCompositeId
            , List<WrapperMethodInfo> lstMethodInfos)
        {
            // With two listeners L1 and L2 bound to id A, a non-empty list for A calls L1 then L2;
            // the same list for an id B that has no listeners does nothing.
            if (lstMethodInfos.Count() != 0)
                if (m_mapCompositeToMethodDefinitionAddedListener.ContainsKey(refCompositeId))
                    foreach (CompositeMethodDefinitionsAddedDelegate dlgDelegate in m_mapCompositeToMethodDefinitionAddedListener[refCompositeId])
                    {
                        // Enumerates the live delegate list, so listeners must not change the
                        // method-added bindings for this id during the call.
                        dlgDelegate(refCompositeId, lstMethodInfos);
                    }
        }


        /// <summary>
        /// Notify that a method definition has been removed on a composite.
        /// </summary>
        protected void NotifyCompositeMethodRemoved(object refCompositeId
            , PartEnumType ePartType, string strMethodName)
        {
            // A method removal carries the part type and method name only.
            WrappedRemovedMethod refMethod = new WrappedRemovedMethod()
            {
                PartType = ePartType,
                MethodName = strMethodName
            };

            List<WrappedRemovedMethod> refList = new List<WrappedRemovedMethod>();
            refList.Add(refMethod);

            // Sends the single removal through the list overload, whose guards decide whether
            // anything is delivered.
            NotifyCompositeMethodRemoved(refCompositeId, refList);
        }

        /// <summary>
        /// Notify that methods definition has been removed on a composite.
        /// </summary>
        protected void NotifyCompositeMethodRemoved(object refCompositeId
            , List<WrappedRemovedMethod> lstMethodInfos)
        {
            // An empty removal list or an id without listeners produces no calls.
            if (lstMethodInfos.Count() != 0)
                if (m_mapCompositeToMethodDefinitionRemovedListener.ContainsKey(refCompositeId))
                    foreach (CompositeMethodDefinitionsRemovedDelegate dlgDelegate in m_mapCompositeToMethodDefinitionRemovedListener[refCompositeId])
                    {
                        // Each removal listener receives the id and the shared list.
                        dlgDelegate(refCompositeId, lstMethodInfos);
                    }
        }

        /// <summary>
        /// Notify that properties definition, events definition and methods definition has been added on a composite.
        /// </summary>
        protected void NotifyCompositePropertyEventMethodAdded(object refCompositeId
            , List<WrapperPropertyInfo> lstPropertyInfos, List<WrapperEventInfo> lstEventInfos, List<WrapperMethodInfo> lstMethodInfos)
        {
            // Notifies when at least one of the three lists is non-empty. For example, two
            // properties with no events and no methods still notifies, and each delegate then
            // receives all three lists, empties included. When lstPropertyInfos is non-empty the
            // || short-circuits, so the other two lists are not counted here.
            if (lstPropertyInfos.Count() != 0 || lstEventInfos.Count() != 0 || lstMethodInfos.Count() != 0)
                if (m_mapCompositeToPropertyEventMethodDefinitionAddedListener.ContainsKey(refCompositeId))
                {
                    // ToList copies the delegates first, so a listener may bind or unbind for this
                    // id during its callback without breaking the loop. Such changes apply from
                    // the next notification, and a delegate removed mid-loop is still called this
                    // time if it was in the copy.
                    List<CompositePropertyEventMethodDefinitionsAddedDelegate> listdlgDelegate = m_mapCompositeToPropertyEventMethodDefinitionAddedListener[refCompositeId].ToList();
                    foreach (CompositePropertyEventMethodDefinitionsAddedDelegate dlgDelegate in listdlgDelegate)
                    {
                        // All three lists go to every delegate together, so listeners receive the
                        // whole batch in a single call.
                        dlgDelegate(refCompositeId
                            , lstPropertyInfos, lstEventInfos, lstMethodInfos);
                    }
                }
        }

        /// <summary>
        /// Notify that properties definition, events definition and methods definition has been removed on a composite.
        /// </summary>
        protected void NotifyCompositePropertyEventMethodRemoved(object refCompositeId
            , List<WrappedRemovedProperty> lstPropertyInfos, List<WrappedRemovedEvent> lstEventInfos, List<WrappedRemovedMethod> lstMethodInfos)
        {
            // As with combined additions, one non-empty list is enough to notify, and the empty
            // ones are passed along unchanged.
            if (lstPropertyInfos.Count() != 0 || lstEventInfos.Count() != 0 || lstMethodInfos.Count() != 0)
                if (m_mapCompositeToPropertyEventMethodDefinitionRemovedListener.ContainsKey(refCompositeId))
                {
                    // This iterates a snapshot for the same reason as the combined additions: if a
                    // listener unbinds itself and empties the stored list, which removes the key,
                    // the loop still finishes over the copy.
                    List<CompositePropertyEventMethodDefinitionsRemovedDelegate> listdlgDelegate = m_mapCompositeToPropertyEventMethodDefinitionRemovedListener[refCompositeId].ToList();
                    foreach (CompositePropertyEventMethodDefinitionsRemovedDelegate dlgDelegate in listdlgDelegate)
                    {
                        // Each listener receives the property, event and method removals of this
                        // batch in one call.
                        dlgDelegate(refCompositeId
                            , lstPropertyInfos, lstEventInfos, lstMethodInfos);
                    }
                }
        }

        /// <summary>
        /// Notify that the container of a composite has changed.
        /// </summary>
        protected void NotifyCompositeContainerChanged(object refCompositeId
                                                       , WrapperInstanceContainer? refWrapperInstanceContainer)
        {
            // Unlike the definition notifications, there is no emptiness check here: every call
            // reaches the bound listeners, and a null refWrapperInstanceContainer is passed
            // through as it is. The stored list is enumerated directly.
            if (m_mapCompositeToContainerChangedListener.ContainsKey(refCompositeId))
                foreach (ContainerChangedDelegate dlgDelegate in m_mapCompositeToContainerChangedListener[refCompositeId])
                {
                    dlgDelegate(refCompositeId, refWrapperInstanceContainer);
                }
        }

        /// <summary>
        /// Raises a readiness change for one runtime instance, with this wrapper as the sender. Old
        /// and new values are not compared, so a call with (false, false) still notifies and
        /// delivers arguments holding false and false.
        /// </summary>
        protected void NotifyRuntimeIdIsReadyChanged(Object objRuntimeInstanceId, bool bOldValue, bool bNewValue)
        {
            if (m_mapRuntimeIdToIsReadyChangedListeners.ContainsKey(objRuntimeInstanceId))
            {
                // Copying the handler list lets a handler unlisten itself during the callback
                // without disturbing the loop or the handlers that follow it.
                var list = m_mapRuntimeIdToIsReadyChangedListeners[objRuntimeInstanceId].ToList();

                foreach (var dlgDelegate in list)
                {
                    // A fresh arguments object is created for each handler, so handlers never
                    // share one instance.
                    dlgDelegate(this, new IFWPropertyChangedEventArgs<bool>(bOldValue, bNewValue));
                }
            }
        }
        #endregion


        #region Binding and unbinding methods

        /// <summary>
        /// Bind to the composite definitions added event.
        /// </summary>
        public virtual void BindToCompositePropertyDefinitionsAddedEvent(object refCompositeId, CompositePropertyDefinitionsAddedDelegate dlgDelegate)
        {
            // Creates the id's list on the first bind. There is no duplicate check, so binding the
            // same delegate twice to one id makes it fire twice per notification.
            if (!m_mapCompositeToPropertyDefinitionAddedListener.ContainsKey(refCompositeId))
            {
                m_mapCompositeToPropertyDefinitionAddedListener[refCompositeId] =
                    new List<CompositePropertyDefinitionsAddedDelegate>();
            }

            // Appending keeps the registration order, which is the order the Notify methods call
            // delegates in.
            m_mapCompositeToPropertyDefinitionAddedListener[refCompositeId].Add(dlgDelegate);
        }

        /// <summary>
        /// Unbind from the composite definitions added event.
        /// </summary>
        public virtual void UnbindFromCompositePropertyDefinitionsAddedEvent(object refCompositeId, CompositePropertyDefinitionsAddedDelegate dlgDelegate)
        {
            // Unbinding an id that was never bound, or a delegate not in its list, does nothing.
            // List.Remove drops only the first equal delegate: after binding D twice to id A, the
            // first unbind leaves [D] and keeps A, and the second empties the list and removes A.
            if (m_mapCompositeToPropertyDefinitionAddedListener.ContainsKey(refCompositeId))
            {
                List<CompositePropertyDefinitionsAddedDelegate> refListDelegates =
                    m_mapCompositeToPropertyDefinitionAddedListener[refCompositeId];
                refListDelegates.Remove(dlgDelegate);
                // Removing the emptied entry leaves nothing behind for the id, and the next bind
                // for it starts a fresh list.
                if (refListDelegates.Count() == 0)
                {
                    m_mapCompositeToPropertyDefinitionAddedListener.Remove(refCompositeId);
                }
            }
        }




        /// <summary>
        /// Bind to the composite definitions removed event.
        /// </summary>
        public virtual void BindToCompositePropertyDefinitionsRemovedEvent(object refCompositeId, CompositePropertyDefinitionsRemovedDelegate dlgDelegate)
        {
            // Same create-on-first-bind rule as the added-event binder, applied to the
            // property-removed map.
            if (!m_mapCompositeToPropertyDefinitionRemovedListener.ContainsKey(refCompositeId))
            {
                m_mapCompositeToPropertyDefinitionRemovedListener[refCompositeId] =
                    new List<CompositePropertyDefinitionsRemovedDelegate>();
            }

            m_mapCompositeToPropertyDefinitionRemovedListener[refCompositeId].Add(dlgDelegate);
        }

        /// <summary>
        /// Unbind from the composite definitions removed event.
        /// </summary>
        public virtual void UnbindFromCompositePropertyDefinitionsRemovedEvent(object refCompositeId, CompositePropertyDefinitionsRemovedDelegate dlgDelegate)
        {
            // Delegates compare equal when their target and method match, so a new delegate made
            // from the same instance method and object unbinds the one that was bound.
            if (m_mapCompositeToPropertyDefinitionRemovedListener.ContainsKey(refCompositeId))
            {
                List<CompositePropertyDefinitionsRemovedDelegate> refListDelegates =
                    m_mapCompositeToPropertyDefinitionRemovedListener[refCompositeId];
                refListDelegates.Remove(dlgDelegate);
                if (refListDelegates.Count() == 0)
                {
                    m_mapCompositeToPropertyDefinitionRemovedListener.Remove(refCompositeId);
                }
            }
        }


        /// <summary>
        /// Bind to the composite definitions added event.
        /// </summary>
        public virtual void BindToCompositeEventDefinitionsAddedEvent(object refCompositeId, CompositeEventDefinitionsAddedDelegate dlgDelegate)
        {
            // Event-added listeners get their own list per composite id, independent of the
            // property maps.
            if (!m_mapCompositeToEventDefinitionAddedListener.ContainsKey(refCompositeId))
            {
                m_mapCompositeToEventDefinitionAddedListener[refCompositeId] =
                    new List<CompositeEventDefinitionsAddedDelegate>();
            }

            m_mapCompositeToEventDefinitionAddedListener[refCompositeId].Add(dlgDelegate);
        }

        /// <summary>
        /// Unbind from the composite definitions added event.
        /// </summary>
        public virtual void UnbindFromCompositeEventDefinitionsAddedEvent(object refCompositeId, CompositeEventDefinitionsAddedDelegate dlgDelegate)
        {
            // Only the first matching delegate is removed; any duplicates bound earlier stay until
            // they are unbound separately.
            if (m_mapCompositeToEventDefinitionAddedListener.ContainsKey(refCompositeId))
            {
                List<CompositeEventDefinitionsAddedDelegate> refListDelegates =
                    m_mapCompositeToEventDefinitionAddedListener[refCompositeId];
                refListDelegates.Remove(dlgDelegate);
                if (refListDelegates.Count() == 0)
                {
                    m_mapCompositeToEventDefinitionAddedListener.Remove(refCompositeId);
                }
            }
        }



        /// <summary>
        /// Bind to the composite definitions removed event.
        /// </summary>
        public virtual void BindToCompositeEventDefinitionsRemovedEvent(object refCompositeId, CompositeEventDefinitionsRemovedDelegate dlgDelegate)
        {
            // The list is created lazily here too, so an id appears in this map only after its
            // first removal listener is bound.
            if (!m_mapCompositeToEventDefinitionRemovedListener.ContainsKey(refCompositeId))
            {
                m_mapCompositeToEventDefinitionRemovedListener[refCompositeId] =
                    new List<CompositeEventDefinitionsRemovedDelegate>();
            }

            m_mapCompositeToEventDefinitionRemovedListener[refCompositeId].Add(dlgDelegate);
        }

        /// <summary>
        /// Unbind from the composite definitions removed event.
        /// </summary>
        public virtual void UnbindFromCompositeEventDefinitionsRemovedEvent(object refCompositeId, CompositeEventDefinitionsRemovedDelegate dlgDelegate)
        {
            // The key is dropped when the last event-removed listener leaves, and a later bind
            // recreates it.
            if (m_mapCompositeToEventDefinitionRemovedListener.ContainsKey(refCompositeId))
            {
                List<CompositeEventDefinitionsRemovedDelegate> refListDelegates =
                    m_mapCompositeToEventDefinitionRemovedListener[refCompositeId];
                refListDelegates.Remove(dlgDelegate);
                if (refListDelegates.Count() == 0)
                {
                    m_mapCompositeToEventDefinitionRemovedListener.Remove(refCompositeId);
                }
            }
        }



        /// <summary>
        /// Bind to the composite definitions added event.
        /// </summary>
        public virtual void BindToCompositeMethodDefinitionsAddedEvent(object refCompositeId, CompositeMethodDefinitionsAddedDelegate dlgDelegate)
        {
            // Method-added listeners are appended in order, and the same delegate may be bound
            // more than once.
            if (!m_mapCompositeToMethodDefinitionAddedListener.ContainsKey(refCompositeId))
            {
                m_mapCompositeToMethodDefinitionAddedListener[refCompositeId] =
                    new List<CompositeMethodDefinitionsAddedDelegate>();
            }

            m_mapCompositeToMethodDefinitionAddedListener[refCompositeId].Add(dlgDelegate);
        }

        /// <summary>
        /// Unbind from the composite definitions added event.
        /// </summary>
        public virtual void UnbindFromCompositeMethodDefinitionsAddedEvent(object refCompositeId, CompositeMethodDefinitionsAddedDelegate dlgDelegate)
        {
            // A missing id is ignored silently, so calling unbind twice after a single bind is
            // harmless.
            if (m_mapCompositeToMethodDefinitionAddedListener.ContainsKey(refCompositeId))
            {
                List<CompositeMethodDefinitionsAddedDelegate> refListDelegates =
                    m_mapCompositeToMethodDefinitionAddedListener[refCompositeId];
                refListDelegates.Remove(dlgDelegate);
                if (refListDelegates.Count() == 0)
                {
                    m_mapCompositeToMethodDefinitionAddedListener.Remove(refCompositeId);
                }
            }
        }



        /// <summary>
        /// Bind to the composite definitions removed event.
        /// </summary>
        public virtual void BindToCompositeMethodDefinitionsRemovedEvent(object refCompositeId, CompositeMethodDefinitionsRemovedDelegate dlgDelegate)
        {
            // Registers a method-removed listener for the id, creating the list if this is the
            // first one.
            if (!m_mapCompositeToMethodDefinitionRemovedListener.ContainsKey(refCompositeId))
            {
                m_mapCompositeToMethodDefinitionRemovedListener[refCompositeId] =
                    new List<CompositeMethodDefinitionsRemovedDelegate>();
            }

            m_mapCompositeToMethodDefinitionRemovedListener[refCompositeId].Add(dlgDelegate);
        }

        /// <summary>
        /// Unbind from the composite definitions removed event.
        /// </summary>
        public virtual void UnbindFromCompositeMethodDefinitionsRemovedEvent(object refCompositeId, CompositeMethodDefinitionsRemovedDelegate dlgDelegate)
        {
            // The id's entry is removed once its list becomes empty.
            if (m_mapCompositeToMethodDefinitionRemovedListener.ContainsKey(refCompositeId))
            {
                List<CompositeMethodDefinitionsRemovedDelegate> refListDelegates =
                    m_mapCompositeToMethodDefinitionRemovedListener[refCompositeId];
                refListDelegates.Remove(dlgDelegate);
                if (refListDelegates.Count() == 0)
                {
                    m_mapCompositeToMethodDefinitionRemovedListener.Remove(refCompositeId);
                }
            }
        }



        /// <summary>
        /// Bind to the composite definitions added event.
        /// </summary>
        public virtual void BindToCompositePropertyEventMethodDefinitionsAddedEvent(object refCompositeId, CompositePropertyEventMethodDefinitionsAddedDelegate dlgDelegate)
        {
            // Binds to combined additions only; a delegate bound here is not also registered for
            // the single-kind property, event or method notifications.
            if (!m_mapCompositeToPropertyEventMethodDefinitionAddedListener.ContainsKey(refCompositeId))
            {
                m_mapCompositeToPropertyEventMethodDefinitionAddedListener[refCompositeId] =
                    new List<CompositePropertyEventMethodDefinitionsAddedDelegate>();
            }

            m_mapCompositeToPropertyEventMethodDefinitionAddedListener[refCompositeId].Add(dlgDelegate);
        }

        /// <summary>
        /// Unbind from the composite definitions added event.
        /// </summary>
        public virtual void UnbindFromCompositePropertyEventMethodDefinitionsAddedEvent(object refCompositeId, CompositePropertyEventMethodDefinitionsAddedDelegate dlgDelegate)
        {
            // The combined notifications iterate a copy, so calling this from inside a combined
            // callback is allowed and takes effect from the next notification.
            if (m_mapCompositeToPropertyEventMethodDefinitionAddedListener.ContainsKey(refCompositeId))
            {
                List<CompositePropertyEventMethodDefinitionsAddedDelegate> refListDelegates =
                    m_mapCompositeToPropertyEventMethodDefinitionAddedListener[refCompositeId];
                refListDelegates.Remove(dlgDelegate);
                if (refListDelegates.Count() == 0)
                {
                    m_mapCompositeToPropertyEventMethodDefinitionAddedListener.Remove(refCompositeId);
                }
            }
        }



        /// <summary>
        /// Bind to the composite definitions removed event.
        /// </summary>
        public virtual void BindToCompositePropertyEventMethodDefinitionsRemovedEvent(object refCompositeId, CompositePropertyEventMethodDefinitionsRemovedDelegate dlgDelegate)
        {
            // Registers for combined removals, creating the id's list on first use.
            if (!m_mapCompositeToPropertyEventMethodDefinitionRemovedListener.ContainsKey(refCompositeId))
            {
                m_mapCompositeToPropertyEventMethodDefinitionRemovedListener[refCompositeId] =
                    new List<CompositePropertyEventMethodDefinitionsRemovedDelegate>();
            }

            m_mapCompositeToPropertyEventMethodDefinitionRemovedListener[refCompositeId].Add(dlgDelegate);
        }

        /// <summary>
        /// Unbind from the composite definitions removed event.
        /// </summary>
        public virtual void UnbindFromCompositePropertyEventMethodDefinitionsRemovedEvent(object refCompositeId, CompositePropertyEventMethodDefinitionsRemovedDelegate dlgDelegate)
        {
            // Unbinding from combined removals is also allowed inside a callback, because the
            // removal notification iterates a copy.
            if (m_mapCompositeToPropertyEventMethodDefinitionRemovedListener.ContainsKey(refCompositeId))
            {
                List<CompositePropertyEventMethodDefinitionsRemovedDelegate> refListDelegates =
                    m_mapCompositeToPropertyEventMethodDefinitionRemovedListener[refCompositeId];
                refListDelegates.Remove(dlgDelegate);
                if (refListDelegates.Count() == 0)
                {
                    m_mapCompositeToPropertyEventMethodDefinitionRemovedListener.Remove(refCompositeId);
                }
            }
        }



        /// <summary>
        /// Bind to the container changed event.
        /// </summary>
        public virtual void BindToContainerChanged(object refRuntimeInstanceId, ContainerChangedDelegate dlgContainerChanged)
        {
            // Keys this map by the runtime instance id, which NotifyCompositeContainerChanged must
            // later be called with for these listeners to fire.
            if (!m_mapCompositeToContainerChangedListener.ContainsKey(refRuntimeInstanceId))
            {
                m_mapCompositeToContainerChangedListener[refRuntimeInstanceId] =
                    new List<ContainerChangedDelegate>();
            }

            m_mapCompositeToContainerChangedListener[refRuntimeInstanceId].Add(dlgContainerChanged);
        }

        /// <summary>
        /// Unbind from the container changed event.
        /// </summary>
        public virtual void UnbindFromContainerChanged(object refRuntimeInstanceId, ContainerChangedDelegate dlgContainerChanged)
        {
            // NotifyCompositeContainerChanged enumerates the live list, so this must not be called
            // for the same id from within a container-changed callback.
            if (m_mapCompositeToContainerChangedListener.ContainsKey(refRuntimeInstanceId))
            {
                List<ContainerChangedDelegate> refListDelegates = m_mapCompositeToContainerChangedListener[refRuntimeInstanceId];
                refListDelegates.Remove(dlgContainerChanged);
                if (refListDelegates.Count() == 0)
                {
                    m_mapCompositeToContainerChangedListener.Remove(refRuntimeInstanceId);
                }
            }
        }


        /// <summary>
        /// Adds a readiness handler for the instance id; duplicates are kept and called once per
        /// registration.
        /// </summary>
        public virtual void ListenCompositeIsReadyChanged(Object objInstanceId, IFWPropertyChangedEventHandler<bool> refHandler)
        {
            if (!m_mapRuntimeIdToIsReadyChangedListeners.ContainsKey(objInstanceId))
                m_mapRuntimeIdToIsReadyChangedListeners[objInstanceId] = new List<IFWPropertyChangedEventHandler<bool>>();

            m_mapRuntimeIdToIsReadyChangedListeners[objInstanceId].Add(refHandler);
        }

        /// <summary>
        /// Removes the first matching handler and drops the id once no handlers remain; it can be
        /// called from within a readiness callback because notification iterates a copy.
        /// </summary>
        public virtual void UnlistenCompositeIsReadyChanged(Object objInstanceId, IFWPropertyChangedEventHandler<bool> refHandler)
        {
            if (m_mapRuntimeIdToIsReadyChangedListeners.ContainsKey(objInstanceId))
            {
                //unbind
                List<IFWPropertyChangedEventHandler<bool>> refListDelegates = m_mapRuntimeIdToIsReadyChangedListeners[objInstanceId];
                refListDelegates.Remove(refHandler);
                if (refListDelegates.Count() == 0)
                    m_mapRuntimeIdToIsReadyChangedListeners.Remove(objInstanceId);
            }
        }
        #endregion

    }
}
