/*
 * Presents an external asset, described by a descriptor file and reached through a protocol, as a
 * dynamic domain component that carries the asset's own properties, methods and events. Setting
 * DescriptorPath reads the descriptor through the descriptor manager service and builds a protocol
 * from it. When the descriptor lists assets, it then asks the protocol for the instance named by
 * ExternalAssetName and copies that instance's members here, adding a generated "Set<Name>" method
 * for each settable property. Export-interface assets also get a selection list and an export
 * decorator, whose members appear under the "ExportInterface" prefix, and protocol top properties
 * fill in names that nothing else supplies. Dynamic get, set and invoke calls are routed by name
 * to the protocol, the decorator or the instance, and any failure is kept as an error message that
 * ComputeDesiredState turns into the view model state.
 */
using Google.Apis.Discovery;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Converters;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.ExternalAssets.Protocols;
using SellaNex.Assets.States;
using SellaNex.Dynamic;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Services;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web;

namespace SellaNex.Assets.ExternalAssets.DomainComponents
{
    /// <summary>
    /// Domain component that wraps one external asset. DescriptorPath and ExternalAssetName are its
    /// inputs, and Descriptor, Protocol and ExternalAssetInstance are derived from them in that
    /// order.
    /// </summary>
    [IFWDomainComponentDefinition(
        Name = "External Asset",
        DefaultContractType = typeof(Contracts.IIFWContract))]
    public class IFWExternalAssetDCVM: IFWAbstractDynamicDCVM
    {
        #region Fields
        /// <summary>
        /// Prefix of the generated setter methods. A settable property Color gets the method
        /// "SetColor", and InvokeDynamicMethod strips these three characters to find the property
        /// again.
        /// </summary>
        protected const string GENERATED_SETTER_PREFIX = "Set";
        /// <summary>
        /// Name of the single parameter of each generated setter, and the key InvokeDynamicMethod
        /// looks up in the parameter dictionary.
        /// </summary>
        protected const string GENERATED_SETTER_PARAMETER = "Value";
        /// <summary>
        /// Name of the read-only dynamic property that exposes the export selection list.
        /// GetDynamicPropertyValue answers it directly instead of asking the instance.
        /// </summary>
        public const string GENERATED_EXPORT_SELECTION_LIST_PROPERTY = "ExportSelection";
        /// <summary>
        /// Prefix added to every decorator property and method registered here. A decorator
        /// property Target is exposed as "ExportInterfaceTarget", and routing removes the 15 prefix
        /// characters to reach the decorator member.
        /// </summary>
        public const string GENERATED_EXPORT_PREFIX = "ExportInterface";

        /// <summary>
        /// Backing field of DescriptorPath. LoadDescriptor can overwrite it directly when a
        /// descriptor reports a new path, and that skips the setter's notifications.
        /// </summary>
        protected Uri m_refDescriptorPath = null;

        /// <summary>
        /// Summary of the selected asset, found by name in the descriptor. It stays null until
        /// InitializeExternalAsset finds a match, and it decides IsExportInterface, which method is
        /// the export method, and converter registration.
        /// </summary>
        private IFWExternalAssetSummary m_refExternalAssetSummary = null;
        /// <summary>
        /// Non-empty text here makes ComputeDesiredState return an error state ahead of every other
        /// check.
        /// </summary>
        protected string m_strErrorMessage = null;
        /// <summary>
        /// Exists only while an export interface is set up. InitializeExportInterface creates it,
        /// and ReleaseExportInterface or Dispose unregisters it from the export service.
        /// </summary>
        protected IIFWExportSelectionList m_refExportSelectionList = null;
        /// <summary>
        /// Decorator whose members are exposed under GENERATED_EXPORT_PREFIX. The export method
        /// call is handed to it through Export.
        /// </summary>
        protected IFWExternalAssetExportDecorator m_refExportDecorator = null;
        /// <summary>
        /// Name of the export method parameter that carries the selected objects. It is captured
        /// while the instance's methods are copied here and passed to the decorator's Export call.
        /// </summary>
        protected string m_strExportMethodSelectionParameterName = null;
        #endregion

        #region Properties
        /// <summary>
        /// Writing a different path reloads everything. The order is: store the value, load through
        /// HandleDescriptorPathChanged, then notify bindings and raise DescriptorPathChanged with
        /// the old and new values.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public Uri DescriptorPath
        {
            get { return m_refDescriptorPath; }

            set
            {
                Uri refOldValue = m_refDescriptorPath;
                // Uri overloads == to compare values, so assigning an equal Uri object does not
                // reload the descriptor.
                if (m_refDescriptorPath != value)
                {
                    m_refDescriptorPath = value;
                    // Loading runs before the notifications, so listeners see the new Descriptor,
                    // Protocol and state already in place.
                    HandleDescriptorPathChanged(refOldValue, m_refDescriptorPath);
                    NotifyPropertyChanged("DescriptorPath");
                    RaiseDescriptorPathChanged(refOldValue, m_refDescriptorPath);
                }
            }
        }
        #endregion

        #region DescriptorPath Property
        public event IFWPropertyChangedEventHandler<Uri> DescriptorPathChanged;

