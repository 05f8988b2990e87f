/*
 * Connects the runtime controller's composites to the composer's wrapper notifications, and
 * answers catalogue queries for styles, converters and components. When the controller announces a
 * composite, the wrapper records whether the composite has parts and subscribes to its part
 * additions and removals. It reports each part's properties, events and methods through Notify
 * calls, and it also watches dynamic parts for members added or removed at run time. Two
 * dictionaries hold the shared state: which composite owns each dynamic part, and the readiness
 * last computed for each composite. The remaining overrides resolve libraries from the services
 * locator and flatten their entries into wrapper info lists for the UI.
 */
using System;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using SellaNex.Assets.Common;
using SellaNex.Assets.Services;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Controls;
using SellaNex.Dynamic;
using SellaNex.Assets.Composites;
using SellaNex.Composer.Wrapper;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;
using SellaNex.Assets.Converters;
using SellaNex.Assets.Infos;
using SellaNex.Presentation.Infos;
using SellaNex.Presentation.Services;
using SellaNex.SystemCore.Reflection;
using System.Linq;


namespace SellaNex.Composer.Common.Perspective
{
    public class DotNetPlayerWrapper : AbstractPlayerWrapper
    {
        #region Attributes

        public IIFWServicesLocator ServicesLocator { get; protected set; }

        public AbstractRuntimeControllerVM RuntimeController { get; protected set; }

        public IDesignPartsLibrary DesignPartLibrary { get; protected set; }

        /// <summary>
        /// Maps each registered dynamic part (an IIFWDynamicType) to the composite that registered
        /// it. The dynamic member handlers receive only the part as sender, so they use this map to
        /// name the composite in their notifications. A part has at most one owner here:
        /// registering it for a second composite overwrites the first entry.
        /// </summary>
        protected Dictionary<IFWAbstractLibraryItem, IFWCompositeVM> m_mapDynamicPartToOwners = new Dictionary<IFWAbstractLibraryItem, IFWCompositeVM>();
        /// <summary>
        /// Holds the readiness last computed for each composite the controller has announced.
        /// Entries are created on add and dropped on remove. The part handlers compare the old and
        /// new values so that they notify only on a change.
        /// </summary>
        protected Dictionary<IFWCompositeVM, bool> m_mapRuntimeInstanceToIsReady = new Dictionary<IFWCompositeVM, bool>();

        #endregion


        #region Constructor

        /// <summary>
        /// The controller must not be null, because its two events are subscribed here. Composites
        /// added before this constructor runs are never seen by this wrapper.
        /// </summary>
        public DotNetPlayerWrapper(IIFWServicesLocator refServicesLocator, AbstractRuntimeControllerVM refRuntimeController, IDesignPartsLibrary refPartDesignLibrary)
        {
            ServicesLocator = refServicesLocator;
            DesignPartLibrary = refPartDesignLibrary;

            RuntimeController = refRuntimeController;
            RuntimeController.CompositeRuntimeInstanceAdded += OnRuntimeControllerCompositeRuntimeInstanceAdded;
            RuntimeController.CompositeRuntimeInstanceRemoved += OnRuntimeControllerCompositeRuntimeInstanceRemoved;
        }

        #endregion


        #region Event handling

        /// <summary>
        /// Entry point for a new runtime instance. The readiness entry is written before PartAdded
        /// is subscribed, because OnCompositePartAdded reads that entry with the indexer and would
        /// throw KeyNotFoundException without it. Parts already present are then registered one by
        /// one, since the subscription made here cannot report them.
        /// </summary>
        protected void OnRuntimeControllerCompositeRuntimeInstanceAdded(object sender, Events.IFWGenericEventArgs<SellaNex.Presentation.Model.Common.CompositeModel, object> e)
        {
            // The event's second parameter carries the runtime instance. A value that is not an
            // IFWCompositeVM becomes null, and the dictionary write below throws on a null key.
            IFWCompositeVM refComposite = e.SecondParam as IFWCompositeVM;

            // Readiness is computed from the current part count. A composite announced with parts
            // starts ready; one announced empty starts not ready and turns ready on its first
            // PartAdded.
            m_mapRuntimeInstanceToIsReady[refComposite] = ComputeAreCompositePartsReady(refComposite);

            refComposite.PartAdded += OnCompositePartAdded;
            refComposite.PartRemoved += OnCompositePartRemoved;

            foreach (KeyValuePair<IFWCompositePartTypes, IFWAbstractLibraryItem> entryPart in refComposite.GetParts())
            {
                RegisterCompositePart(refComposite, entryPart.Value);
            }
        }

        /// <summary>
        /// Mirror of the add handler. PartAdded and PartRemoved are detached first, so no further
        /// part notifications arrive for this composite. One aggregated removal is then reported
        /// for all its parts. Finally the readiness entry is dropped, so IsRuntimeInstanceReady
        /// returns false for this composite.
        /// </summary>
        protected void OnRuntimeControllerCompositeRuntimeInstanceRemoved(object sender, Events.IFWGenericEventArgs<SellaNex.Presentation.Model.Common.CompositeModel, object> e)
        {
            IFWCompositeVM refComposite = e.SecondParam as IFWCompositeVM;

            refComposite.PartAdded -= OnCompositePartAdded;
            refComposite.PartRemoved -= OnCompositePartRemoved;

            UnregisterAllCompositeParts(refComposite);

            m_mapRuntimeInstanceToIsReady.Remove(refComposite);
        }

        /// <summary>
        /// Handles a part attached to a live composite, in this order: a container change for a
        /// screen view, then member registration, then readiness. Readiness is recomputed from the
        /// part count, so the first part moves the composite from false to true and triggers
        /// NotifyRuntimeIdIsReadyChanged(composite, false, true). Later parts leave it true and
        /// send no readiness notice.
        /// </summary>
        protected void OnCompositePartAdded(object sender, Events.IFWGenericEventArgs<IFWAbstractLibraryItem> e)
        {
            // The sender is the composite whose PartAdded event fired. The readiness indexer below
            // requires that composite to have passed through
            // OnRuntimeControllerCompositeRuntimeInstanceAdded.
            IFWCompositeVM refComposite = sender as IFWCompositeVM;
            IFWAbstractLibraryItem refLibraryItem = e.Param;

            PartEnumType ePartType = ConvertPartEnumType(refLibraryItem.PartType);

            // A screen view part can change where the composite sits. The container info is
            // therefore recomputed through GetCompositeContainerInfo and pushed to the composer
            // before the members are registered.
            if (ePartType == PartEnumType.ScreenView)
            {
                NotifyCompositeContainerChanged(refComposite, GetCompositeContainerInfo(refComposite));
            }

            RegisterCompositePart(refComposite, refLibraryItem);

            // Check if is ready
            bool bOldIsReady = m_mapRuntimeInstanceToIsReady[refComposite];
            bool bNewIsReady = ComputeAreCompositePartsReady(refComposite);

            m_mapRuntimeInstanceToIsReady[refComposite] = bNewIsReady;

            // Sending a notice only on a change means repeated additions to an already ready
            // composite produce no readiness events.
            if (bOldIsReady != bNewIsReady)
            {
                NotifyRuntimeIdIsReadyChanged(refComposite, bOldIsReady, bNewIsReady);
            }
        }

