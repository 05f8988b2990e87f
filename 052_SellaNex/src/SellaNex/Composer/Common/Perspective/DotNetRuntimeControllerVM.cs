/*
 * Connects composer-side model objects to live view-model instances so that a runtime controller
 * can read, write, watch and preview them. Property listeners registered through
 * ListenCompositePropertyChanges are kept per part in one of three maps (domain, visual,
 * container). The controller subscribes to a part's events once and fans each change out to the
 * multicast handler stored for that property name, and UnlistenCompositePropertyChanges undoes
 * this by listener id. Temporary instances for remote models and assets are built from the
 * component, view and container libraries and reference-counted, and asset instances are cached by
 * model until their count drops to zero. Action previews are passed to the task scheduler service,
 * and mapping-service events are relayed as runtime-instance added and removed notifications.
 */
using SellaNex.Animations;
using SellaNex.Assets.Assets;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Assets.Visuals;
using SellaNex.Common;
using SellaNex.Composer.Services;
using SellaNex.Dynamic;
using SellaNex.Events;
using SellaNex.Presentation.Actions;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.Triggers;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.Presentation.ViewModel.Visuals.ExternalAsset;
using SellaNex.Presentation.Visuals.Layer;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Presentation.Visuals.Screen;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace SellaNex.Composer.Common.Perspective
{
    /// <summary>
    /// Instance ids handed out and accepted here are the view-model objects themselves, cast back
    /// with 'as' in each method, so callers must pass ids that came from this controller.
    /// </summary>
    public class DotNetRuntimeControllerVM:AbstractRuntimeControllerVM
    {
        #region Constructors
        /// <summary>
        /// Subscribes to mapping services as they are added, so every mapping service announced
        /// afterwards relays its add and remove notifications through this controller. The player
        /// context service is cast to the concrete PlayerContextService, so the locator must
        /// resolve that type at construction.
        /// </summary>
        public DotNetRuntimeControllerVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            :base(refServicesLocator)
        {
            ServicesLocator = refServicesLocator;

            (ServicesLocator.Resolve<IPlayerContextService>() as PlayerContextService).MappingServiceAdded += OnMappingServiceAdded;
        }


        #endregion //Constructors

        #region Properties
        /// <summary>
        /// Cache of temporary asset instances keyed by their model. It is filled by
        /// CreateTemporaryRuntimeInstance(AssetModel) and consulted first by GetRuntimeInstanceId,
        /// and an entry leaves only when its instance reports ReferencesCount 0.
        /// </summary>
        protected Dictionary<CompositeModel, IFWCompositeVM> m_mapTemporaryModelToInstance = new Dictionary<CompositeModel, IFWCompositeVM>();

        /// <summary>
        /// Map of attribute owners to their property changed events
        /// </summary>
        protected Dictionary<IFWAbstractLibraryItem, Dictionary<string, PropertyChangedEventHandler>> m_mapDomainToPropertyListeners = new Dictionary<IFWAbstractLibraryItem, Dictionary<string, PropertyChangedEventHandler>>();

        /// <summary>
        /// Map of attribute owners to their property changed events
        /// </summary>
        protected Dictionary<IFWAbstractLibraryItem, Dictionary<string, PropertyChangedEventHandler>> m_mapVisualToPropertyListeners = new Dictionary<IFWAbstractLibraryItem, Dictionary<string, PropertyChangedEventHandler>>();

        /// <summary>
        /// Map of attribute owners to their property changed events
        /// </summary>
        protected Dictionary<IFWAbstractLibraryItem, Dictionary<string, PropertyChangedEventHandler>> m_mapContainerToPropertyListeners = new Dictionary<IFWAbstractLibraryItem, Dictionary<string, PropertyChangedEventHandler>>();

        /// <summary>
        /// Map to find which attribute owner and property a listener id corresponds to (useful for unlisten)
        /// </summary>
        protected Dictionary<long, Tuple<IFWAbstractLibraryItem, string, PropertyChangedEventHandler>> m_mapPropertiesListenerToAttributes = new Dictionary<long, Tuple<IFWAbstractLibraryItem, string, PropertyChangedEventHandler>>();

        /// <summary>
        /// Source of listener ids: each ListenCompositePropertyChanges call takes the current value
        /// and increments it, so the first id issued is long.MinValue, the next long.MinValue + 1,
        /// and so on.
        /// </summary>
        protected long m_nNextListenerId = long.MinValue;
        #endregion //Properties

        #region Methods
        /// <summary>
        /// Relays a PropertyChanged from a watched domain part to the handlers registered for that
        /// property name, with this controller as sender; names nobody listens to are ignored. The
        /// sender must be a part present in the domain map, because the indexer is used without a
        /// ContainsKey check.
        /// </summary>
        protected virtual void OnDomainPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dictionary<string, PropertyChangedEventHandler> mapHandlers = m_mapDomainToPropertyListeners[sender as IFWAbstractLibraryItem];
            if (mapHandlers.ContainsKey(e.PropertyName))
            {
                mapHandlers[e.PropertyName](this, new PropertyChangedEventArgs(e.PropertyName)); //Copy event args to be certain not to disturb other listeners with eventual modifications
            }
        }

        /// <summary>
        /// A dynamic property appearing on a domain part is reported to its listeners as a change
        /// of that property name, so they see the same notification as for a static property.
        /// </summary>
        protected void OnDomainDynamicPropertyAdded(object sender, IFWGenericEventArgs<IFWDynamicPropertyInfo> e)
        {
            Dictionary<string, PropertyChangedEventHandler> mapHandlers = m_mapDomainToPropertyListeners[sender as IFWAbstractLibraryItem];
            if (mapHandlers.ContainsKey(e.Param.Name))
            {
                mapHandlers[e.Param.Name](this, new PropertyChangedEventArgs(e.Param.Name)); //Copy event args to be certain not to disturb other listeners with eventual modifications
            }
        }

        /// <summary>
        /// Same relay for a removed dynamic property, but this one first checks that the sender is
        /// still registered in the domain map and does nothing otherwise.
        /// </summary>
        protected void OnDomainDynamicPropertyRemoved(object sender, IFWGenericEventArgs<IFWDynamicPropertyInfo> e)
        {
            if(m_mapDomainToPropertyListeners.ContainsKey(sender as IFWAbstractLibraryItem))
            {
                Dictionary<string, PropertyChangedEventHandler> mapHandlers = m_mapDomainToPropertyListeners[sender as IFWAbstractLibraryItem];
                if (mapHandlers.ContainsKey(e.Param.Name))
                {
                    mapHandlers[e.Param.Name](this, new PropertyChangedEventArgs(e.Param.Name)); //Copy event args to be certain not to disturb other listeners with eventual modifications
                }
            }
        }

        /// <summary>
        /// Dynamic value changes carry only the property name in Param, which is used directly as
        /// the lookup key.
        /// </summary>
        protected void OnDomainDynamicPropertyValueChanged(object sender, IFWGenericEventArgs<string> e)
        {
            Dictionary<string, PropertyChangedEventHandler> mapHandlers = m_mapDomainToPropertyListeners[sender as IFWAbstractLibraryItem];
            if (mapHandlers.ContainsKey(e.Param))
            {
                mapHandlers[e.Param](this, new PropertyChangedEventArgs(e.Param)); //Copy event args to be certain not to disturb other listeners with eventual modifications
            }
        }

        /// <summary>
        /// Visual counterpart of OnDomainPropertyChanged, reading m_mapVisualToPropertyListeners;
        /// the sender must have been registered as a visual part.
        /// </summary>
        protected virtual void OnVisualPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dictionary<string, PropertyChangedEventHandler> mapHandlers = m_mapVisualToPropertyListeners[sender as IFWAbstractLibraryItem];
            if (mapHandlers.ContainsKey(e.PropertyName))
            {
                mapHandlers[e.PropertyName](this, new PropertyChangedEventArgs(e.PropertyName)); //Copy event args to be certain not to disturb other listeners with eventual modifications
            }
        }

        /// <summary>
        /// Visual dynamic-property events follow the domain pattern: added, removed and value
        /// changes all reach the listeners as a plain PropertyChanged for that name, and the sender
        /// must be in the visual map.
        /// </summary>
        protected void OnVisualDynamicPropertyAdded(object sender, IFWGenericEventArgs<IFWDynamicPropertyInfo> e)
        {
            Dictionary<string, PropertyChangedEventHandler> mapHandlers = m_mapVisualToPropertyListeners[sender as IFWAbstractLibraryItem];
            if (mapHandlers.ContainsKey(e.Param.Name))
            {
                mapHandlers[e.Param.Name](this, new PropertyChangedEventArgs(e.Param.Name)); //Copy event args to be certain not to disturb other listeners with eventual modifications
            }
        }

        protected void OnVisualDynamicPropertyRemoved(object sender, IFWGenericEventArgs<IFWDynamicPropertyInfo> e)
        {
            Dictionary<string, PropertyChangedEventHandler> mapHandlers = m_mapVisualToPropertyListeners[sender as IFWAbstractLibraryItem];
            if (mapHandlers.ContainsKey(e.Param.Name))
            {
                mapHandlers[e.Param.Name](this, new PropertyChangedEventArgs(e.Param.Name)); //Copy event args to be certain not to disturb other listeners with eventual modifications
            }
        }

        protected void OnVisualDynamicPropertyValueChanged(object sender, IFWGenericEventArgs<string> e)
        {
            Dictionary<string, PropertyChangedEventHandler> mapHandlers = m_mapVisualToPropertyListeners[sender as IFWAbstractLibraryItem];
            if (mapHandlers.ContainsKey(e.Param))
            {
                mapHandlers[e.Param](this, new PropertyChangedEventArgs(e.Param)); //Copy event args to be certain not to disturb other listeners with eventual modifications
            }
        }

        /// <summary>
        /// Container counterpart, reading m_mapContainerToPropertyListeners. Each of the four
        /// container relays indexes the map directly, so the sender must still be registered when
        /// the event fires.
        /// </summary>
        protected virtual void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dictionary<string, PropertyChangedEventHandler> mapHandlers = m_mapContainerToPropertyListeners[sender as IFWAbstractLibraryItem];
            if (mapHandlers.ContainsKey(e.PropertyName))
            {
                mapHandlers[e.PropertyName](this, new PropertyChangedEventArgs(e.PropertyName)); //Copy event args to be certain not to disturb other listeners with eventual modifications
            }
        }

        protected void OnContainerDynamicPropertyAdded(object sender, IFWGenericEventArgs<IFWDynamicPropertyInfo> e)
        {
            Dictionary<string, PropertyChangedEventHandler> mapHandlers = m_mapContainerToPropertyListeners[sender as IFWAbstractLibraryItem];
            if (mapHandlers.ContainsKey(e.Param.Name))
            {
                mapHandlers[e.Param.Name](this, new PropertyChangedEventArgs(e.Param.Name)); //Copy event args to be certain not to disturb other listeners with eventual modifications
            }
        }

        protected void OnContainerDynamicPropertyRemoved(object sender, IFWGenericEventArgs<IFWDynamicPropertyInfo> e)
        {
            Dictionary<string, PropertyChangedEventHandler> mapHandlers = m_mapContainerToPropertyListeners[sender as IFWAbstractLibraryItem];
            if (mapHandlers.ContainsKey(e.Param.Name))
            {
                mapHandlers[e.Param.Name](this, new PropertyChangedEventArgs(e.Param.Name)); //Copy event args to be certain not to disturb other listeners with eventual modifications
            }
        }

        protected void OnContainerDynamicPropertyValueChanged(object sender, IFWGenericEventArgs<string> e)
        {
            Dictionary<string, PropertyChangedEventHandler> mapHandlers = m_mapContainerToPropertyListeners[sender as IFWAbstractLibraryItem];
            if (mapHandlers.ContainsKey(e.Param))
            {
                mapHandlers[e.Param](this, new PropertyChangedEventArgs(e.Param)); //Copy event args to be certain not to disturb other listeners with eventual modifications
            }
        }

        /// <summary>
        /// Hooks each newly announced mapping service so its mapping changes reach the base
        /// controller's notifications; a null service in the event is ignored.
        /// </summary>
        protected void OnMappingServiceAdded(object sender, IFWGenericEventArgs<ComposerCompositeMappingService> args)
        {
            if(args.Param != null)
            {
                args.Param.MappingAdded += OnMappingServiceMappingAdded;
                args.Param.MappingRemoved += OnMappingServiceMappingRemoved;
            }
        }

        /// <summary>
        /// Relays a new model-to-view-model mapping as a runtime instance added notification,
        /// passing the model and its composite view model.
        /// </summary>
        protected void OnMappingServiceMappingAdded(object sender, IFWGenericEventArgs<CompositeModel, IFWCompositeVM> e)
        {
            IFWCompositeVM refComposite = e.SecondParam;
            RaiseCompositeRuntimeInstanceAdded(e.FirstParam, refComposite);
        }

        /// <summary>
        /// Removal counterpart, forwarding the same model and view-model pair.
        /// </summary>
        protected void OnMappingServiceMappingRemoved(object sender, IFWGenericEventArgs<CompositeModel, IFWCompositeVM> e)
        {
            RaiseCompositeRuntimeInstanceRemoved(e.FirstParam, e.SecondParam);
        }

        /// <summary>
        /// Drops a cached temporary asset once its ReferencesCount property changes to 0. It
        /// unsubscribes first so that later changes on the released instance are not seen, then
        /// finds the model by scanning the cache for the entry whose value is this instance. Other
        /// property names, or a count above 0, leave the cache as it is.
        /// </summary>
        protected void OnTemporaryCompositePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IFWCompositeVM refComposite = sender as IFWCompositeVM;
            if(refComposite != null && e.PropertyName == "ReferencesCount" && refComposite.ReferencesCount == 0)
            {
                refComposite.PropertyChanged -= OnTemporaryCompositePropertyChanged;
                CompositeModel refModel = m_mapTemporaryModelToInstance.Where(item => (item.Value == refComposite)).Select(item => item.Key).FirstOrDefault();
                if(refModel != null)
                {
                    m_mapTemporaryModelToInstance.Remove(refModel);
                }
            }
        }

        /// <summary>
        /// Temporary instances take priority: a model cached by
        /// CreateTemporaryRuntimeInstance(AssetModel) returns that instance, otherwise the mapping
        /// service's composite view model for the model is returned.
        /// </summary>
        public override object GetRuntimeInstanceId(CompositeModel refModel)
        {
            if(m_mapTemporaryModelToInstance.ContainsKey(refModel))
            {
                return m_mapTemporaryModelToInstance[refModel];
            }    
            
            return ServicesLocator.Resolve<IModelVMCompositeMappingService>().GetCompositeVM(refModel);
        }

        /// <summary>
        /// Gives back one reference taken by CreateTemporaryRuntimeInstance. For cached assets, the
        /// release that brings ReferencesCount to 0 also removes the cache entry through
        /// OnTemporaryCompositePropertyChanged. Objects that are not IFWCompositeVM are ignored.
        /// </summary>
        public override void ReleaseTemporaryRuntimeInstance(object objInstance)
        {
            if (objInstance is IFWCompositeVM)
            {
                (objInstance as IFWCompositeVM).RemoveReference();
            }
        }

        /// <summary>
        /// Finds the action view model for an action model. It takes the enclosing trigger and that
        /// trigger's enclosing composite, and gets the composite's view model from the mapping
        /// service. It then picks the attached trigger view model whose Model is that trigger, and
        /// finally the action whose Model is refModel. Null is returned when the composite has no
        /// view model, no attached trigger matches or no action matches. Temporary instances are
        /// not searched here.
        /// </summary>
        public override object GetRuntimeInstanceId(ActionModel refModel)
        {
            //We check if the model is attached to a visual :
            TriggerModel refTriggerModel = refModel.FindAncestor<TriggerModel>(true);
            CompositeModel refVisualModel = refTriggerModel.FindAncestor<CompositeModel>(true);
            IFWCompositeVM refVisualVM = ServicesLocator.Resolve<IModelVMCompositeMappingService>().GetCompositeVM(refVisualModel);
            if (refVisualVM != null)
            {
                AbstractTriggerVM refTriggerVM = refVisualVM.Attachments.Where(item => (item is AbstractTriggerVM && (item as AbstractTriggerVM).Model == refTriggerModel)).Select(item => item as AbstractTriggerVM).FirstOrDefault();
                if (refTriggerVM != null)
                {
                    return refTriggerVM.Actions.Where(item => (item.Model == refModel)).FirstOrDefault();
                }
            }

            return null;
        }

        /// <summary>
        /// The part type is converted to the composite part enumeration and the read is passed on;
        /// the returned flag and value are those of GetPartPropertyValue.
        /// </summary>
        public override bool GetCompositeProperty(object objInstanceId, PartEnumType ePartEnumType, string strPropertyName, out object objValue)
        {
            objValue = null;

            return (objInstanceId as IFWCompositeVM).GetPartPropertyValue(ConvertPartEnumType(ePartEnumType), strPropertyName, out objValue);
        }
        
        public override bool SetCompositeProperty(object objInstanceId, PartEnumType ePartEnumType, string strPropertyName, object objValue)
        {
            // Writes go through the same part conversion; the result is SetPartPropertyValue's own
            // success flag.
            return (objInstanceId as IFWCompositeVM).SetPartPropertyValue(ConvertPartEnumType(ePartEnumType), strPropertyName, objValue);
        }

        /// <summary>
        /// Resolves a binding path against one part of a composite. The leading word picks the part
        /// ('Domain', 'View' for the visual part, 'Container'), and the text after the first '/' is
        /// evaluated as an absolute-source binding on that part. For example, 'View/Opacity'
        /// evaluates 'Opacity' on the visual part and returns true, while 'Style/Color' matches no
        /// prefix and returns false with a null value.
        /// </summary>
        public override bool EvaluateCompositeBinding(object objInstanceId, string strBindingPath, out object objValue)
        {
            objValue = null;

            IFWCompositeVM refComposite = (objInstanceId as IFWCompositeVM);
            IFWAbstractLibraryItem refPart = null;
            if (strBindingPath.StartsWith("Domain"))
            {
                refPart = refComposite.GetPart(IFWCompositePartTypes.Domain);
            }
            else if (strBindingPath.StartsWith("View"))
            {
                refPart = refComposite.GetPart(IFWCompositePartTypes.Visual);
            }
            else if (strBindingPath.StartsWith("Container"))
            {
                refPart = refComposite.GetPart(IFWCompositePartTypes.Container);
            }

            // A recognised prefix whose part is missing on the composite also returns false.
            if (refPart != null)
            {
                // A path with no '/', such as 'Domain', is passed on whole as the binding path.
                if (strBindingPath.Contains('/'))
                {
                    strBindingPath = strBindingPath.Substring(strBindingPath.IndexOf('/') + 1);
                }

                objValue = ServicesLocator.Resolve<IIFWBindingService>().EvaluateBinding(new IFWBindingInfos(refPart, strBindingPath, null, null, IFWBindingSourceType.AbsoluteSource, refComposite));
                // True means only that a part was found; the evaluated value may still be null.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the instance's PauseSynchronization flag, so the id must implement IModelConsumer.
        /// RestartSynchronisation clears the same flag, and calls do not nest: one restart undoes
        /// any number of pauses.
        /// </summary>
        public override void PauseSynchronisation(object objInstanceId)
        {
            (objInstanceId as IModelConsumer).PauseSynchronization = true;
        }

        public override void RestartSynchronisation(object objInstanceId)
        {
            (objInstanceId as IModelConsumer).PauseSynchronization = false;
        }

        /// <summary>
        /// Registers refHandler for one property of one part of a composite and returns an id for
        /// UnlistenCompositePropertyChanges. The first listener on a part subscribes this
        /// controller to the part's PropertyChanged and, for dynamic types, to its three
        /// dynamic-property events. Later listeners only add to the per-name multicast delegate.
        /// Each successful registration takes a tagged reference on the part, which the matching
        /// unlisten releases.
        /// </summary>
        public override long ListenCompositePropertyChanges(object objInstanceId, PartEnumType ePartEnumType, string strPropertyName, PropertyChangedEventHandler refHandler)
        {
            // The id is consumed even when the part turns out to be null; such an id gets no entry
            // in m_mapPropertiesListenerToAttributes, so unlistening it later does nothing.
            long nListenerId = m_nNextListenerId++;
            IFWAbstractLibraryItem refPart = (objInstanceId as IFWCompositeVM).GetPart(ConvertPartEnumType(ePartEnumType));
            if (refPart != null)
            {
                refPart.AddReference("DNRC_LCPC");

                // ePartEnumType must be Domain, Visual or Container, since only these select a map
                // for the lookup below.
                Dictionary<IFWAbstractLibraryItem, Dictionary<string, PropertyChangedEventHandler>> mapPartsToProperties = null;
                if (ePartEnumType == PartEnumType.Domain)
                {
                    mapPartsToProperties = m_mapDomainToPropertyListeners;
                }
                else if (ePartEnumType == PartEnumType.Visual)
                {
                    mapPartsToProperties = m_mapVisualToPropertyListeners;
                }
                else if (ePartEnumType == PartEnumType.Container)
                {
                    mapPartsToProperties = m_mapContainerToPropertyListeners;
                }

                Dictionary<string, PropertyChangedEventHandler> mapProperties = null;
                // Event subscription happens only when the part has no entry yet, so a part is
                // hooked once however many properties or listeners are registered on it.
                if (!mapPartsToProperties.ContainsKey(refPart))
                {
                    mapProperties = new Dictionary<string, PropertyChangedEventHandler>();

                    if (ePartEnumType == PartEnumType.Domain)
                    {
                        refPart.PropertyChanged += OnDomainPropertyChanged;
                        if (refPart is IIFWDynamicType)
                        {
                            (refPart as IIFWDynamicType).DynamicPropertyAdded += OnDomainDynamicPropertyAdded;
                            (refPart as IIFWDynamicType).DynamicPropertyRemoved += OnDomainDynamicPropertyRemoved;
                            (refPart as IIFWDynamicType).DynamicPropertyValueChanged += OnDomainDynamicPropertyValueChanged;
                        }
                    }
                    else if (ePartEnumType == PartEnumType.Visual)
                    {
                        refPart.PropertyChanged += OnVisualPropertyChanged;
                        if (refPart is IIFWDynamicType)
                        {
                            (refPart as IIFWDynamicType).DynamicPropertyAdded += OnVisualDynamicPropertyAdded;
                            (refPart as IIFWDynamicType).DynamicPropertyRemoved += OnVisualDynamicPropertyRemoved;
                            (refPart as IIFWDynamicType).DynamicPropertyValueChanged += OnVisualDynamicPropertyValueChanged;
                        }
                    }
                    else if (ePartEnumType == PartEnumType.Container)
                    {
                        refPart.PropertyChanged += OnContainerPropertyChanged;
                        if (refPart is IIFWDynamicType)
                        {
                            (refPart as IIFWDynamicType).DynamicPropertyAdded += OnContainerDynamicPropertyAdded;
                            (refPart as IIFWDynamicType).DynamicPropertyRemoved += OnContainerDynamicPropertyRemoved;
                            (refPart as IIFWDynamicType).DynamicPropertyValueChanged += OnContainerDynamicPropertyValueChanged;
                        }
                    }

                    mapPartsToProperties[refPart] = mapProperties;
                }
                else
                {
                    mapProperties = mapPartsToProperties[refPart];
                }

                // A first handler for a name is stored as it is; further handlers are combined
                // into the same multicast delegate, so one change notification invokes all of them
                // in registration order.
                PropertyChangedEventHandler refExistingHandler = null;
				if (!mapProperties.ContainsKey(strPropertyName))
				{
                    refExistingHandler = refHandler;
				    mapProperties[strPropertyName] = refExistingHandler;
				}
				else
				{
				    mapProperties[strPropertyName] += refHandler;
				}

                // The tuple keeps the part, the name and the exact handler, so the unlisten can
                // remove this one delegate without the caller supplying them again.
                m_mapPropertiesListenerToAttributes[nListenerId] = new Tuple<IFWAbstractLibraryItem, string, PropertyChangedEventHandler>(refPart, strPropertyName, refHandler);
            }

            return nListenerId;
        }

        /// <summary>
        /// Reverses one ListenCompositePropertyChanges call; unknown ids are ignored. The map is
        /// chosen from the part's PartType rather than from the enum used when listening, so both
        /// must agree for the handler to be found.
        /// </summary>
        public override void UnlistenCompositePropertyChanges(long nListenerId)
        {
            Tuple<IFWAbstractLibraryItem, string, PropertyChangedEventHandler> tupleInfo;
            if(m_mapPropertiesListenerToAttributes.TryGetValue(nListenerId, out tupleInfo))
            {
                IFWAbstractLibraryItem refPart = tupleInfo.Item1;
                string strPropertyName = tupleInfo.Item2;
                PropertyChangedEventHandler refHandler = tupleInfo.Item3;

                Dictionary<IFWAbstractLibraryItem, Dictionary<string, PropertyChangedEventHandler>> mapPartsToProperties = null;
                if (refPart.PartType == IFWCompositePartTypes.Domain)
                {
                    mapPartsToProperties = m_mapDomainToPropertyListeners;
                }
                else if (refPart.PartType == IFWCompositePartTypes.Visual)
                {
                    mapPartsToProperties = m_mapVisualToPropertyListeners;
                }
                else if (refPart.PartType == IFWCompositePartTypes.Container)
                {
                    mapPartsToProperties = m_mapContainerToPropertyListeners;
                }

                if(mapPartsToProperties != null && mapPartsToProperties.ContainsKey(refPart))
                {
                    Dictionary<string, PropertyChangedEventHandler> mapProperties = mapPartsToProperties[refPart];
                    // Removing the delegate leaves the other handlers for the name in place. When
                    // the last one goes the result is null and the name is dropped, and a part
                    // with no names left loses its event subscriptions and its map entry,
                    // mirroring the first-listener branch of the listen method. Example: with two
                    // listeners on 'Text' of one domain part, the first unlisten leaves one
                    // handler, and the second empties the name and, if no other names remain,
                    // unhooks the part.
                    mapProperties[strPropertyName] -= refHandler;
                    if (mapProperties[strPropertyName] == null)
                    {
                        mapProperties.Remove(strPropertyName);
                        if (mapProperties.Count == 0)
                        {
                            if (refPart.PartType == IFWCompositePartTypes.Domain)
                            {
                                refPart.PropertyChanged -= OnDomainPropertyChanged;
                                if (refPart is IIFWDynamicType)
                                {
                                    (refPart as IIFWDynamicType).DynamicPropertyAdded -= OnDomainDynamicPropertyAdded;
                                    (refPart as IIFWDynamicType).DynamicPropertyRemoved -= OnDomainDynamicPropertyRemoved;
                                    (refPart as IIFWDynamicType).DynamicPropertyValueChanged -= OnDomainDynamicPropertyValueChanged;
                                }
                            }
                            else if (refPart.PartType == IFWCompositePartTypes.Visual)
                            {
                                refPart.PropertyChanged -= OnVisualPropertyChanged;
                                if (refPart is IIFWDynamicType)
                                {
                                    (refPart as IIFWDynamicType).DynamicPropertyAdded -= OnVisualDynamicPropertyAdded;
                                    (refPart as IIFWDynamicType).DynamicPropertyRemoved -= OnVisualDynamicPropertyRemoved;
                                    (refPart as IIFWDynamicType).DynamicPropertyValueChanged -= OnVisualDynamicPropertyValueChanged;
                                }
                            }
                            else if (refPart.PartType == IFWCompositePartTypes.Container)
                            {
                                refPart.PropertyChanged -= OnContainerPropertyChanged;
                                if (refPart is IIFWDynamicType)
                                {
                                    (refPart as IIFWDynamicType).DynamicPropertyAdded -= OnContainerDynamicPropertyAdded;
                                    (refPart as IIFWDynamicType).DynamicPropertyRemoved -= OnContainerDynamicPropertyRemoved;
                                    (refPart as IIFWDynamicType).DynamicPropertyValueChanged -= OnContainerDynamicPropertyValueChanged;
                                }
                            }

                            mapPartsToProperties.Remove(refPart);
                        }
                    }
                }

                m_mapPropertiesListenerToAttributes.Remove(nListenerId);

                // Releases the tagged reference taken at listen time, after the id entry is
                // removed; this runs even when no map entry was found for the part.
                refPart.RemoveReference("DNRC_LCPC");
            }
        }

        /// <summary>
        /// Action previews are tasks in the scheduler service; stopping them is handed to its
        /// CancelAllTasks.
        /// </summary>
        public override void StopAllActionPreviews()
        {
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().CancelAllTasks();
        }

        /// <summary>
        /// StartActionPreview calls made between this and StopBatchActionPreviewsRegistrations are
        /// registered with the scheduler inside one batch registration.
        /// </summary>
        public override void StartBatchActionPreviewsRegistration()
        {
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();
        }

        /// <summary>
        /// Wraps the action view model in a scheduled invoke task and queues it. objInstance should
        /// be an id from GetRuntimeInstanceId(ActionModel), since anything other than an
        /// AbstractActionVM becomes a null action.
        /// </summary>
        public override void StartActionPreview(object objInstance)
        {
            ScheduledInvokeActionTask refTask = new ScheduledInvokeActionTask(objInstance as AbstractActionVM, null);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTask);
        }

        public override void StopBatchActionPreviewsRegistrations()
        {
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
        }

        /// <summary>
        /// The scheduler is cast to ComposerTasksSchedulerService for its pending-task flag and for
        /// watcher registration, so this and the two watcher methods need that concrete scheduler
        /// registered.
        /// </summary>
        public override bool HasPendingActionPreviews()
        {
            var tasksSchedulerService = ServicesLocator.Resolve<IIFWTasksSchedulerService>();
            return (tasksSchedulerService as ComposerTasksSchedulerService).HasPendingTasks;
        }

        public override void RegisterActionPreviewWatcher(RuntimeActionPreviewWatcher refTasksWatcher)
        {
            var tasksSchedulerService = ServicesLocator.Resolve<IIFWTasksSchedulerService>();
            (tasksSchedulerService as ComposerTasksSchedulerService).RegisterTasksWatcher(refTasksWatcher);
        }

        public override void UnregisterActionPreviewWatcher(RuntimeActionPreviewWatcher refTasksWatcher)
        {
            var tasksSchedulerService = ServicesLocator.Resolve<IIFWTasksSchedulerService>();
            (tasksSchedulerService as ComposerTasksSchedulerService).UnregisterTasksWatcher(refTasksWatcher);
        }

        /// <summary>
        /// Returns null, not an empty list, when no export interface service is registered;
        /// otherwise it returns the model of each export interface view model, in the service's
        /// order.
        /// </summary>
        public override List<ExternalAssetModel> GetAvailableExportInterfaces()
        {
            if (!ServicesLocator.HasServiceForInterface<IPlayerExportInterfaceService>())
                return null;

            List<ExternalAssetVM> refItems = ServicesLocator.Resolve<IPlayerExportInterfaceService>().GetExportInterfaces();

            return refItems.Select(refItem => refItem.Model).ToList();
        }

        #endregion //Methods

        #region Overrides
        /// <summary>
        /// Builds a detached asset view model from the remote model's expected names: a domain
        /// component and an asset view from their libraries, and a container interface. Unlike
        /// assets from AssetModel it is not cached, so each call builds a new instance.
        /// </summary>
        protected override object CreateTemporaryRuntimeInstance(RemoteAssetModel refModel)
        {
            IFWAssetVM refAsset = new IFWAssetVM();
            refAsset.ServicesLocator = ServicesLocator;
            refAsset.DomainComponent = ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().Create(ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(refModel.ExpectedDomain));
            refAsset.AssetView = ServicesLocator.Resolve<IIFWAssetViewsLibrary>().Create(ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(refModel.ExpectedVisual));
            // The container interface takes four library lookups in order: the parent collection
            // infos, their container family type, the variation named by ExpectedContainer, then
            // the interface for that family and variation.
            IFWCollectionViewInfos refParentCollectionInfos = ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetInfos(refModel.ExpectedParentCollection);
            Type refContainerFamilyType = refParentCollectionInfos.ContainerFamilyType;
            IFWContainerFamilyInfos refFamilyInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerFamilyInfos(refContainerFamilyType);
            IFWContainerVariationInfos refVariationInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerVariationInfos(refModel.ExpectedContainer);
            IFWContainerInterfaceInfos refContainerInterfaceInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerInterfaceInfos(refFamilyInfos, refVariationInfos, true);
            refAsset.ContainerInterface = ServicesLocator.Resolve<IIFWContainersLibrary>().CreateContainerInterface(refContainerInterfaceInfos);

            // The single reference taken here is the one ReleaseTemporaryRuntimeInstance gives
            // back.
            refAsset.AddReference();

            return refAsset;
        }

        /// <summary>
        /// Same container resolution as the remote asset, but the instance carries a collection
        /// view instead of a domain and an asset view. Each call creates a new, uncached instance
        /// with one reference.
        /// </summary>
        protected override object CreateTemporaryRuntimeInstance(RemoteCollectionModel refModel)
        {
            IFWCollectionVM refCollection = new IFWCollectionVM();
            refCollection.ServicesLocator = ServicesLocator;
            refCollection.CollectionView = ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().Create(ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetInfos(refModel.ExpectedVisual));
            IFWCollectionViewInfos refParentCollectionInfos = ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetInfos(refModel.ExpectedParentCollection);
            Type refContainerFamilyType = refParentCollectionInfos.ContainerFamilyType;
            IFWContainerFamilyInfos refFamilyInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerFamilyInfos(refContainerFamilyType);
            IFWContainerVariationInfos refVariationInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerVariationInfos(refModel.ExpectedContainer);
            IFWContainerInterfaceInfos refContainerInterfaceInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerInterfaceInfos(refFamilyInfos, refVariationInfos, true);
            refCollection.ContainerInterface = ServicesLocator.Resolve<IIFWContainersLibrary>().CreateContainerInterface(refContainerInterfaceInfos);

            refCollection.AddReference();

            return refCollection;
        }

        /// <summary>
        /// Builds or reuses a temporary asset for a real asset model. The domain is looked up by
        /// the model's Domain data as text, and the container family is always that of the
        /// 'Pinboard' collection, whatever collection the asset belongs to. The first call caches
        /// the instance and watches its PropertyChanged for cleanup, and later calls for the same
        /// model add a reference to the cached instance. For example, two calls for one model
        /// return the same object and need two ReleaseTemporaryRuntimeInstance calls before the
        /// cache entry is removed.
        /// </summary>
        protected override object CreateTemporaryRuntimeInstance(AssetModel refModel)
        {
            if(!m_mapTemporaryModelToInstance.ContainsKey(refModel))
            {
                Presentation.ViewModel.Visuals.Asset.AssetVM refAsset = new Presentation.ViewModel.Visuals.Asset.AssetVM();
                refAsset.ServicesLocator = ServicesLocator;
                refAsset.Model = refModel;
                refAsset.DomainComponent = ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().Create(ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(refModel.Domain.Data.ToString()));
                refAsset.AssetView = ServicesLocator.Resolve<IIFWAssetViewsLibrary>().Create(ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(refModel.Visual));
                IFWCollectionViewInfos refParentCollectionInfos = ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetInfos("Pinboard");
                Type refContainerFamilyType = refParentCollectionInfos.ContainerFamilyType;
                IFWContainerFamilyInfos refFamilyInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerFamilyInfos(refContainerFamilyType);
                IFWContainerVariationInfos refVariationInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerVariationInfos(refModel.Container);
                IFWContainerInterfaceInfos refContainerInterfaceInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerInterfaceInfos(refFamilyInfos, refVariationInfos, true);
                refAsset.ContainerInterface = ServicesLocator.Resolve<IIFWContainersLibrary>().CreateContainerInterface(refContainerInterfaceInfos);
    
                refAsset.AddReference();

                refAsset.PropertyChanged += OnTemporaryCompositePropertyChanged;
                //From here, ((CompositeModel)refAsset.Model).RuntimeInstance will be null because it is not bound to this runtime controller
                m_mapTemporaryModelToInstance[refModel] = refAsset;

                return refAsset;
            }
            else
            {
                IFWCompositeVM refCompositeVM = m_mapTemporaryModelToInstance[refModel];
                refCompositeVM.AddReference();

                return refCompositeVM;
            }
        }

        /// <summary>
        /// Layer, screen and presentation temporaries get only their view (none, for the
        /// presentation) and one reference each; none of them is cached, so each call returns a new
        /// instance.
        /// </summary>
        protected override object CreateTemporaryRuntimeInstance(RemoteLayerModel refModel)
        {
            LayerVM refLayer = new LayerVM(ServicesLocator);
            refLayer.ServicesLocator = ServicesLocator;
            refLayer.CollectionView = ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().Create(ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetInfos(refModel.ExpectedVisual));

            refLayer.AddReference();

            return refLayer;
        }

        /// <summary>
        /// The screen view comes from the player views library rather than from the collection
        /// views library used for layers.
        /// </summary>
        protected override object CreateTemporaryRuntimeInstance(RemoteSpaceModel refModel)
        {
            ScreenVM refScreen = new ScreenVM();
            refScreen.ServicesLocator = ServicesLocator;
            refScreen.ScreenView = ServicesLocator.Resolve<IPlayerViewsLibrary>().CreateScreenView(ServicesLocator.Resolve<IPlayerViewsLibrary>().GetScreenInfos(refModel.ExpectedVisual));

            refScreen.AddReference();

            return refScreen;
        }

        protected override object CreateTemporaryRuntimeInstance(RemotePresentationModel refModel)
        {
            PresentationVM refPresentation = new PresentationVM();
            refPresentation.ServicesLocator = ServicesLocator;

            refPresentation.AddReference();

            return refPresentation;
        }

        /// <summary>
        /// Maps the controller's part enumeration onto the composite part types one to one; any
        /// other value falls back to Domain.
        /// </summary>
        protected IFWCompositePartTypes ConvertPartEnumType(PartEnumType ePartType)
        {
            if(ePartType == PartEnumType.Container)
            {
                return IFWCompositePartTypes.Container;
            }
            else if(ePartType == PartEnumType.Domain)
            {
                return IFWCompositePartTypes.Domain;
            }
            else if(ePartType == PartEnumType.Visual)
            {
                return IFWCompositePartTypes.Visual;
            }

            return IFWCompositePartTypes.Domain; //Whatever
        }

        #endregion //Overrides
    }
}