        /// <summary>
        /// Raises DescriptorPathChanged only when it has subscribers, passing both the previous and
        /// the new path.
        /// </summary>
        protected void RaiseDescriptorPathChanged(Uri refOldValue, Uri refNewValue)
        {
            if (DescriptorPathChanged != null)
            {
                DescriptorPathChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Hook for subclasses. By default it reloads the descriptor from the new path, and a null
        /// path makes LoadDescriptor return at once.
        /// </summary>
        protected virtual void HandleDescriptorPathChanged(Uri refOldValue, Uri refNewValue)
        {
            LoadDescriptor();
        }
        #endregion

        #region Descriptor Property
        protected IFWExternalAssetDescriptor m_refDescriptor = null;

        public IFWExternalAssetDescriptor Descriptor
        {
            get { return m_refDescriptor; }

            set
            {
                IFWExternalAssetDescriptor refOldValue = m_refDescriptor;
                // The setter is gated by ValidateDescriptorChange, so a subclass can refuse a
                // value. Refused values cause no handler call and no event.
                if (ValidateDescriptorChange(refOldValue, value))
                {
                    m_refDescriptor = value;
                    HandleDescriptorChanged(refOldValue, m_refDescriptor);
                    NotifyPropertyChanged("Descriptor");
                    RaiseDescriptorChanged(refOldValue, m_refDescriptor);
                }
            }
        }
        #endregion

        #region Descriptor Property
        public event IFWPropertyChangedEventHandler<IFWExternalAssetDescriptor> DescriptorChanged;

        protected void RaiseDescriptorChanged(IFWExternalAssetDescriptor refOldValue, IFWExternalAssetDescriptor refNewValue)
        {
            if (DescriptorChanged != null)
            {
                DescriptorChanged(this, new IFWPropertyChangedEventArgs<IFWExternalAssetDescriptor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Accepts only a value that differs from the current one, which keeps repeated assignments
        /// from re-subscribing events.
        /// </summary>
        protected virtual bool ValidateDescriptorChange(IFWExternalAssetDescriptor refOldValue, IFWExternalAssetDescriptor refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Moves the obsolete and availability subscriptions from the old descriptor to the new
        /// one, so a descriptor that has been replaced no longer reaches this object.
        /// </summary>
        protected virtual void HandleDescriptorChanged(IFWExternalAssetDescriptor refOldValue, IFWExternalAssetDescriptor refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.DescriptorObsoleteNotified -= OnDescriptorObsoleteNotified;
                refOldValue.AvailabilityInfoChanged -= OnDescriptorAvailabilityInfoChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.DescriptorObsoleteNotified += OnDescriptorObsoleteNotified;
                refNewValue.AvailabilityInfoChanged += OnDescriptorAvailabilityInfoChanged;
            }
        }

        /// <summary>
        /// Copies the descriptor's availability onto this component whenever the descriptor reports
        /// a change. Nothing is copied when no descriptor is set.
        /// </summary>
        void OnDescriptorAvailabilityInfoChanged(object sender, EventArgs eventArgs)
        {
            if(this.Descriptor != null)
            {
                this.AvailabilityInfo = this.Descriptor.AvailabilityInfo;
            }
        }

        /// <summary>
        /// Called when the descriptor reports itself obsolete. It tears down the protocol-supplied
        /// properties and reloads from the path given in the event arguments.
        /// </summary>
        void OnDescriptorObsoleteNotified(object sender, DescriptorPathEventArgs eventArgs)
        {
            // Removes the protocol top properties. The name list itself is emptied later, when
            // FillDynamicDescriptor runs during the reload.
            foreach (string strPropertyName in m_lstTopDynamicsFromProtocol)
            {
                UnregisterDynamicProperty(strPropertyName);
            }

            // Drops the factory's protocol for the obsolete descriptor before LoadDescriptor
            // builds a protocol for the new path.
            IFWExternalAssetFactory.RemoveSingletonProtocol(this.Descriptor);
            LoadDescriptor(eventArgs.NewDescriptorPath);
        }
        #endregion

        #region Protocol Property
        protected IIFWExternalAssetProtocol m_refProtocol = null;

        public IIFWExternalAssetProtocol Protocol
        {
            get { return m_refProtocol; }
            set
            {
                IIFWExternalAssetProtocol refOldValue = m_refProtocol;
                // Same gated setter pattern as Descriptor: validate, store, handle, notify, raise.
                if (ValidateProtocolChange(refOldValue, value))
                {
                    m_refProtocol = value;
                    HandleProtocolChanged(refOldValue, m_refProtocol);
                    NotifyPropertyChanged("Protocol");
                    RaiseProtocolChanged(refOldValue, m_refProtocol);
                }
            }
        }
        #endregion

        #region Protocol Property
        public event IFWPropertyChangedEventHandler<IIFWExternalAssetProtocol> ProtocolChanged;

        protected void RaiseProtocolChanged(IIFWExternalAssetProtocol refOldValue, IIFWExternalAssetProtocol refNewValue)
        {
            if (ProtocolChanged != null)
            {
                ProtocolChanged(this, new IFWPropertyChangedEventArgs<IIFWExternalAssetProtocol>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Accepts only a value that differs from the current protocol, so AddReference is not
        /// repeated for the same object.
        /// </summary>
        protected virtual bool ValidateProtocolChange(IIFWExternalAssetProtocol refOldValue, IIFWExternalAssetProtocol refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Keeps the protocol's reference count balanced: the new protocol gets AddReference and
        /// the old one RemoveReference. Dispose sets Protocol to null so the last reference is
        /// released.
        /// </summary>
        protected virtual void HandleProtocolChanged(IIFWExternalAssetProtocol refOldValue, IIFWExternalAssetProtocol refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ProtocolChanged -= OnProtocolChanged;
                // The ProtocolChanged handler is detached before the reference is released, so a
                // released protocol cannot call back into this component.
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                // The reference is taken before subscribing, so the protocol is already counted
                // when its first change notification arrives.
                refNewValue.AddReference();
                refNewValue.ProtocolChanged += OnProtocolChanged;
            }
        }
        #endregion

        #region ExternalAssetName Property
        /// <summary>
        /// Backing field of ExternalAssetName. It holds the asset name to look up among the
        /// descriptor's available assets.
        /// </summary>
        protected string m_refExternalAssetName = null;

        [IFWViewModelInterfaceProperty]
        public string ExternalAssetName
        {
            get { return m_refExternalAssetName; }
            set
            {
                string refOldValue = m_refExternalAssetName;
                // Gated by ValidateExternalAssetNameChange, so the same name, null or empty text
                // is ignored and the name cannot be cleared through this setter.
                if (ValidateExternalAssetNameChange(refOldValue, value))
                {
                    m_refExternalAssetName = value;
                    HandleExternalAssetNameChanged(refOldValue, m_refExternalAssetName);
                    NotifyPropertyChanged("ExternalAssetName");
                    RaiseExternalAssetNameChanged(refOldValue, m_refExternalAssetName);
                }
            }
        }
        #endregion

        #region ExternalAssetName Property
        public event IFWPropertyChangedEventHandler<string> ExternalAssetNameChanged;

        protected void RaiseExternalAssetNameChanged(string refOldValue, string refNewValue)
        {
            if (ExternalAssetNameChanged != null)
            {
                ExternalAssetNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Rejects null, empty text and the current value. For example, assigning "" leaves the
        /// previous name and instance in place.
        /// </summary>
        protected virtual bool ValidateExternalAssetNameChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue && !string.IsNullOrEmpty(refRequestedValue));
        }

        /// <summary>
        /// Switches to another asset of the same descriptor. Protocol top properties are removed
        /// and everything is rebuilt for the new name.
        /// </summary>
        protected virtual void HandleExternalAssetNameChanged(string refOldValue, string refNewValue)
        {
            // If no descriptor or protocol is loaded yet, the name is only stored. LoadDescriptor
            // later reaches InitializeExternalAsset, which reads it, so setting the name before
            // the path works too.
            if (this.Descriptor == null || Protocol == null) { return; }

            if (refNewValue != null)
            {
                // Top properties are removed and forgotten so that FillDynamicDescriptor can
                // decide again which names the new instance does not already provide.
                foreach (string strPropertyName in m_lstTopDynamicsFromProtocol)
                {
                    UnregisterDynamicProperty(strPropertyName);
                }
                m_lstTopDynamicsFromProtocol.Clear();

                // Looks up the new summary and instance. Setting ExternalAssetInstance there
                // replaces the members copied from the previous instance.
                InitializeExternalAsset();
            }

            // Update view model state.
            UpdateState();
        }
        #endregion

        #region ExternalAssetInstance Property

        /// <summary>
        /// Backing field of the asset instance returned by the protocol. Its properties, methods
        /// and events are copied onto this component.
        /// </summary>
        protected IFWAbstractDynamicDCVM m_refExternalAssetInstance = null;

        public IFWAbstractDynamicDCVM ExternalAssetInstance
        {
            get { return m_refExternalAssetInstance; }
            set
            {
                // Same gated setter pattern. HandleExternalAssetInstanceChanged swaps the copied
                // members before any notification is raised.
                IFWAbstractDynamicDCVM refOldValue = m_refExternalAssetInstance;
                if (ValidateExternalAssetInstanceChange(refOldValue, value))
                {
                    m_refExternalAssetInstance = value;
                    HandleExternalAssetInstanceChanged(refOldValue, m_refExternalAssetInstance);
                    NotifyPropertyChanged("ExternalAssetInstance");
                    RaiseExternalAssetInstanceChanged(refOldValue, m_refExternalAssetInstance);
                }
            }
        }
        #endregion

        #region ExternalAssetInstance Property

        public event IFWPropertyChangedEventHandler<IFWAbstractDynamicDCVM> ExternalAssetInstanceChanged;

        protected void RaiseExternalAssetInstanceChanged(IFWAbstractDynamicDCVM refOldValue, IFWAbstractDynamicDCVM refNewValue)
        {
            if (ExternalAssetInstanceChanged != null)
            {
                ExternalAssetInstanceChanged(this, new IFWPropertyChangedEventArgs<IFWAbstractDynamicDCVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateExternalAssetInstanceChange(IFWAbstractDynamicDCVM refOldValue, IFWAbstractDynamicDCVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Removes every member copied from the old instance, then copies the new instance's
        /// properties, methods, generated setters and events, and forwards its value changes.
        /// </summary>
        protected virtual void HandleExternalAssetInstanceChanged(IFWAbstractDynamicDCVM refOldValue, IFWAbstractDynamicDCVM refNewValue)
        {
            // Fill dynamic descriptor from instance.
            IIFWInvokationService refInvokationService = null;
            // Property registration is dispatched through an invocation service. On the main
            // thread a default service is created; elsewhere one is used only if the services
            // locator has one registered.
            if (IFWReflection.IsOnMainThread())
            {
                refInvokationService = new IFWDefaultInvokationService();
            }
            else if (ServicesLocator.HasService<IIFWInvokationService>())
            {
                refInvokationService = ServicesLocator.Resolve<IIFWInvokationService>();
            }

            if (refOldValue != null)
            {
                refOldValue.DynamicPropertyValueChanged -= OnExternalAssetInstanceDynamicPropertyValueChanged;

                List<IFWPropertyInfo> lstDefaultPropertiesInfo = refOldValue.Infos.ListProperties(refOldValue);
                foreach (IFWPropertyInfo propertyInfo in lstDefaultPropertiesInfo)
                {
                    // With no invocation service available, properties are neither unregistered
                    // nor registered, while methods and events are still handled.
                    if (refInvokationService == null) { continue; }

                    string strPropertyName = propertyInfo.Name;

                    // The property name is copied into a local before the deferred action, so the
                    // action works on this iteration's name.
                    refInvokationService.InvokeOnMainThread(() =>
                        {
                            // The action may run after this component has been disposed, and then
                            // it does nothing.
                            if (HasBeenDisposed) { return; }

                            try
                            {
                                UnregisterDynamicProperty(strPropertyName);
                            }
                            catch (Exception refEx)
                            {
                                // A failing unregistration is logged and does not stop the
                                // remaining properties.
                                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to unregister property " + strPropertyName, refEx);
                            }
                        });
                }

                List<IFWMethodInfo> lstDefaultMethodsInfo = refOldValue.Infos.ListMethods(refOldValue);
                foreach (IFWMethodInfo methodInfo in lstDefaultMethodsInfo)
                {
                    // SetProperty is never copied here, so it is also skipped during removal.
                    if (methodInfo.Name == "SetProperty") { continue; }
                    UnregisterDynamicMethod(methodInfo.Name);
                }

                // Generated "Set<Name>" methods belong to the old instance's properties and are
                // removed with it. The list is emptied so the new instance can generate its own.
                foreach (string strSetterName in m_lstGeneratedSettersForProperties)
                {
                    UnregisterDynamicMethod(strSetterName);
                }

                m_lstGeneratedSettersForProperties.Clear();

                List<IFWEventInfo> lstDefaultEventsInfo = refOldValue.Infos.ListEvents(refOldValue);
                foreach (IFWEventInfo eventInfo in lstDefaultEventsInfo)
                {
                    // The handler is identified by the method name string, which must match
                    // OnExternalAssetInstanceEventHandler defined below. Renaming that method
                    // breaks both registration and removal.
                    eventInfo.UnregisterEventHandler(refOldValue, this, "OnExternalAssetInstanceEventHandler");
                    // Each event's tree event is stored in its metadata under "TreeEvent" and
                    // serves as the key of the dynamic event.
                    UnregisterDynamicEvent(eventInfo.Metadatas["TreeEvent"] as IFWTreeEvent);
                }

                // The instance's reference is released only after every handler and copied member
                // has been removed.
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                // The new instance is counted before anything is copied from it, balancing the
                // RemoveReference made when it is later replaced or disposed.
                refNewValue.AddReference();

                List<IFWPropertyInfo> lstDefaultPropertiesInfo = refNewValue.Infos.ListProperties(refNewValue);
                foreach (IFWPropertyInfo propertyInfo in lstDefaultPropertiesInfo)
                {
                    if (refInvokationService == null) { continue; }

                    string strPropertyName = propertyInfo.Name;
                    IFWTypeDescriptor refPropertyType = propertyInfo.Type;
                    IFWPropertyInfo currentProperty = propertyInfo;
                    // The composer metadata is read now and attached to the dynamic property that
                    // the deferred action creates.
                    Object refComposerInfo = propertyInfo.GetMetadata("Composer");

                    refInvokationService.InvokeOnMainThread(() =>
                        {
                            try
                            {
                                // The copy keeps the source's get and set abilities and its
                                // default value, but no current value; reads are forwarded to the
                                // instance by GetDynamicPropertyValue.
                                IFWDynamicPropertyInfo dynamicProperty = RegisterDynamicProperty(strPropertyName, refPropertyType, null, currentProperty.HasGetMethod, currentProperty.HasSetMethod, currentProperty.DefaultValue);
                                dynamicProperty.RegisterMetadata("Composer", refComposerInfo);
                            }
                            catch (Exception refEx)
                            {
                                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to register property " + strPropertyName, refEx);
                            }
                        });
                }

                List<IFWMethodInfo> lstDefaultMethodsInfo = refNewValue.Infos.ListMethods(refNewValue);
                foreach (IFWMethodInfo methodInfo in lstDefaultMethodsInfo)
                {
                    if (methodInfo.Name == "SetProperty") { continue; }

                    // For an export interface, the summary's export method is rebuilt without its
                    // selection parameter, because the selection list supplies those objects when
                    // the method is invoked.
                    if(IsExportInterface && m_refExternalAssetSummary != null && methodInfo.Name == m_refExternalAssetSummary.ExportMethodName)
                    {
                        IFWParameterInfo[] lstParameters = methodInfo.Parameters;
                        // One slot is kept back for the selection parameter. An export method with
                        // three parameters, one of them the selection collection, gets a two-slot
                        // array.
                        IFWParameterInfo[] lstDynamicParameters = new IFWParameterInfo[lstParameters.Length - 1]; // -1 => parameter of selected object
                        int i = 0;
                        foreach (IFWParameterInfo parameterInfo in lstParameters)
                        {
                            // The selection parameter is taken to be the collection whose item
                            // type is Object. Its name is remembered for the later Export call,
                            // and every other parameter is copied.
                            if (parameterInfo.Type.CheckIsCollection() && parameterInfo.Type.GetCollectionItemsType() as IFWExplicitTypeDescriptor == IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(Object)))
                            {
                                m_strExportMethodSelectionParameterName = parameterInfo.Name;
                            }
                            else
                            {
                                lstDynamicParameters[i++] = CreateDynamicParameterInfo(parameterInfo);
                            }
                        }

                        // The rebuilt method keeps the original method info under the
                        // "MethodInfos" metadata key, together with its composer metadata.
                        IFWDynamicMethodInfo dynamicMethod = new IFWDynamicMethodInfo(this, methodInfo.Name, methodInfo.Description, methodInfo.ResultType, lstDynamicParameters);
                        dynamicMethod.Metadatas["MethodInfos"] = methodInfo;
                        dynamicMethod.RegisterMetadata("Composer", methodInfo.GetMetadata("Composer"));
                        RegisterDynamicMethod(methodInfo.Name, dynamicMethod);
                    }
                    else
                    {
                        // Every other method except SetProperty is exposed unchanged;
                        // InvokeDynamicMethod forwards calls to the instance.
                        RegisterDynamicMethod(methodInfo.Name, methodInfo);
                    }
                }

                // Generates a one-parameter setter method for each settable property, so a
                // property can also be set through a method call.
                foreach (IFWPropertyInfo propertyInfo in lstDefaultPropertiesInfo)
                {
                    if (propertyInfo.HasSetMethod == false) { continue; }

                    string strSetterName = GENERATED_SETTER_PREFIX + propertyInfo.Name;
                    // No setter is generated when a method with that name already exists, for
                    // example when the instance itself defines SetColor for a Color property.
                    bool bAlreadyKnownMethod = DynamicMethods.Any(info => info.Name == strSetterName);
                    if (bAlreadyKnownMethod) { continue; }

                    // The single parameter, named GENERATED_SETTER_PARAMETER, takes the property's
                    // type and default value.
                    IFWDynamicParameterInfo refSetterParameter = new IFWDynamicParameterInfo(null, GENERATED_SETTER_PARAMETER, null,
                        propertyInfo.DefaultValue,
                        propertyInfo.Type,
                        true);

                    IFWDynamicMethodInfo dynamicMethod = new IFWDynamicMethodInfo(null, strSetterName, null,
                        typeof(void),
                        new IFWParameterInfo[] {
                            refSetterParameter});

                    IFWComposerInfo propertyComposer = propertyInfo.GetMetadata("Composer") as IFWComposerInfo;
                    // Only properties that have composer metadata give their setter a composer
                    // entry, displayed as "Set " plus the property's displayed name in the "Set
                    // Asset Properties" category.
                    if (propertyComposer != null)
                    {
                        string composerMethodDisplayedName = "Set " + propertyComposer.DisplayedName;
                        string strComposerCategory = "Set Asset Properties";
                        IFWComposerInfo methodComposer = new IFWComposerInfo(strSetterName, composerMethodDisplayedName, composerMethodDisplayedName, strComposerCategory);
                        dynamicMethod.RegisterMetadata("Composer", methodComposer);

                        IFWComposerInfo setterComposer = new IFWComposerInfo(refSetterParameter.Name, propertyComposer.DisplayedName, propertyComposer.DisplayedName, strComposerCategory);
                        refSetterParameter.RegisterMetadata("Composer", setterComposer);
                    }

                    RegisterDynamicMethod(strSetterName, dynamicMethod);
                    // Recorded so InvokeDynamicMethod can recognise the setter and the next
                    // instance change can remove it.
                    m_lstGeneratedSettersForProperties.Add(strSetterName);
                }

                List<IFWEventInfo> lstDefaultEventsInfo = refNewValue.Infos.ListEvents(refNewValue);
                foreach (IFWEventInfo eventInfo in lstDefaultEventsInfo)
                {
                    // Each instance event is re-exposed as a dynamic event keyed by its tree
                    // event, with the same handler type and composer metadata.
                    IFWDynamicEventInfo dynamicEvent = RegisterDynamicEvent(eventInfo.Metadatas["TreeEvent"] as IFWTreeEvent, eventInfo.EventHandlerType);
                    dynamicEvent.RegisterMetadata("Composer", eventInfo.GetMetadata("Composer"));

                    // Merges event arguments. Arguments already present on the dynamic event only
                    // take the composer metadata, and missing ones are added.
                    if (eventInfo.Arguments != null && dynamicEvent.Arguments != null)
                    {
                        foreach (IFWPropertyInfo argument in eventInfo.Arguments)
                        {
                            IFWPropertyInfo argFoundInDynEvent = dynamicEvent.Arguments.FirstOrDefault(info => info.Name == argument.Name);
                            if (argFoundInDynEvent != null)
                            {
                                argFoundInDynEvent.RegisterMetadata("Composer", argument.GetMetadata("Composer"));
                            }
                            else
                            {
                                dynamicEvent.AddArgument(argument);
                            }
                        }
                    }

                    // Instance events are routed to OnExternalAssetInstanceEventHandler and
                    // re-raised from this component.
                    eventInfo.RegisterEventHandler(refNewValue, this, "OnExternalAssetInstanceEventHandler");
                }

                // Value changes on the instance are re-raised here under this component's matching
                // property name.
                refNewValue.DynamicPropertyValueChanged += OnExternalAssetInstanceDynamicPropertyValueChanged;
            }
        }

        /// <summary>
        /// False while no summary is selected; otherwise the summary's own flag.
        /// </summary>
        public bool IsExportInterface
        {
            get
            {
                if (m_refExternalAssetSummary == null)
                {
                    return false;
                }
                return m_refExternalAssetSummary.IsExportInterface;
            }
        }
        #endregion

        #region IFWDisposableObject Members
        /// <summary>
        /// Releases export resources first, then clears Descriptor, ExternalAssetInstance and
        /// Protocol through their setters so that every subscription and reference is undone, and
        /// calls base.Dispose last.
        /// </summary>
        public override void Dispose()
        {
            // Unregister from export selection list
            if (m_refExportSelectionList != null && ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWExportInterfaceService>())
            {
                ServicesLocator.Resolve<IIFWExportInterfaceService>().UnregisterSelectionList(m_refExportSelectionList);
            }

            //Unregister export decorator
            if (m_refExportDecorator != null)
            {
                m_refExportDecorator.PropertyChanged -= OnExportDecoratorPropertyChanged;

                // Decorator event handlers are detached by the method name string, which must
                // match OnExportDecoratorEventHandler.
                List<IFWEventInfo> lstDefaultEventsInfo = m_refExportDecorator.Infos.ListEvents(m_refExportDecorator);
                foreach (IFWEventInfo eventInfo in lstDefaultEventsInfo)
                {
                    eventInfo.UnregisterEventHandler(m_refExportDecorator, this, "OnExportDecoratorEventHandler");
                }

                m_refExportDecorator.Dispose();
                m_refExportDecorator = null;
            }

            // Assigning null through the setters runs the change handlers, which unsubscribe
            // descriptor events, remove copied members and release the instance and protocol
            // references.
            this.Descriptor = null;
            ExternalAssetInstance = null;
            Protocol = null;
            m_refExternalAssetSummary = null;

            base.Dispose();
        }
        #endregion

        #region IFWAbstractDynamicDCVM Members

        /// <summary>
        /// Sets the specified property for this instance.
        /// </summary>
        /// <param name="strPropertyName">Name of the property.</param>
        /// <param name="refValue">The value.</param>
        /// <returns>True if the property has been set; otherwise false.</returns>
        public override bool SetDynamicPropertyValue(string strPropertyName, object refValue)
        {
            // Shared error logger. It names the missing piece, which is the descriptor when it is
            // null and otherwise the protocol.
            Action<string> LogError = strMessage => IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strMessage + " on interface asset " + ExternalAssetName + " since it " +
                (this.Descriptor == null ? "has no descriptor." : "defines no protocol."));

            if (this.Descriptor == null)
            {
                LogError("Can't set property " + strPropertyName);
                return false;
            }

            if (Protocol == null)
            {
                LogError("Can't set property " + strPropertyName);
                return false;
            }

            // Routing order: protocol top properties, then export-prefixed properties, then the
            // instance. FillDynamicDescriptor only registers top properties the instance lacks, so
            // the first two checks do not hide instance properties.
            if (m_lstTopDynamicsFromProtocol.Contains(strPropertyName))
            {
                return Protocol.SetPropertyValue(strPropertyName, refValue);
            }

            if (ExternalAssetInstance != null)
            {
                if(IsExportInterface && m_lstGeneratedExportInterfaceProperties.Contains(strPropertyName))
                {
                    // Removes the prefix, so "ExportInterfaceTarget" becomes "Target" on the
                    // decorator, which is then set by reflection.
                    string strExportPropertyName = strPropertyName.Remove(0, GENERATED_EXPORT_PREFIX.Length);
                    return IFWReflection.SetValueOfProperty(m_refExportDecorator, strExportPropertyName, refValue);
                }

                // Everything else, including properties copied from the instance, is written to
                // the instance.
                return ExternalAssetInstance.SetProperty(strPropertyName, refValue);
            }

            // Without an instance, only protocol top properties can be set, and any other name
            // fails with a warning.
            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Cannot set dynamic property " + strPropertyName + " on the root of an unamed interface asset");

            return false;
        }

        /// <summary>
        /// Gets the value of a property of this instance
        /// </summary>
        /// <param name="strPropertyName">Name of the property.</param>
        /// <param name="refValue">The value.</param>
        /// <returns>True if the property exists; otherwise false.</returns>
        public override bool GetDynamicPropertyValue(string strPropertyName, out object refValue)
        {
            // The out value is null whenever the method returns early.
            refValue = null;

            if (this.Descriptor == null)
            {
                return false;
            }

            if (Protocol == null)
            {
                return false;
            }

            // Protocol top properties always report success, even when the protocol returns null.
            if (m_lstTopDynamicsFromProtocol.Contains(strPropertyName))
            {
                refValue = Protocol.GetPropertyValue(strPropertyName);
                return true;
            }

            if (ExternalAssetInstance != null)
            {
                if(IsExportInterface)
                {
                    // The selection list property is answered from the field, with no reflection.
                    if (strPropertyName == GENERATED_EXPORT_SELECTION_LIST_PROPERTY)
                    {
                        refValue = m_refExportSelectionList;
                        return true;
                    }

                    // Decorator properties are read by reflection after the prefix is removed, and
                    // only while a decorator exists.
                    if (m_lstGeneratedExportInterfaceProperties.Contains(strPropertyName) && m_refExportDecorator != null)
                    {
                        string strExportPropertyName = strPropertyName.Remove(0, GENERATED_EXPORT_PREFIX.Length);
                        refValue = IFWReflection.GetValueOfProperty(m_refExportDecorator, strExportPropertyName);
                        return true;
                    }
                }

                // Every other name is read from the instance, which decides whether the property
                // exists.
                return ExternalAssetInstance.GetProperty(strPropertyName, out refValue);
            }

            // With no instance attached, the name is sent to the protocol, and a null value counts
            // as not found. A protocol exception is logged and also gives false.
            try
            {
                refValue = Protocol.GetPropertyValue(strPropertyName);
                return (refValue != null);
            }
            catch (Exception refEx)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't get property value for property '" + strPropertyName + "' of interface asset " + ExternalAssetName, refEx);
            }

            return false;
        }

        /// <summary>
        /// Invokes the method with the specified name and parameters.
        /// </summary>
        /// <param name="strMethodName">Name of the method.</param>
        /// <param name="dicParameters">The parameters.</param>
        /// <returns>The value returned by the method.</returns>
        public override object InvokeDynamicMethod(string strMethodName, Dictionary<string, object> dicParameters)
        {
            // Logs the failure and returns false, so a missing descriptor or protocol makes
            // InvokeDynamicMethod return a boxed false instead of null.
            Func<string, bool> LogError = strMessage =>
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strMessage + " of interface asset " + ExternalAssetName + " since it " +
                    (this.Descriptor == null ? "has no descriptor." : "defines no protocol"));

                return false;
            };

            if (this.Descriptor == null)
            {
                return LogError("Can't invoke method " + strMethodName);
            }

            if (Protocol == null)
            {
                return LogError("Can't invoke method " + strMethodName);
            }

            // Same routing order as for properties: protocol top names first, then generated
            // setters, export members, the export method, and finally the instance.
            if (m_lstTopDynamicsFromProtocol.Contains(strMethodName))
            {
                return Protocol.InvokeDynamicMethod(strMethodName, dicParameters);
            }

            if (ExternalAssetInstance != null)
            {
                if (m_lstGeneratedSettersForProperties.Contains(strMethodName))
                {
                    // Removes the three-character prefix, so the method "SetColor" sets the
                    // property "Color".
                    string strSetterName = strMethodName.Substring(GENERATED_SETTER_PREFIX.Length);

                    object refValue;
                    // A call without the expected parameter is logged and returns false, and
                    // nothing is written.
                    if (dicParameters.TryGetValue(GENERATED_SETTER_PARAMETER, out refValue) == false)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't find parameter for setter method '" + strMethodName + "' in interface asset " + ExternalAssetName);
                        return false;
                    }

                    // The value goes through the instance's dynamic setter, the same one used when
                    // the property is set directly.
                    return ExternalAssetInstance.SetDynamicPropertyValue(strSetterName, refValue);
                }
                else if(IsExportInterface)
                {
                    if (m_lstGeneratedExportInterfaceMethods.Contains(strMethodName))
                    {
                        // A prefixed decorator method such as "ExportInterfaceClear" is looked up
                        // as "Clear" on the decorator and invoked by reflection with the caller's
                        // parameter dictionary.
                        string strExportMethodName = strMethodName.Remove(0, GENERATED_EXPORT_PREFIX.Length);
                        IFWTypeMethodInfo methodInfo = IFWReflection.GetMethodInfo(m_refExportDecorator, strExportMethodName);
                        return methodInfo.Invoke(m_refExportDecorator, dicParameters);
                    }
                    else if(m_refExternalAssetSummary != null && strMethodName == m_refExternalAssetSummary.ExportMethodName)
                    {
                        return m_refExportDecorator.Export(ExternalAssetInstance, strMethodName, m_strExportMethodSelectionParameterName, dicParameters);
                    }
                }

                // Any other method, including export-interface methods that match neither branch
                // above, is invoked on the instance.
                return ExternalAssetInstance.InvokeDynamicMethod(strMethodName, dicParameters);
            }

            // Without an instance, only protocol top methods can be invoked, and other names log a
            // warning and return null.
            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Cannot invoke the method " + strMethodName + " on the root of an unamed interface asset");

            return null;
        }

        #endregion

        #region Public static methods
        /// <summary>
        /// Parses a query string and returns the value of the first key equal to "name" ignoring
        /// case, e.g. "name=Cam&amp;x=1" gives "Cam"; empty string when absent. A value-less token
        /// gives a null key, which is skipped.
        /// </summary>
        public static String GetExternalAssetName(String strDynamicFileParameters)
        {
            // NameValueCollection.Get returns every value of a repeated key joined by commas, so
            // "name=a&name=b" gives "a,b".
            NameValueCollection refQueryCollection = HttpUtility.ParseQueryString(strDynamicFileParameters);
            foreach (String refKeyString in refQueryCollection.AllKeys)
            {
                if (refKeyString != null && refKeyString.ToLowerInvariant() == "name")
                {
                    return refQueryCollection.Get(refKeyString);
                }
            }
            return string.Empty;
        }

        #endregion

        #region Protected/Private members

        #region Descriptor/Protocol/Dynamics...
 
        /// <summary>
        /// Reads the descriptor at the current path, optionally replacing the path first, then
        /// creates the protocol and initializes the asset. A failure is kept in m_strErrorMessage,
        /// and the state is always recomputed at the end.
        /// </summary>
        protected void LoadDescriptor(String strNewDescriptorPath = null)
        {
            // A missing path, services locator or descriptor manager ends the load quietly, before
            // UpdateState runs and without touching the error message.
            if(m_refDescriptorPath == null)
            {
                return;
            }

            if (this.ServicesLocator == null)
            {
                return;
            }

            IIFWExternalAssetDescriptorManager refDescriptorManager = this.ServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>();
            if (refDescriptorManager == null)
            {
                return;
            }

            try
            {
                m_strErrorMessage = null;
                if(!string.IsNullOrEmpty(strNewDescriptorPath))
                {
                    // The field is written directly, so no DescriptorPathChanged event is raised
                    // and the path setter does not trigger a second load.
                    m_refDescriptorPath = new Uri(strNewDescriptorPath);
                }
                // Assigning through the Descriptor property moves the obsolete and availability
                // subscriptions to the descriptor just read.
                this.Descriptor = refDescriptorManager.ReadDescriptor(m_refDescriptorPath) as IFWExternalAssetDescriptor;
                this.AvailabilityInfo = this.Descriptor.AvailabilityInfo;

                // Create matching protocol from descriptor.
                Protocol = IFWExternalAssetFactory.CreateProtocolFromDescriptor(this.ServicesLocator, this.Descriptor);

                // Runs only when both the descriptor read and the protocol creation succeed; any
                // exception skips it.
                InitializeExternalAsset();
            }
            catch (IFWExternalAssetException refEx)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to create protocol from descriptor: '" + DescriptorPath.LocalPath + "'.", refEx);
                // The error message is set on failure and cleared at the start of each load.
                m_strErrorMessage = refEx.Message;
            }
            catch (Exception refEx)
            {
                // Exceptions other than IFWExternalAssetException are logged in full but shown to
                // the user only as a generic message.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to create protocol from descriptor: '" + DescriptorPath.LocalPath + "'.", refEx);
                m_strErrorMessage = "Unexpected error !";
            }
            finally
            {
                //Update view model state.
                UpdateState();
            }
        }

        /// <summary>
        /// Rebuilds the asset after the protocol reports a change, showing a loading state while
        /// this runs.
        /// </summary>
        void OnProtocolChanged(Object sender, EventArgs eventArgs)
        {
            // Replaces the state directly, so the loading state stays visible until UpdateState
            // recomputes it after the rebuild.
            State = new IFWLoadingStateVM();

            foreach (String strPropertyName in m_lstTopDynamicsFromProtocol)
            {
                UnregisterDynamicProperty(strPropertyName);
            }

            // The top property names are not removed from the list here; FillDynamicDescriptor
            // clears and refills it.
            InitializeExternalAsset();

            UpdateState();

            if (ExternalAssetInstance != null)
            {
                // Raises a value change for every instance property, so bindings re-read values
                // the protocol change may have altered.
                foreach(IFWDynamicPropertyInfo propertyInfo in ExternalAssetInstance.DynamicProperties)
                {
                    RaiseDynamicPropertyValueChanged(propertyInfo.Name);
                }
            }
        }

        /// <summary>
        /// Selects the named asset when the descriptor lists assets, sets up its export and
        /// converter extras, and then registers the protocol top properties. It returns early when
        /// the descriptor, the protocol or the name is missing.
        /// </summary>
        protected void InitializeExternalAsset()
        {
            if (Descriptor == null) { return; }
            if (Protocol == null) { return; }

            // A descriptor that lists no assets is used as a whole: no instance is looked up and
            // only protocol top properties are exposed.
            bool bNoReferences = (this.Descriptor.GetAvailableExternalAssets() == null) ||
                                 (this.Descriptor.GetAvailableExternalAssets().Count == 0);


            if (!bNoReferences)
            {
                // The descriptor lists assets but none has been chosen yet. Nothing is registered
                // until ExternalAssetName is set, which calls this method again.
                if (ExternalAssetName == null)
                {
                    return;
                }

                // The lookup may return null. The instance is then left as it was, and if it is
                // still null the error branch below records the failure.
                m_refExternalAssetSummary = this.Descriptor.GetExternalAssetByName(ExternalAssetName);
                try
                {
                    if (m_refExternalAssetSummary != null)
                    {
                        ExternalAssetInstance = Protocol.GetExternalAssetInstance(m_refExternalAssetSummary);
                    }

                    // A null instance is recorded as an error, and the export, converter and top
                    // property steps are skipped.
                    if (ExternalAssetInstance == null)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to initialize external asset '" + m_refExternalAssetName + "'");
                        m_strErrorMessage = "Fail to initialize external asset '" + m_refExternalAssetName + "'";
                        return;
                    }
                }
                catch (IFWExternalAssetException refEx)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to initialize external asset '" + m_refExternalAssetName + "'", refEx);
                    m_strErrorMessage = refEx.Message;
                    return;
                }

                // Export extras are rebuilt on every initialization; InitializeExportInterface
                // first releases any previous setup.
                if (m_refExternalAssetSummary != null && m_refExternalAssetSummary.IsExportInterface)
                {
                    InitializeExportInterface();
                }

                // Converter registration needs the converters service. Each non-null converter
                // method is registered by name, with this component as its owner.
                if (m_refExternalAssetSummary != null && m_refExternalAssetSummary.IsConverter && m_refExternalAssetSummary.ConverterMethods != null)
                {
                    if (ServicesLocator != null && ServicesLocator.HasService<IIFWConvertersService>())
                    {
                        foreach (IFWMethodInfo refConverterMethodInfos in m_refExternalAssetSummary.ConverterMethods)
                        {
                            if (refConverterMethodInfos == null) { continue; }

                            ServicesLocator.Resolve<IIFWConvertersService>().RegisterExternalConverter(this, refConverterMethodInfos.Name);
                        }
                    }
                }  
            }

            // Also runs for descriptors that list no assets, where it is the only source of
            // dynamic properties.
            FillDynamicDescriptor();
        }   

        /// <summary>
        /// Reverses InitializeExportInterface: unregisters the selection list and its property,
        /// detaches and disposes the decorator, and removes every prefixed property, method and
        /// event.
        /// </summary>
        private void ReleaseExportInterface()
        {
            if (m_refExportSelectionList != null)
            {
                if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWExportInterfaceService>())
                {
                    ServicesLocator.Resolve<IIFWExportInterfaceService>().UnregisterSelectionList(m_refExportSelectionList);
                }
                UnregisterDynamicProperty(GENERATED_EXPORT_SELECTION_LIST_PROPERTY);
                m_refExportSelectionList = null;
            }

            if (m_refExportDecorator != null)
            {
                m_refExportDecorator.PropertyChanged -= OnExportDecoratorPropertyChanged;
                foreach (IFWEventInfo eventInfo in m_refExportDecorator.Infos.ListEvents(m_refExportDecorator))
                {
                    eventInfo.UnregisterEventHandler(m_refExportDecorator, this, "OnExportDecoratorEventHandler");
                }
                // The three export tree events are removed explicitly, since they are the only
                // ones InitializeExportInterface registers.
                UnregisterDynamicEvent(IFWExternalAssetExportDecorator.ExportSelectionItemAddedTreeEvent);
                UnregisterDynamicEvent(IFWExternalAssetExportDecorator.ExportSelectionItemRemovedTreeEvent);
                UnregisterDynamicEvent(IFWExternalAssetExportDecorator.ExportSelectionClearedTreeEvent);
                m_refExportDecorator.Dispose();
                m_refExportDecorator = null;
            }

            foreach (string strPropertyName in m_lstGeneratedExportInterfaceProperties)
            {
                UnregisterDynamicProperty(strPropertyName);
            }
            m_lstGeneratedExportInterfaceProperties.Clear();

            foreach (string strMethodName in m_lstGeneratedExportInterfaceMethods)
            {
                UnregisterDynamicMethod(strMethodName);
            }
            m_lstGeneratedExportInterfaceMethods.Clear();
        }

        /// <summary>
        /// Sets up a fresh selection list and export decorator and exposes the decorator's members
        /// here under GENERATED_EXPORT_PREFIX. The release at the start keeps repeated calls from
        /// registering twice.
        /// </summary>
        protected void InitializeExportInterface()
        {
            ReleaseExportInterface();

            string exportCategory = null;
            // The export members take the composer category of the first dynamic property that has
            // composer metadata; without one they fall back to "Sharing queue".
            if (DynamicProperties != null)
            {
                foreach (IFWDynamicPropertyInfo refPropertyInfo in DynamicProperties)
                {
                    IFWComposerInfo refPropComposer = refPropertyInfo.GetMetadata("Composer") as IFWComposerInfo;
                    if (refPropComposer != null)
                    {
                        exportCategory = refPropComposer.Category;
                        break;
                    }
                }
            }

            if(exportCategory == null)
            {
                exportCategory = "Sharing queue";
            }

            m_refExportSelectionList = new IFWExportUriSelectionList();

            IFWTypeDescriptor selectionListTypeDescriptor = m_refExportSelectionList.GetTypeDescriptor();
            m_refExportSelectionList.ServicesLocator = ServicesLocator;
            // Registered readable but not writable, with the list itself as its value.
            IFWDynamicPropertyInfo shareListDynProperty = RegisterDynamicProperty(GENERATED_EXPORT_SELECTION_LIST_PROPERTY, selectionListTypeDescriptor, m_refExportSelectionList, true, false, null);
            shareListDynProperty.RegisterMetadata("Composer", new IFWComposerInfo(GENERATED_EXPORT_SELECTION_LIST_PROPERTY, "Items currently selected for sharing.", "Sharing queue", exportCategory, null, null, null, IFWComposerResourceRole.None, true, true, null));

            if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWExportInterfaceService>())
            {
                // The list is registered with the export interface service only when that service
                // is present, matching the unregistration in ReleaseExportInterface and Dispose.
                ServicesLocator.Resolve<IIFWExportInterfaceService>().RegisterSelectionList(m_refExportSelectionList);
            }


            // Create export decorator
            m_refExportDecorator = new IFWExternalAssetUriExportDecorator(ServicesLocator, m_refExportSelectionList);

            List<IFWPropertyInfo> refIFWSTDPropertiesInfolist = m_refExportDecorator.Infos.ListProperties(m_refExportDecorator);
            foreach (IFWPropertyInfo propertyInfo in refIFWSTDPropertiesInfolist)
            {
                // Each decorator property gets a prefixed copy whose initial value is the
                // decorator's value at this moment. Later reads and writes go through reflection
                // in the dynamic accessors.
                IFWDynamicPropertyInfo refIFWDynamicPropertyInfo = RegisterDynamicProperty(GENERATED_EXPORT_PREFIX + propertyInfo.Name, propertyInfo.Type, propertyInfo.GetPropertyValue(m_refExportDecorator), propertyInfo.HasGetMethod, propertyInfo.HasSetMethod, null);
                IFWComposerInfo refIFWComposerInfo = propertyInfo.GetMetadata("Composer") as IFWComposerInfo;
                if (exportCategory != null)
                {
                    // The composer category is overwritten on the decorator's own composer
                    // metadata object before it is attached to the copy.
                    refIFWComposerInfo.Category = exportCategory;
                }
                refIFWDynamicPropertyInfo.RegisterMetadata("Composer", refIFWComposerInfo);
                m_lstGeneratedExportInterfaceProperties.Add(refIFWDynamicPropertyInfo.Name);
            }

            List<IFWMethodInfo> refIFWSTDMethodsInfoList = m_refExportDecorator.Infos.ListMethods(m_refExportDecorator);
            foreach (IFWMethodInfo methodInfo in refIFWSTDMethodsInfoList)
            {
                // Every decorator method except SetProperty is exposed with the prefix, and the
                // registered name is recorded for routing and release.
                if (methodInfo.Name != "SetProperty")
                {
                    IFWDynamicMethodInfo refIFWDynamicMethodInfo = RegisterDynamicMethod(GENERATED_EXPORT_PREFIX + methodInfo.Name, methodInfo);
                    m_lstGeneratedExportInterfaceMethods.Add(refIFWDynamicMethodInfo.Name);
                }
            }


            // Decorator property changes are re-announced under their prefixed names by
            // OnExportDecoratorPropertyChanged.
            m_refExportDecorator.PropertyChanged += OnExportDecoratorPropertyChanged;
            List<IFWEventInfo> lstDefaultEventsInfo = m_refExportDecorator.Infos.ListEvents(m_refExportDecorator);
            foreach (IFWEventInfo eventInfo in lstDefaultEventsInfo)
            {
                IFWTreeEvent refEvent = null;
                // Decorator events are mapped by name onto the three static export tree events.
                switch(eventInfo.Name)
                {
                    case "ExportSelectionItemAdded":
                        refEvent = IFWExternalAssetExportDecorator.ExportSelectionItemAddedTreeEvent;
                        break;
                    case "ExportSelectionItemRemoved":
                        refEvent = IFWExternalAssetExportDecorator.ExportSelectionItemRemovedTreeEvent;
                        break;
                    case "ExportSelectionCleared":
                        refEvent = IFWExternalAssetExportDecorator.ExportSelectionClearedTreeEvent;
                        break;
                    default:
                        break;
                }

                if (refEvent == null)
                {
                    // Any other decorator event name stops initialization, so each new decorator
                    // event needs its own case above.
                    throw new NotImplementedException("Trigger '" + eventInfo.Name + "' is not fully implemented in IFWExternalAssetDCVM.");
                }

                IFWDynamicEventInfo refDynEvent = RegisterDynamicEvent(refEvent, eventInfo.EventHandlerType);
                refDynEvent.RegisterMetadata("Composer", eventInfo.GetMetadata("Composer"));

                // Same argument merge as for instance events: composer metadata for arguments that
                // already exist, AddArgument for missing ones.
                if (eventInfo.Arguments != null && refDynEvent.Arguments != null)
                {
                    foreach (IFWPropertyInfo argument in eventInfo.Arguments)
                    {
                        IFWPropertyInfo argFoundInDynEvent = refDynEvent.Arguments.FirstOrDefault(info => info.Name == argument.Name);
                        if (argFoundInDynEvent != null)
                        {
                            argFoundInDynEvent.RegisterMetadata("Composer", argument.GetMetadata("Composer"));
                        }
                        else
                        {
                            refDynEvent.AddArgument(argument);
                        }
                    }
                }
                eventInfo.RegisterEventHandler(m_refExportDecorator, this, "OnExportDecoratorEventHandler");
            }
        }
         
        /// <summary>
        /// Registers the protocol's top properties under names that neither this component nor the
        /// instance already has, and records them so property and method calls for those names go
        /// to the protocol.
        /// </summary>
        protected void FillDynamicDescriptor()
        {
            if (this.Descriptor == null)
            {
                return;
            }

            if (Protocol == null)
            {
                return;
            }

            // Cleared first, so only names registered in this pass are routed to the protocol.
            m_lstTopDynamicsFromProtocol.Clear();

            // Asks for top properties with the flag set to true exactly when no instance is
            // attached.
            bool bAllowMultipleTopProperties = ExternalAssetInstance == null;
            List<IParameter> topProperties = Protocol.GetTopProperties(bAllowMultipleTopProperties);

            if (topProperties != null && topProperties.Count > 0)
            {
                foreach (IParameter parameter in topProperties)
                {
                    IFWDynamicPropertyInfo refDynPropertyInfo = null;
                    if (ExternalAssetInstance != null)
                    {
                        refDynPropertyInfo = ExternalAssetInstance.DynamicProperties.FirstOrDefault(info => info.Name == parameter.Name);
                    }

                    IFWDynamicPropertyInfo dynDynPropertyInfo = DynamicProperties.FirstOrDefault(info => info.Name == parameter.Name);
                    // A name already present here or on the instance is skipped. It is then not
                    // recorded, so its reads and writes are not sent to the protocol.
                    if (dynDynPropertyInfo == null && refDynPropertyInfo == null)
                    {
                        IFWTypeDescriptor refParameterTypeDescriptor = null;
                        // A parameter with enum values gets a generated enum type built from that
                        // list; otherwise its type is resolved from the protocol descriptor by
                        // type name.
                        if (parameter.EnumValues != null && parameter.EnumValues.Any())
                        {
                            refParameterTypeDescriptor = IFWExplicitTypeDescriptor.GetTypeDescriptor(IFWExternalAssetHelper.CreateEnumForList(parameter.Name, parameter.EnumValues.ToList()));
                        }
                        else
                        {
                            refParameterTypeDescriptor = Protocol.Descriptor.GetDescriptorTypeByName(parameter.ValueType);
                        }

                        // Registered readable and writable, with the parameter's default value as
                        // both initial value and default.
                        RegisterDynamicProperty(parameter.Name,
                            refParameterTypeDescriptor,
                            parameter.DefaultValue,
                            true, true,
                            parameter.DefaultValue);

                        // Register top properties from protocol, since we cannot add similar properties from underlying external asset
                        m_lstTopDynamicsFromProtocol.Add(parameter.Name);
                    }
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Matches the changed property name without regard to case. For example, "speed" on the
        /// instance raises the change for this component's "Speed", using this component's
        /// spelling.
        /// </summary>
        protected void OnExternalAssetInstanceDynamicPropertyValueChanged(object sender, IFWGenericEventArgs<string> args)
        {
            IFWDynamicPropertyInfo refDynamicPropertyInfo = DynamicProperties.FirstOrDefault(info => info.Name.ToLowerInvariant() == args.Param.ToLowerInvariant());
            if (refDynamicPropertyInfo != null)
            {
                RaiseDynamicPropertyValueChanged(refDynamicPropertyInfo.Name);
            }
        }

        protected void OnExternalAssetInstanceEventHandler(IFWTreeViewModel sender, IFWTreeEventArgs args)
        {
            // The original source is replaced by this component, so listeners see the event as
            // coming from it rather than from the wrapped instance.
            args.OriginalSource = this;
            RaiseDynamicEvent(args.TreeEvent.Name, args);
        }

        protected void OnExportDecoratorEventHandler(IFWTreeViewModel sender, IFWTreeEventArgs args)
        {
            // Same re-raising as for instance events: this component becomes the source and the
            // event is raised by its tree event name.
            args.OriginalSource = this;
            RaiseDynamicEvent(args.TreeEvent.Name, args);
        }

        void OnExportDecoratorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Maps decorator property "Target" to "ExportInterfaceTarget". Changes to decorator
            // properties that were never registered here are ignored.
            string propertyName = GENERATED_EXPORT_PREFIX + args.PropertyName;
            if(m_lstGeneratedExportInterfaceProperties.Contains(propertyName))
            {
                NotifyPropertyChanged(propertyName);
            }
        }
        #endregion

        #region IFWAbstractDCVM Members
        /// <summary>
        /// Checks are ordered: a stored error message wins, then a missing path, an unread
        /// descriptor, a missing protocol and a missing instance for a named asset. Only when none
        /// apply does the base class decide.
        /// </summary>
        protected override IFWAbstractStateVM ComputeDesiredState()
        {
            if (!string.IsNullOrEmpty(m_strErrorMessage))
            {
                return new IFWErrorStateVM(m_strErrorMessage);
            }

            if (DescriptorPath == null)
            {
                return new IFWUninitializedStateVM();
            }

            // The path is set but no descriptor is loaded, so the path is named in the error.
            if (DescriptorPath != null && this.Descriptor == null)
            {
                return new IFWErrorStateVM("Unable to read descriptor file: '" + DescriptorPath.LocalPath + "'.");
            }

            if (this.Descriptor != null && Protocol == null)
            {
                return new IFWErrorStateVM("Unable to create protocol from the descriptor '" + DescriptorPath.LocalPath + "'.");
            }

            // The instance check applies only when a name is set, so a descriptor that lists no
            // assets and has no name can still reach the base state.
            if (!string.IsNullOrEmpty(ExternalAssetName) && ExternalAssetInstance == null)
            {
                return new IFWErrorStateVM("Unable to create interface asset from '" + DescriptorPath.LocalPath + "'.");
            }

            return base.ComputeDesiredState();
        }
        #endregion

        #region Fields
        /// <summary>
        /// Names of properties registered from protocol top properties. Property and method routing
        /// sends these names to the protocol before anything else.
        /// </summary>
        private readonly List<string> m_lstTopDynamicsFromProtocol = new List<string>();

        // Generated methods for setting properties, identified by their name.
        private readonly List<string> m_lstGeneratedSettersForProperties = new List<string>();

        // Generated methods from the export decorator
        private readonly List<string> m_lstGeneratedExportInterfaceMethods = new List<string>();
        /// <summary>
        /// Prefixed names of the decorator properties registered by InitializeExportInterface, used
        /// for routing, change relaying and release.
        /// </summary>
        private readonly List<string> m_lstGeneratedExportInterfaceProperties = new List<string>();

        #endregion

        #endregion
    }
}