        /// <summary>
        /// Handles a part detached from a live composite. Readiness is forced to false rather than
        /// recomputed, so removing one part out of three still reports not ready. The composite
        /// stays not ready until a later PartAdded recomputes readiness from the part count. The
        /// readiness notice goes out before the part's members are withdrawn.
        /// </summary>
        protected void OnCompositePartRemoved(object sender, Events.IFWGenericEventArgs<IFWAbstractLibraryItem> e)
        {
            IFWCompositeVM refComposite = sender as IFWCompositeVM;

            // Check if is ready
            bool bOldIsReady = m_mapRuntimeInstanceToIsReady[refComposite];
            bool bNewIsReady = false;

            m_mapRuntimeInstanceToIsReady[refComposite] = bNewIsReady;

            if (bOldIsReady != bNewIsReady)
            {
                NotifyRuntimeIdIsReadyChanged(refComposite, bOldIsReady, bNewIsReady);
            }
            
            // The part is read from the event arguments only after the readiness update. A
            // ScreenView part again triggers a container recomputation.
            IFWAbstractLibraryItem refLibraryItem = e.Param;

            PartEnumType ePartType = ConvertPartEnumType(refLibraryItem.PartType);

            if (ePartType == PartEnumType.ScreenView)
            {
                NotifyCompositeContainerChanged(refComposite, GetCompositeContainerInfo(refComposite));
            }

            // The part's members are withdrawn last; this step also detaches its dynamic handlers
            // and removes its ownership entry.
            UnregisterCompositePart(refComposite, refLibraryItem);
        }

        /// <summary>
        /// Forwards a property that a dynamic part gained at run time. The work is handed to
        /// InvokeOnUIThread at Normal priority, targeting Application.Current when one exists and
        /// this wrapper otherwise. The ownership dictionary is therefore read inside that callback.
        /// </summary>
        protected void OnCompositePartDynamicPropertyAdded(object sender, Events.IFWGenericEventArgs<IFWDynamicPropertyInfo> e)
        {
            ((object)System.Windows.Application.Current ?? this).InvokeOnUIThread(() =>
            {
                IFWAbstractLibraryItem refLibraryItem = sender as IFWAbstractLibraryItem;

                // The ownership check drops notifications from parts that are no longer
                // registered. The sender must be a library item: any other sender becomes null,
                // and ContainsKey throws on a null key.
                if (m_mapDynamicPartToOwners.ContainsKey(refLibraryItem))
                {
                    // The added-member notification carries the full info object, while the
                    // removal handlers pass only e.Param.Name.
                    NotifyCompositePropertyAdded(m_mapDynamicPartToOwners[refLibraryItem], ConvertPartEnumType(refLibraryItem.PartType), e.Param);
                }

            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Same pattern as the property-added handler. Removals are identified by name only,
        /// matching the WrappedRemoved records built when a part is unregistered.
        /// </summary>
        protected void OnCompositePartDynamicPropertyRemoved(object sender, Events.IFWGenericEventArgs<IFWDynamicPropertyInfo> e)
        {
            ((object)System.Windows.Application.Current ?? this).InvokeOnUIThread(() =>
            {
                IFWAbstractLibraryItem refLibraryItem = sender as IFWAbstractLibraryItem;

                if (m_mapDynamicPartToOwners.ContainsKey(refLibraryItem))
                {
                    NotifyCompositePropertyRemoved(m_mapDynamicPartToOwners[refLibraryItem], ConvertPartEnumType(refLibraryItem.PartType), e.Param.Name);
                }

            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Same dispatch and ownership check as the property handlers, applied to events. The six
        /// dynamic handlers differ only in the member kind and the Notify call they make.
        /// </summary>
        protected void OnCompositePartDynamicEventAdded(object sender, Events.IFWGenericEventArgs<IFWDynamicEventInfo> e)
        {
            ((object)System.Windows.Application.Current ?? this).InvokeOnUIThread(() =>
            {
                IFWAbstractLibraryItem refLibraryItem = sender as IFWAbstractLibraryItem;

                if (m_mapDynamicPartToOwners.ContainsKey(refLibraryItem))
                {
                    NotifyCompositeEventAdded(m_mapDynamicPartToOwners[refLibraryItem], ConvertPartEnumType(refLibraryItem.PartType), e.Param);
                }

            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        protected void OnCompositePartDynamicEventRemoved(object sender, Events.IFWGenericEventArgs<IFWDynamicEventInfo> e)
        {
            ((object)System.Windows.Application.Current ?? this).InvokeOnUIThread(() =>
            {
                IFWAbstractLibraryItem refLibraryItem = sender as IFWAbstractLibraryItem;

                if (m_mapDynamicPartToOwners.ContainsKey(refLibraryItem))
                {
                    NotifyCompositeEventRemoved(m_mapDynamicPartToOwners[refLibraryItem], ConvertPartEnumType(refLibraryItem.PartType), e.Param.Name);
                }

            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Methods follow the same scheme. The added handler passes the full method info, and the
        /// removed handler below passes only the method name.
        /// </summary>
        protected void OnCompositePartDynamicMethodAdded(object sender, Events.IFWGenericEventArgs<IFWDynamicMethodInfo> e)
        {
            ((object)System.Windows.Application.Current ?? this).InvokeOnUIThread(() =>
            {
                IFWAbstractLibraryItem refLibraryItem = sender as IFWAbstractLibraryItem;

                if (m_mapDynamicPartToOwners.ContainsKey(refLibraryItem))
                {
                    NotifyCompositeMethodAdded(m_mapDynamicPartToOwners[refLibraryItem], ConvertPartEnumType(refLibraryItem.PartType), e.Param);
                }

            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        protected void OnCompositePartDynamicMethodRemoved(object sender, Events.IFWGenericEventArgs<IFWDynamicMethodInfo> e)
        {
            ((object)System.Windows.Application.Current ?? this).InvokeOnUIThread(() =>
            {
                IFWAbstractLibraryItem refLibraryItem = sender as IFWAbstractLibraryItem;

                if (m_mapDynamicPartToOwners.ContainsKey(refLibraryItem))
                {
                    NotifyCompositeMethodRemoved(m_mapDynamicPartToOwners[refLibraryItem], ConvertPartEnumType(refLibraryItem.PartType), e.Param.Name);
                }

            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reports every property, event and method of one part in a single
        /// NotifyCompositePropertyEventMethodAdded call, each tagged with the part type converted
        /// by ConvertPartEnumType. The body runs inside InvokeOnUIThread, so the listing reflects
        /// the part at the moment the callback executes. refCompositeId is passed unchanged to the
        /// notification and is cast to IFWCompositeVM only for the ownership map.
        /// </summary>
        private void RegisterCompositePart(object refCompositeId, IFWAbstractLibraryItem refLibraryItem)
        {
            ((object)System.Windows.Application.Current ?? this).InvokeOnUIThread(() =>
            {
                // The type comes from the item's own PartType, not from the composite's dictionary
                // key as in GetCompositePropertyDefinitions. Both go through the same conversion.
                PartEnumType ePartType = ConvertPartEnumType(refLibraryItem.PartType);

                // Each list is built with ToList, so the notification receives fixed lists. A part
                // with no members yields three empty lists, and the notification is still sent.
                List<WrapperPropertyInfo> lstPropertyInfos = refLibraryItem.Infos.ListProperties(refLibraryItem).Select(item => new WrapperPropertyInfo() { PartType = ePartType, PropertyInfos = item }).ToList();
                List<WrapperEventInfo> lstEventInfos = refLibraryItem.Infos.ListEvents(refLibraryItem).Select(item => new WrapperEventInfo() { PartType = ePartType, EventInfos = item }).ToList();
                List<WrapperMethodInfo> lstMethodInfos = refLibraryItem.Infos.ListMethods(refLibraryItem).Select(item => new WrapperMethodInfo() { PartType = ePartType, MethodInfos = item }).ToList();


                NotifyCompositePropertyEventMethodAdded(refCompositeId, lstPropertyInfos, lstEventInfos, lstMethodInfos);


                // Register change on dynamic code
                if (refLibraryItem is IIFWDynamicType)
                {
                    // Only dynamic parts are tracked. The owner is stored before the six handlers
                    // are attached, so any dynamic change forwarded later can find its composite
                    // in the map.
                    m_mapDynamicPartToOwners[refLibraryItem] = refCompositeId as IFWCompositeVM;

                    (refLibraryItem as IIFWDynamicType).DynamicPropertyAdded += OnCompositePartDynamicPropertyAdded;
                    (refLibraryItem as IIFWDynamicType).DynamicPropertyRemoved += OnCompositePartDynamicPropertyRemoved;
                    (refLibraryItem as IIFWDynamicType).DynamicEventAdded += OnCompositePartDynamicEventAdded;
                    (refLibraryItem as IIFWDynamicType).DynamicEventRemoved += OnCompositePartDynamicEventRemoved;
                    (refLibraryItem as IIFWDynamicType).DynamicMethodAdded += OnCompositePartDynamicMethodAdded;
                    (refLibraryItem as IIFWDynamicType).DynamicMethodRemoved += OnCompositePartDynamicMethodRemoved;
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Counterpart of RegisterCompositePart. The part's current members are listed again,
        /// reduced to part type plus name, and withdrawn in one
        /// NotifyCompositePropertyEventMethodRemoved call. Like registration, this runs inside
        /// InvokeOnUIThread.
        /// </summary>
        private void UnregisterCompositePart(object refCompositeId, IFWAbstractLibraryItem refLibraryItem)
        {
            ((object)System.Windows.Application.Current ?? this).InvokeOnUIThread(() =>
            {
                PartEnumType ePartType = ConvertPartEnumType(refLibraryItem.PartType);

                List<SellaNex.Composer.Wrapper.WrappedRemovedProperty> lstWrappedRemovedProperties = refLibraryItem.Infos.ListProperties(refLibraryItem).Select(item => new WrappedRemovedProperty() { PartType = ePartType, PropertyName = item.Name }).ToList();
                List<SellaNex.Composer.Wrapper.WrappedRemovedEvent> lstWrappedRemovedEvents = refLibraryItem.Infos.ListEvents(refLibraryItem).Select(item => new WrappedRemovedEvent() { PartType = ePartType, EventName = item.Name }).ToList();
                List<SellaNex.Composer.Wrapper.WrappedRemovedMethod> lstWrappedRemovedMethods = refLibraryItem.Infos.ListMethods(refLibraryItem).Select(item => new WrappedRemovedMethod() { PartType = ePartType, MethodName = item.Name }).ToList();


                NotifyCompositePropertyEventMethodRemoved(refCompositeId, lstWrappedRemovedProperties, lstWrappedRemovedEvents, lstWrappedRemovedMethods);

                // Register / unregister change on dynamic code
                if (refLibraryItem is IIFWDynamicType)
                {
                    // Removing the ownership entry makes any dynamic callback that runs after this
                    // point fall through its ContainsKey check.
                    m_mapDynamicPartToOwners.Remove(refLibraryItem);

                    (refLibraryItem as IIFWDynamicType).DynamicPropertyAdded -= OnCompositePartDynamicPropertyAdded;
                    (refLibraryItem as IIFWDynamicType).DynamicPropertyRemoved -= OnCompositePartDynamicPropertyRemoved;
                    (refLibraryItem as IIFWDynamicType).DynamicEventAdded -= OnCompositePartDynamicEventAdded;
                    (refLibraryItem as IIFWDynamicType).DynamicEventRemoved -= OnCompositePartDynamicEventRemoved;
                    (refLibraryItem as IIFWDynamicType).DynamicMethodAdded -= OnCompositePartDynamicMethodAdded;
                    (refLibraryItem as IIFWDynamicType).DynamicMethodRemoved -= OnCompositePartDynamicMethodRemoved;
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Tears down every part of a composite at once. It gathers the removed members of all
        /// parts into three lists, so the composer gets one
        /// NotifyCompositePropertyEventMethodRemoved call instead of one per part. For example, two
        /// parts with 3 and 2 properties yield one call carrying 5 property entries.
        /// </summary>
        private void UnregisterAllCompositeParts(IFWCompositeVM refComposite)
        {
            ((object)System.Windows.Application.Current ?? this).InvokeOnUIThread(() =>
            {
                List<SellaNex.Composer.Wrapper.WrappedRemovedProperty> lstWrappedRemovedProperties = new List<SellaNex.Composer.Wrapper.WrappedRemovedProperty>();
                List<SellaNex.Composer.Wrapper.WrappedRemovedEvent> lstWrappedRemovedEvents = new List<SellaNex.Composer.Wrapper.WrappedRemovedEvent>();
                List<SellaNex.Composer.Wrapper.WrappedRemovedMethod> lstWrappedRemovedMethods = new List<SellaNex.Composer.Wrapper.WrappedRemovedMethod>();

                // Parts are read from GetParts when the callback runs, not when the controller
                // raised the removal.
                foreach (IFWAbstractLibraryItem refLibraryItem in refComposite.GetParts().Values)
                {
                    PartEnumType ePartType = ConvertPartEnumType(refLibraryItem.PartType);

                    lstWrappedRemovedProperties.AddRange(refLibraryItem.Infos.ListProperties(refLibraryItem).Select(item => new WrappedRemovedProperty() { PartType = ePartType, PropertyName = item.Name }).ToList());
                    lstWrappedRemovedEvents.AddRange(refLibraryItem.Infos.ListEvents(refLibraryItem).Select(item => new WrappedRemovedEvent() { PartType = ePartType, EventName = item.Name }).ToList());
                    lstWrappedRemovedMethods.AddRange(refLibraryItem.Infos.ListMethods(refLibraryItem).Select(item => new WrappedRemovedMethod() { PartType = ePartType, MethodName = item.Name }).ToList());


                    // Register / unregister change on dynamic code
                    if (refLibraryItem is IIFWDynamicType)
                    {
                        // Dynamic parts lose their ownership entry and all six handlers here as
                        // well, mirroring UnregisterCompositePart.
                        m_mapDynamicPartToOwners.Remove(refLibraryItem);

                        (refLibraryItem as IIFWDynamicType).DynamicPropertyAdded -= OnCompositePartDynamicPropertyAdded;
                        (refLibraryItem as IIFWDynamicType).DynamicPropertyRemoved -= OnCompositePartDynamicPropertyRemoved;
                        (refLibraryItem as IIFWDynamicType).DynamicEventAdded -= OnCompositePartDynamicEventAdded;
                        (refLibraryItem as IIFWDynamicType).DynamicEventRemoved -= OnCompositePartDynamicEventRemoved;
                        (refLibraryItem as IIFWDynamicType).DynamicMethodAdded -= OnCompositePartDynamicMethodAdded;
                        (refLibraryItem as IIFWDynamicType).DynamicMethodRemoved -= OnCompositePartDynamicMethodRemoved;
                    }
                }

                // The single notification is sent even when the composite has no parts; in that
                // case all three lists are empty.
                NotifyCompositePropertyEventMethodRemoved(refComposite, lstWrappedRemovedProperties, lstWrappedRemovedEvents, lstWrappedRemovedMethods);
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        #endregion


        #region Wrapping (retrieving infos to be used in UI)

        /// <summary>
        /// Lists loading indicators from the styles registered for the IIFWLoadingIndicator view
        /// type, one entry per style in the order the library returns them.
        /// </summary>
        public override List<WrapperLoadingIndicatorInfo> GetAvailableLoadingIndicators()
        {
            List<WrapperLoadingIndicatorInfo> refLoadingIndicators = new List<WrapperLoadingIndicatorInfo>();

            List<IFWStyleInfos> lstStyles = ServicesLocator.Resolve<IIFWStylesLibrary>().ListStylesForView(typeof(IIFWLoadingIndicator));

            foreach (IFWStyleInfos infosStyle in lstStyles)
            {
                // Each preview wraps the style's Data cast to ControlTemplate; data of any other
                // type becomes a null template through the as-cast.
                refLoadingIndicators.Add(new WrapperLoadingIndicatorInfo()
                {
                    Name = infosStyle.Name,
                    DisplayName = infosStyle.DisplayedName,
                    Preview = new SellaNex.Composer.Common.Perspective.DotNetLoadingIndicatorPreview(infosStyle.Data as System.Windows.Controls.ControlTemplate)
                });
            }

            return refLoadingIndicators;
        }

        /// <summary>
        /// Copies each native converter from IIFWConvertersService into a wrapper named after the
        /// converter's method, keeping the method info itself alongside.
        /// </summary>
        public override List<WrapperNativeConverterInfos> GetAvailableNativeConverters()
        {
            List<WrapperNativeConverterInfos> lstNativeConvs = new List<WrapperNativeConverterInfos>();

            foreach (SellaNex.SystemCore.Reflection.IFWMethodInfo converterInfo in ServicesLocator.Resolve<IIFWConvertersService>().GetNativeConverters())
            {
                lstNativeConvs.Add(new WrapperNativeConverterInfos()
                {
                    Name = converterInfo.Name,
                    MethodInfos = converterInfo
                });
            }

            return lstNativeConvs;
        }

        /// <summary>
        /// Builds the list of browsable domain components. A component is listed only when its
        /// metadata has a "Composer" entry whose IsBrowsable is true. Without that entry the
        /// defaults leave the component non-browsable, so it is skipped.
        /// </summary>
        public override List<WrapperDomainComponentInfo> GetAvailableDomainComponents()
        {
            List<WrapperDomainComponentInfo> lstComponents = new List<WrapperDomainComponentInfo>();

            IIFWDomainComponentsLibrary iIFWDomainComponentsLibrary = ServicesLocator.Resolve<IIFWDomainComponentsLibrary>();
            ServicesLocator.Resolve<IIFWAssetViewsLibrary>();
            ServicesLocator.Resolve<IIFWStylesLibrary>();

            foreach (IFWDomainComponentInfos infosDomainComp in iIFWDomainComponentsLibrary.ListAvailableDomainComponents())
            {
                // DomainName always keeps the component's own name. Name is replaced by the
                // composer's DisplayedName when metadata exists.
                string strDomainName = infosDomainComp.Name;
                string strName = infosDomainComp.Name;
                string strDescription = "";
                // Defaults for a component without composer metadata: the display name equals the
                // domain name, the description is empty, and the component is not browsable.
                bool bIsBrowsable = false;

                IFWComposerInfo refComposerInfos = null;
                if (infosDomainComp.Metadatas.ContainsKey("Composer"))
                {
                    refComposerInfos = infosDomainComp.Metadatas["Composer"] as IFWComposerInfo;

                    strName = refComposerInfos.DisplayedName;
                    strDescription = refComposerInfos.Description;
                    bIsBrowsable = refComposerInfos.IsBrowsable;
                }

                if (bIsBrowsable)
                {
                    lstComponents.Add(new WrapperDomainComponentInfo()
                    {
                        Name = strName,
                        DomainName = strDomainName,
                        Description = strDescription
                    });
                }
            }

            return lstComponents;
        }

        /// <summary>
        /// Enumerates asset view styles three levels deep: each domain component, each asset view
        /// for that component, and each style for the view type. Only views with a "Composer"
        /// metadata entry and only browsable styles produce entries. For example, 2 components with
        /// 3 qualifying views each and 2 browsable styles per view give 12 entries.
        /// </summary>
        public override List<WrapperAssetVisualStyleInfo> GetAvailableAssetVisualStyles()
        {
            List<WrapperAssetVisualStyleInfo> lstAssetVisualStyles = new List<WrapperAssetVisualStyleInfo>();

            IIFWDomainComponentsLibrary iIFWDomainComponentsLibrary = ServicesLocator.Resolve<IIFWDomainComponentsLibrary>();
            IIFWAssetViewsLibrary iIFWAssetViewsLibrary = ServicesLocator.Resolve<IIFWAssetViewsLibrary>();
            IIFWStylesLibrary iIFWStylesLibrary = ServicesLocator.Resolve<IIFWStylesLibrary>();

            foreach (IFWDomainComponentInfos infosDomainComp in iIFWDomainComponentsLibrary.ListAvailableDomainComponents())
            {
                foreach (IFWAssetViewInfos infosViewAsset in iIFWAssetViewsLibrary.ListAvailableAssetViewsForDomainComponent(infosDomainComp))
                {
                    IFWComposerInfo refComposerInfos = null;
                    if (infosViewAsset.Metadatas.ContainsKey("Composer"))
                    {
                        refComposerInfos = infosViewAsset.Metadatas["Composer"] as IFWComposerInfo;
                    }

                    if (refComposerInfos != null)
                    {
                        // List styles available for view
                        foreach (IFWStyleInfos infosStyle in iIFWStylesLibrary.ListStylesForView(infosViewAsset.Type))
                        {
                            // Two browsability flags meet here. The style's own flag decides
                            // whether an entry exists at all, and the view's composer flag is
                            // copied onto the entry below.
                            if (infosStyle.IsBrowsable)
                            {
                                WrapperAssetVisualStyleInfo styleWrapper = new WrapperAssetVisualStyleInfo();

                                styleWrapper.Priority = infosViewAsset.Priority;

                                styleWrapper.DomainName = infosDomainComp.Name;
                                styleWrapper.ViewName = infosViewAsset.Name;
                                styleWrapper.StyleName = infosStyle.Name;
                                styleWrapper.IsBrowsable = refComposerInfos.IsBrowsable;

                                IconsSetDefinition refIconSetDef = null;
                                // Icons come from the player perspective's design library, looked
                                // up by view name once for every style. A null result leaves the
                                // three icon fields unset.
                                var caseDef = this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary.GetAssetDesignInfoProperties<IDesignCompositeDefinitionInfos>(null, infosViewAsset.Name, null, null);
                                if (caseDef != null)
                                {
                                    refIconSetDef = caseDef.IconsSet;
                                }

                                // The design-part library entry must exist for the view, because
                                // its Name is read without a null check. A blank name falls back
                                // to the composer's DisplayedName.
                                DesignPartAssetViewDefinitionVM infosView = DesignPartLibrary.GetAssetViewInfos(infosViewAsset.Name);

                                // Name from library, otherwise from composite meta
                                if (!string.IsNullOrWhiteSpace(infosView.Name))
                                    styleWrapper.Name = infosView.Name;
                                else
                                    styleWrapper.Name = refComposerInfos.DisplayedName;

                                // Set icons
                                if (refIconSetDef != null)
                                {
                                    styleWrapper.Icon = refIconSetDef.Icon;
                                    styleWrapper.IconOver = refIconSetDef.IconOver;
                                    styleWrapper.BigIcon = refIconSetDef.BigIcon;
                                }

                                // Every style of the same view receives the same name and icons,
                                // so the entries of one view differ only by StyleName.
                                lstAssetVisualStyles.Add(styleWrapper);
                            }
                        }
                    }
                }
            }

            return lstAssetVisualStyles;
        }

        /// <summary>
        /// Lists collection view styles. Views without composer metadata are skipped. A view with
        /// no styles at all still gets one entry with a null StyleName. A view whose styles are all
        /// non-browsable gets no entry, because only the style loop adds items in that case.
        /// </summary>
        public override List<WrapperCollectionVisualStyleInfo> GetAvailableCollectionVisualStyles()
        {
            List<WrapperCollectionVisualStyleInfo> lstCollectionVisualStyles = new List<WrapperCollectionVisualStyleInfo>();

            IIFWCollectionViewsLibrary iIFWCollectionViewsLibrary = ServicesLocator.Resolve<IIFWCollectionViewsLibrary>();
            IIFWStylesLibrary iIFWStylesLibrary = ServicesLocator.Resolve<IIFWStylesLibrary>();

            foreach (IFWCollectionViewInfos infosViewColl in iIFWCollectionViewsLibrary.ListAvailableCollectionViews())
            {
                IFWComposerInfo refComposerInfos = null;
                if (infosViewColl.Metadatas.ContainsKey("Composer"))
                {
                    refComposerInfos = infosViewColl.Metadatas["Composer"] as IFWComposerInfo;
                }
                if (refComposerInfos == null)
                {
                    // Error : no composer infos on collection.
                    continue;
                }

                List<IFWStyleInfos> lstStyles = iIFWStylesLibrary.ListStylesForView(infosViewColl.Type);
                // Both a null style list and an empty one take this fallback path.
                if (lstStyles == null || lstStyles.Count == 0)
                {
                    // Error : no styles on collection.

                    WrapperCollectionVisualStyleInfo refStyleWrapper = new WrapperCollectionVisualStyleInfo();

                    refStyleWrapper.Priority = infosViewColl.Priority;
                    refStyleWrapper.ViewName = infosViewColl.Name;
                    refStyleWrapper.StyleName = null;
                    refStyleWrapper.IsBrowsable = refComposerInfos.IsBrowsable;

                    IconsSetDefinition refIconSetDef = null;
                    var caseDef = this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary.GetCollectionDesignInfoProperties<IDesignCompositeDefinitionInfos>(infosViewColl.Name, null, null);
                    if (caseDef != null)
                    {
                        refIconSetDef = caseDef.IconsSet;
                    }

                    DesignPartCollectionViewDefinitionVM refView = DesignPartLibrary.GetCollectionViewInfos(infosViewColl.Name);
                    // Unlike the per-style branch, this fallback takes the name from the design
                    // library and does not fall back to the composer's DisplayedName.
                    refStyleWrapper.Name = refView.Name;

                    if (refIconSetDef != null)
                    {
                        refStyleWrapper.Icon = refIconSetDef.Icon;
                        refStyleWrapper.IconOver = refIconSetDef.IconOver;
                        refStyleWrapper.BigIcon = refIconSetDef.BigIcon;
                    }

                    lstCollectionVisualStyles.Add(refStyleWrapper);

                    // Skips the style loop, so the fallback entry is the view's only entry.
                    continue;
                }

                // Each styles available for view
                foreach (IFWStyleInfos infosStyle in lstStyles)
                {
                    // Each browsable style becomes its own entry. A view with style A (browsable)
                    // and style B (not browsable) yields one entry, with StyleName A.
                    if (infosStyle.IsBrowsable)
                    {
                        WrapperCollectionVisualStyleInfo refStyleWrapper = new WrapperCollectionVisualStyleInfo();

                        refStyleWrapper.Priority = infosViewColl.Priority;
                        refStyleWrapper.ViewName = infosViewColl.Name;
                        refStyleWrapper.StyleName = infosStyle.Name;
                        refStyleWrapper.IsBrowsable = refComposerInfos.IsBrowsable;

                        IconsSetDefinition refIconSetDef = null;
                        // The icon and name lookups depend only on the view name, so they repeat
                        // unchanged for every style of the view.
                        var caseDef = this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary.GetCollectionDesignInfoProperties<IDesignCompositeDefinitionInfos>(infosViewColl.Name, null, null);
                        if (caseDef != null)
                        {
                            refIconSetDef = caseDef.IconsSet;
                        }

                        DesignPartCollectionViewDefinitionVM refViewDef = DesignPartLibrary.GetCollectionViewInfos(infosViewColl.Name);
                        // Name from library, otherwise from composite meta
                        if (!string.IsNullOrWhiteSpace(refViewDef.Name))
                            refStyleWrapper.Name = refViewDef.Name;
                        else
                            refStyleWrapper.Name = refComposerInfos.DisplayedName;

                        // Set icons
                        if (refIconSetDef != null)
                        {
                            refStyleWrapper.Icon = refIconSetDef.Icon;
                            refStyleWrapper.IconOver = refIconSetDef.IconOver;
                            refStyleWrapper.BigIcon = refIconSetDef.BigIcon;
                        }

                        lstCollectionVisualStyles.Add(refStyleWrapper);
                    }
                }
            }

            return lstCollectionVisualStyles;
        }

        /// <summary>
        /// Lists screen view styles with the same structure as the collection version. Views
        /// lacking composer metadata are skipped; a view with no styles gets one unstyled entry;
        /// otherwise each browsable style gets one entry. No icons are assigned on either path, and
        /// names come only from the design library.
        /// </summary>
        public override List<WrapperSpaceVisualStyleInfo> GetAvailableSpaceVisualStyles()
        {
            List<WrapperSpaceVisualStyleInfo> lstSpaceVisualStyles = new List<WrapperSpaceVisualStyleInfo>();


            IPlayerViewsLibrary iIFWScreenViewsLibrary = ServicesLocator.Resolve<IPlayerViewsLibrary>();
            IIFWStylesLibrary iIFWStylesLibrary = ServicesLocator.Resolve<IIFWStylesLibrary>();

            foreach (ScreenViewInfos infosViewScreen in iIFWScreenViewsLibrary.ListAvailableScreenViews())
            {
                IFWComposerInfo refComposerInfos = null;
                if (infosViewScreen.Metadatas.ContainsKey("Composer"))
                {
                    refComposerInfos = infosViewScreen.Metadatas["Composer"] as IFWComposerInfo;
                }
                if (refComposerInfos == null)
                {
                    // Error : no composer infos on collection.
                    continue;
                }

                List<IFWStyleInfos> lstStyles = iIFWStylesLibrary.ListStylesForView(infosViewScreen.Type);
                if (lstStyles == null || lstStyles.Count == 0)
                {
                    // Error : no styles on collection.
                    WrapperSpaceVisualStyleInfo refStyleWrapper = new WrapperSpaceVisualStyleInfo();

                    refStyleWrapper.Priority = infosViewScreen.Priority;
                    refStyleWrapper.ViewName = infosViewScreen.Name;
                    refStyleWrapper.StyleName = null;
                    refStyleWrapper.IsBrowsable = refComposerInfos.IsBrowsable;
                    var refIconSetDef = this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary.GetSpaceDesignInfoProperties<IDesignCompositeDefinitionInfos>(infosViewScreen.Name);

                    DesignPartScreenViewDefinitionVM refViewDef = DesignPartLibrary.GetScreenViewInfos(infosViewScreen.Name);
                    // The fallback entry uses the plain view name from the design library; its
                    // StyleName stays null.
                    refStyleWrapper.Name = refViewDef.Name;
                    lstSpaceVisualStyles.Add(refStyleWrapper);

                    continue;
                }

                // Each styles available for view
                foreach (IFWStyleInfos infosStyle in lstStyles)
                {
                    if (infosStyle.IsBrowsable)
                    {
                        WrapperSpaceVisualStyleInfo refStyleWrapper = new WrapperSpaceVisualStyleInfo();

                        refStyleWrapper.Priority = infosViewScreen.Priority;
                        refStyleWrapper.ViewName = infosViewScreen.Name;
                        refStyleWrapper.StyleName = infosStyle.Name;
                        refStyleWrapper.IsBrowsable = refComposerInfos.IsBrowsable;

                        var refIconSetDef = this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary.GetSpaceDesignInfoProperties<IDesignCompositeDefinitionInfos>(infosViewScreen.Name);

                        DesignPartScreenViewDefinitionVM refViewDef = DesignPartLibrary.GetScreenViewInfos(infosViewScreen.Name);
                        refStyleWrapper.Name = refViewDef.Name;
                        // Styled entries append the style name in parentheses: view name "Main"
                        // with style "Dark" gives "Main (Dark)". A blank style name leaves the
                        // view name unchanged.
                        if (!string.IsNullOrWhiteSpace(infosStyle.Name))
                            refStyleWrapper.Name += " (" + infosStyle.Name + ")";

                        lstSpaceVisualStyles.Add(refStyleWrapper);
                    }
                }
            }

            return lstSpaceVisualStyles;
        }

        /// <summary>
        /// Lists container styles for every pairing of a collection view with a container interface
        /// of that view's container family, so one container can appear once per collection view.
        /// Priority and CollectionViewName come from the collection view; ContainerName comes from
        /// the interface's variation.
        /// </summary>
        public override List<WrapperContainerStyleInfo> GetAvailableContainerStyles()
        {
            List<WrapperContainerStyleInfo> lstContainerStyles = new List<WrapperContainerStyleInfo>();

            IIFWCollectionViewsLibrary iIFWCollectionViewsLibrary = ServicesLocator.Resolve<IIFWCollectionViewsLibrary>();
            IIFWContainersLibrary iIFWContainersLibrary = ServicesLocator.Resolve<IIFWContainersLibrary>();
            IIFWStylesLibrary iIFWStylesLibrary = ServicesLocator.Resolve<IIFWStylesLibrary>();

            foreach (IFWCollectionViewInfos infosViewColl in iIFWCollectionViewsLibrary.ListAvailableCollectionViews())
            {
                // Container interfaces are looked up through the family type declared by the
                // collection view.
                List<IFWContainerInterfaceInfos> lstContainerInterfaces = iIFWContainersLibrary.ListAvailableContainerInterfacesForFamily(IFWContainerFamilyInfos.GetInfosForType(infosViewColl.ContainerFamilyType));

                foreach (IFWContainerInterfaceInfos infosContainerInter in lstContainerInterfaces)
                {
                    IFWComposerInfo refComposerInfosCont = null;
                    if (infosContainerInter.Metadatas.ContainsKey("Composer"))
                    {
                        refComposerInfosCont = infosContainerInter.Metadatas["Composer"] as IFWComposerInfo;
                    }
                    // Only an explicit non-browsable flag excludes an interface. Interfaces
                    // without composer metadata are kept, unlike the view methods above, which
                    // skip views that lack it.
                    if (refComposerInfosCont != null && !refComposerInfosCont.IsBrowsable)
                    {
                        continue;
                    }

                    // Each styles available for view
                    List<IFWStyleInfos> lstStyles = iIFWStylesLibrary.ListStylesForView(infosContainerInter.Type);
                    if (lstStyles == null || lstStyles.Count == 0)
                    {
                        // Error : no styles on collection.
                        WrapperContainerStyleInfo refStyleWrapper = new WrapperContainerStyleInfo();

                        refStyleWrapper.Priority = infosViewColl.Priority;
                        refStyleWrapper.CollectionViewName = infosViewColl.Name;
                        // ContainerName is the variation's name, which is also the key for the
                        // design lookup that follows.
                        refStyleWrapper.ContainerName = IFWContainerVariationInfos.GetInfosForType(infosContainerInter.Variation).Name;
                        refStyleWrapper.StyleName = null;

                        // The design entry is found by collection view name plus container name.
                        // When none exists, the entry is still added, but Name, Description and
                        // the icons stay unset.
                        DesignPartContainerDefinitionVM refViewDef = DesignPartLibrary.GetContainerInfos(refStyleWrapper.CollectionViewName, refStyleWrapper.ContainerName);
                        if (refViewDef != null)
                        {
                            if (refViewDef.IconsSet != null)
                            {
                                refStyleWrapper.Icon = refViewDef.IconsSet.Icon;
                                refStyleWrapper.IconOver = refViewDef.IconsSet.IconOver;
                                refStyleWrapper.BigIcon = refViewDef.IconsSet.BigIcon;
                            }

                            refStyleWrapper.Name = refViewDef.Name;
                            refStyleWrapper.Description = refViewDef.Description;
                        }

                        lstContainerStyles.Add(refStyleWrapper);

                        continue;
                    }

                    // As with the other views, an interface whose styles are all non-browsable
                    // produces no entry.
                    foreach (IFWStyleInfos infosStyle in lstStyles)
                    {
                        if (infosStyle.IsBrowsable)
                        {
                            WrapperContainerStyleInfo refStyleWrapper = new WrapperContainerStyleInfo();

                            refStyleWrapper.Priority = infosViewColl.Priority;
                            refStyleWrapper.CollectionViewName = infosViewColl.Name;
                            refStyleWrapper.ContainerName = IFWContainerVariationInfos.GetInfosForType(infosContainerInter.Variation).Name;
                            refStyleWrapper.StyleName = infosStyle.Name;

                            DesignPartContainerDefinitionVM refViewDef = DesignPartLibrary.GetContainerInfos(refStyleWrapper.CollectionViewName, refStyleWrapper.ContainerName);
                            if (refViewDef != null)
                            {
                                if (refViewDef.IconsSet != null)
                                {
                                    refStyleWrapper.Icon = refViewDef.IconsSet.Icon;
                                    refStyleWrapper.IconOver = refViewDef.IconsSet.IconOver;
                                    refStyleWrapper.BigIcon = refViewDef.IconsSet.BigIcon;
                                }

                                refStyleWrapper.Name = refViewDef.Name;
                                // The style name is appended only when a design entry exists,
                                // because Name itself is set inside this block. For example,
                                // "Grid" with style "Compact" becomes "Grid (Compact)".
                                if (infosStyle != null && !string.IsNullOrWhiteSpace(infosStyle.Name))
                                    refStyleWrapper.Name += " (" + infosStyle.Name + ")";
                                refStyleWrapper.Description = refViewDef.Description;
                            }

                            lstContainerStyles.Add(refStyleWrapper);
                        }
                    }
                }
            }

            return lstContainerStyles;
        }

        /// <summary>
        /// Flattens the properties of every part of the composite into one list, tagged with the
        /// part type taken from the dictionary key. The output order follows the dictionary's
        /// enumeration of parts. refCompositeId must be an IFWCompositeVM; otherwise the cast gives
        /// null and the GetParts call fails.
        /// </summary>
        public override List<WrapperPropertyInfo> GetCompositePropertyDefinitions(object refCompositeId)
        {
            List<WrapperPropertyInfo> lstPropertyDefinitions = new List<WrapperPropertyInfo>();

            IFWCompositeVM refComposite = refCompositeId as IFWCompositeVM;

            Dictionary<IFWCompositePartTypes, IFWAbstractLibraryItem> dicParts = refComposite.GetParts();

            foreach (KeyValuePair<IFWCompositePartTypes, IFWAbstractLibraryItem> entry in dicParts)
            {
                IFWCompositePartTypes partType = entry.Key;
                IFWAbstractLibraryItem libraryItem = entry.Value;

                foreach (SellaNex.SystemCore.Reflection.IFWPropertyInfo info in libraryItem.Infos.ListProperties(libraryItem))
                {
                    WrapperPropertyInfo wrPropertyInfo = new WrapperPropertyInfo();
                    wrPropertyInfo.PartType = ConvertPartEnumType(partType);
                    wrPropertyInfo.PropertyInfos = info;
                    lstPropertyDefinitions.Add(wrPropertyInfo);
                }
            }

            return lstPropertyDefinitions;
        }

        /// <summary>
        /// Same flattening as GetCompositePropertyDefinitions, applied to events.
        /// </summary>
        public override List<WrapperEventInfo> GetCompositeEventDefinitions(object refCompositeId)
        {
            List<WrapperEventInfo> lstEventDefinitions = new List<WrapperEventInfo>();

            IFWCompositeVM refComposite = refCompositeId as IFWCompositeVM;

            Dictionary<IFWCompositePartTypes, IFWAbstractLibraryItem> dicParts = refComposite.GetParts();

            foreach (KeyValuePair<IFWCompositePartTypes, IFWAbstractLibraryItem> entry in dicParts)
            {
                IFWCompositePartTypes partType = entry.Key;
                IFWAbstractLibraryItem libraryItem = entry.Value;

                foreach (SellaNex.SystemCore.Reflection.IFWEventInfo info in libraryItem.Infos.ListEvents(libraryItem))
                {
                    WrapperEventInfo wrEventInfo = new WrapperEventInfo();
                    wrEventInfo.PartType = ConvertPartEnumType(partType);
                    wrEventInfo.EventInfos = info;
                    lstEventDefinitions.Add(wrEventInfo);
                }
            }

            return lstEventDefinitions;
        }

        /// <summary>
        /// Same flattening as GetCompositePropertyDefinitions, applied to methods.
        /// </summary>
        public override List<WrapperMethodInfo> GetCompositeMethodDefinitions(object refCompositeId)
        {
            List<WrapperMethodInfo> lstMethodDefinitions = new List<WrapperMethodInfo>();

            IFWCompositeVM refComposite = refCompositeId as IFWCompositeVM;

            Dictionary<IFWCompositePartTypes, IFWAbstractLibraryItem> dicParts = refComposite.GetParts();

            foreach (KeyValuePair<IFWCompositePartTypes, IFWAbstractLibraryItem> entry in dicParts)
            {
                IFWCompositePartTypes partType = entry.Key;
                IFWAbstractLibraryItem libraryItem = entry.Value;

                foreach (SellaNex.SystemCore.Reflection.IFWMethodInfo info in libraryItem.Infos.ListMethods(libraryItem))
                {
                    WrapperMethodInfo wrMethodInfo = new WrapperMethodInfo();
                    wrMethodInfo.PartType = ConvertPartEnumType(partType);
                    wrMethodInfo.MethodInfos = info;
                    lstMethodDefinitions.Add(wrMethodInfo);
                }
            }

            return lstMethodDefinitions;
        }

        /// <summary>
        /// Gestures are taken only from the composite's Visual part, and only when that part's
        /// Infos is an IFWViewInfos. Otherwise an empty list is returned.
        /// </summary>
        public override List<WrapperGestureInfos> GetCompositeGestureDefinitions(object refCompositeId)
        {
            List<WrapperGestureInfos> lstGestureDefinitions = new List<WrapperGestureInfos>();

            IFWCompositeVM refComposite = refCompositeId as IFWCompositeVM;

            IFWAbstractLibraryItem viewLibraryItem = refComposite.GetPart(IFWCompositePartTypes.Visual);
            if (viewLibraryItem != null)
            {
                IFWViewInfos viewInfos = viewLibraryItem.Infos as IFWViewInfos;
                if (viewInfos != null)
                {
                    // Each gesture's descriptive fields are copied one to one into a wrapper
                    // record.
                    foreach (IFWGestureInfos infosGest in viewInfos.GestureInfos)
                    {
                        lstGestureDefinitions.Add(new WrapperGestureInfos()
                        {
                            Name = infosGest.Name,
                            Description = infosGest.Description,
                            DisplayedName = infosGest.DisplayedName,
                            Category = infosGest.Category,
                            HasSpecifications = infosGest.HasSpecifications,
                            SpecificationDisplayedName = infosGest.SpecificationDisplayedName
                        });
                    }
                }
            }

            return lstGestureDefinitions;
        }


        /// <summary>
        /// Answers whether the named container variation's type exposes a public instance property
        /// with the given name. It returns false when the containers library is not registered,
        /// when the variation is unknown, or when the variation's type is null.
        /// </summary>
        public override bool IsContainerPropertyInVariation(string strContainerName, string strPropertyName)
        {
            if (ServicesLocator.HasService<IIFWContainersLibrary>())
            {
                IIFWContainersLibrary refContainersLibrary = ServicesLocator.Resolve<IIFWContainersLibrary>();

                IFWContainerVariationInfos infosContainerVariation = refContainersLibrary.GetContainerVariationInfos(strContainerName);
                if (infosContainerVariation != null)
                {
                    Type refTypeVariation = infosContainerVariation.Type;

                    if (refTypeVariation != null)
                    {
                        // Type.GetProperty with these flags matches the name case-sensitively and
                        // includes inherited public properties.
                        return refTypeVariation.GetProperty(strPropertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public) != null;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Describes where a containable visual sits: the view of its nearest CollectionModel
        /// ancestor, and the name of its container's variation. It returns the default value when
        /// the instance is not an IFWContainableVisualVM, has no container interface, or has no
        /// collection ancestor. The part handlers pass the composite itself as the instance.
        /// </summary>
        public override WrapperInstanceContainer GetCompositeContainerInfo(object refRuntimeInstanceId)
        {
            IFWContainableVisualVM refInstance = refRuntimeInstanceId as IFWContainableVisualVM;

            if (refInstance != null && refInstance.ContainerInterface != null)
            {
                WrapperInstanceContainer refWrapperInstanceContainer = new WrapperInstanceContainer();

                // The model is used without a null check, so the instance must implement
                // IModelConsumer and return a ContainableVisualModel.
                ContainableVisualModel refModel = (refInstance as Presentation.Common.Interfaces.IModelConsumer).GetModel() as ContainableVisualModel;

                CollectionModel refCollectionModel = refModel.FindAncestor<CollectionModel>(false);
                if (refCollectionModel != null)
                {
                    string strDefinedView = refCollectionModel.Visual;
                    // A collection without an explicit Visual uses the presentation definition's
                    // default collection style. When no presentation definition is available, the
                    // view name stays null.
                    if (strDefinedView == null)
                    {
                        SellaNex.Composer.Common.DesignLocalPresentationDefinitionVM presdef = ServicesLocator.Resolve<IPresentationService>().PresentationDefinition;
                        if (presdef != null)
                        {
                            strDefinedView = presdef.GetDefaultVisualStyleForCollection().ViewName;
                        }
                    }

                    refWrapperInstanceContainer.CollectionViewName = strDefinedView;
                    // The container interface's Infos must be IFWContainerInterfaceInfos; its
                    // Variation is resolved to a variation name through
                    // IFWContainerVariationInfos.
                    refWrapperInstanceContainer.Container = IFWContainerVariationInfos.GetInfosForType((refInstance.ContainerInterface.Infos as IFWContainerInterfaceInfos).Variation).Name;

                    return refWrapperInstanceContainer;
                }
            }

            return default(WrapperInstanceContainer);
        }

        /// <summary>
        /// Returns false for composites the controller never announced or has already removed. The
        /// argument must be a composite: any other value becomes a null dictionary key, and
        /// ContainsKey throws on it.
        /// </summary>
        public override bool IsRuntimeInstanceReady(object objRuntimeInstanceId)
        {
            return m_mapRuntimeInstanceToIsReady.ContainsKey(objRuntimeInstanceId as IFWCompositeVM) && m_mapRuntimeInstanceToIsReady[objRuntimeInstanceId as IFWCompositeVM];
        }

        #endregion


        #region Utils

        /// <summary>
        /// A composite counts as ready once it holds at least one part, the parts whose members
        /// RegisterCompositePart reports to the composer.
        /// </summary>
        protected bool ComputeAreCompositePartsReady(IFWCompositeVM refComposite)
        {
            return refComposite.GetParts().Count > 0;
        }

        /// <summary>
        /// Maps the framework's part type onto the wrapper's PartEnumType. ScreenView, Domain and
        /// Visual map one to one, and any other value falls back to Domain.
        /// </summary>
        protected PartEnumType ConvertPartEnumType(IFWCompositePartTypes ePartType)
        {
            if (ePartType == IFWCompositePartTypes.ScreenView)
            {
                return PartEnumType.ScreenView;
            }
            else if (ePartType == IFWCompositePartTypes.Domain)
            {
                return PartEnumType.Domain;
            }
            else if (ePartType == IFWCompositePartTypes.Visual)
            {
                return PartEnumType.Visual;
            }

            return PartEnumType.Domain;
        }

        #endregion
    }
}
