/*
 * Keeps a view model in step with a contract model. Assigning Model tears down the previous
 * model's mapping, property and attachment wrappers and URI subscription. It then builds new
 * wrappers, copies Name, Type, Domain and Uri from the model, and subscribes to its URI changes.
 * Binding values aimed at "Uri" go to either Uri or DomainComponent, depending on their runtime
 * type. Flags record which of the two the binding set, so the next binding value clears only that
 * one.
 */
using System;
using System.Xml.Serialization;

using SellaNex.Attributes;
using SellaNex.SystemCore;
using SellaNex.Assets.Assets;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.ViewModel.Mapping;
using SellaNex.Assets.Bindings;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Helpers;
using SellaNex.Assets.Attachments;
using SellaNex.Presentation.ViewModel.Visuals.Attachments;
using SellaNex.Assets.DomainComponents;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Assets.Infos;
using SellaNex.Presentation.ViewModel.Visuals.Properties;
using SellaNex.Assets.Composites;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Assets.Services;

namespace SellaNex.Presentation.ViewModel.Visuals.Contract
{
    [Serializable]
    public class ResolvableVM : IFWResolvableVM, IIFWCustomBindingClient, IModelConsumer<ContractModel>
    {
#region IFWCustomBindingClient

        /// <summary>
        /// Marks a Uri that came from a binding, so the next binding value can clear it first; a
        /// Uri set any other way is left alone by ApplyBindingValue.
        /// </summary>
        protected bool m_bUriSetByBinding = false;
        protected bool m_bDomainComponentSetByBinding = false;

        /// <summary>
        /// For the "Uri" target, this first clears whatever the previous binding call set, then
        /// routes by runtime type. Example: a Uri arrives, then a domain component VM; the second
        /// call nulls Uri, resets its flag and sets DomainComponent with its own flag. A null value
        /// leaves both cleared.
        /// </summary>
        public void ApplyBindingValue(IFWBindingInfos refBindingInfo, object refValue)
        {
            if (refBindingInfo.TargetPropertyName == "Uri")
            {
                if (m_bUriSetByBinding)
                {
                    Uri = null;
                    m_bUriSetByBinding = false;
                }
                if (m_bDomainComponentSetByBinding)
                {
                    DomainComponent = null;
                    m_bDomainComponentSetByBinding = false;
                }

                if (refValue != null)
                {
                    if (refValue is Uri)
                    {
                        m_bUriSetByBinding = true;
                        Uri = refValue as Uri;
                    }
                    else if (refValue is IFWDomainComponentVM)
                    {
                        m_bDomainComponentSetByBinding = true;
                        DomainComponent = refValue as IFWDomainComponentVM;
                    }
                    else
                    {
                        // Any other type is rejected, but only after the previous binding values
                        // have already been cleared.
                        throw new Exception("Invalid binding : Cannot set the Uri property of asset '" + Name + "' to an object of type '" + refValue.GetType() + "'");
                    }
                }
            }
            else
            {
                // Targets other than "Uri" are written by reflection onto the binding's target
                // object and never touch the flags.
                IFWReflection.SetValueOfProperty(refBindingInfo.TargetObject, refBindingInfo.TargetPropertyName, refValue);
            }
        }

#endregion

#region Model

        protected ContractModel m_refModel;

        [IstarSync(skip = true)]
        public ContractModel Model
        {
            get { return m_refModel; }
            set
            {
                // Captured before the field changes so the hook and the event both receive the old
                // model.
                ContractModel refOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;

                    // The rebuild and field sync run before the notification and the ModelChanged
                    // event, so listeners see a VM already populated from the new model. Assigning
                    // the current model again does nothing.
                    HandleModelChanged(refOldValue, m_refModel);

                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ContractModel> ModelChanged;
        protected void RaiseModelChanged(ContractModel refOldValue, ContractModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<ContractModel>(refOldValue, refNewValue));
            }
        }
#endregion

#region Name
        protected string m_refName = "";
        public string Name
        {
            get { return m_refName; }
            set
            {
                string refOldValue = m_refName;
                // Strings compare by value here, so assigning equal text raises no notification or
                // event.
                if (m_refName != value)
                {
                    m_refName = value;

                    HandleNameChanged(refOldValue, m_refName);

                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> NameChanged;
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Subclass hook; it runs after the field is updated and before any notification.
        /// </summary>
        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        {
        }

#endregion

#region Properties

        protected IPProperties<ContractModel> m_refProperties;
        public IPProperties<ContractModel> Properties
        {
            get
            {
                return m_refProperties;
            }
            set
            {
                // Only a property notification is raised; unlike Model and Name, there is no
                // old/new event.
                if (m_refProperties != value)
                {
                    m_refProperties = value;
                    NotifyPropertyChanged("Properties");
                }
            }
        }

#endregion

#region Constructor/Dispose
        public ResolvableVM()
        {
        }

        public ResolvableVM(IIFWServicesLocator refServicesLocator) : this()
        {
            ServicesLocator = refServicesLocator;
        }

        public ResolvableVM(IIFWServicesLocator refServicesLocator, ContractModel refContractModel)
            : this(refServicesLocator)
        {
            Model = refContractModel;
        }

        /// <summary>
        /// Handles the model's UriValueChanged by passing the changed property value to the helper,
        /// which updates this VM's requestor Uri. A Param of another type reaches the helper as
        /// null through the "as" cast. Clearing IsPropagating stops the tree event here.
        /// </summary>
        protected void OnModelUriValueChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> refArgs)
        {
            PresentationHelper.UpdateRequestorUriFromPropertyModel(ServicesLocator, this, Name, refArgs.Param as PropertyValueModel);
            refArgs.IsPropagating = false;
        }

        /// <summary>
        /// True only while HandleModelChanged copies fields. HandleDomainComponentChanged checks it
        /// so the Domain sync does not start a separate None-part initialization ahead of the full
        /// one that follows.
        /// </summary>
        protected bool m_bSettingModel = false;
        protected virtual void HandleModelChanged(ContractModel refOldValue, ContractModel refNewValue)
        {
            // Teardown of the old model: its mapping is removed, its wrappers are disposed and the
            // handler is unsubscribed, so the old model no longer reaches this VM.
            if (refOldValue != null)
            {
                // The mapping is added or removed only when a services locator is present.
                if (ServicesLocator != null)
                {
                    ModelVMCompositeMappingServiceHelper.RemoveMapping(ServicesLocator, refOldValue, this);
                }
                if (Properties != null)
                {
                    Properties.Dispose();
                    Properties = null;
                }
                if (Attachments != null)
                {
                    Attachments.Dispose();
                    Attachments = null;
                }

                refOldValue.UriValueChanged -= OnModelUriValueChanged;
            }

            if (refNewValue != null)
            {
                if (ServicesLocator != null)
                {
                    ModelVMCompositeMappingServiceHelper.AddMapping(ServicesLocator, refNewValue, this);
                }
                // The wrappers exist before the sync below, since synchronization may go through
                // them.
                Properties = new IPProperties<ContractModel>(this, refNewValue);
                Attachments = new IPAttachments(this, refNewValue);

                // Name is synchronized first so the Type and Domain warnings and the Uri helper
                // call already use the model's name.
                m_bSettingModel = true;
                SynchronizeVMFromModel("Name");
                SynchronizeVMFromModel("Type");
                SynchronizeVMFromModel("Domain");
                SynchronizeVMFromModel("Uri");
                m_bSettingModel = false;

                // A single initialization for the Attachment and Property parts runs after all
                // fields are copied.
                PresentationHelper.InitializeProperties(refNewValue, this, IFWCompositePartTypes.Attachment | IFWCompositePartTypes.Property, null);

                // Subscribing last means URI changes raised during setup are not delivered to this
                // VM.
                refNewValue.UriValueChanged += OnModelUriValueChanged;
            }
        }

        protected override void HandleDomainComponentChanged(IFWDomainComponentVM refOldValue, IFWDomainComponentVM refNewValue)
        {
            base.HandleDomainComponentChanged(refOldValue, refNewValue);

            // Once a model is set, picking up a new domain component re-runs property
            // initialization for the None part only. Clearing the component does not trigger it.
            if (refNewValue != null && Model != null)
            {
                if (!m_bSettingModel)
                {
                    PresentationHelper.InitializeProperties(Model, this, IFWCompositePartTypes.None, null);
                }
            }
        }

        public override void Dispose()
        {
            // Clearing Model runs the full teardown and raises change notifications before base
            // disposal.
            Model = null;
            base.Dispose();
        }

#endregion

        /// <summary>
        /// Untyped access to the same object as Model.
        /// </summary>
        public object GetModel()
        {
            return Model;
        }

        public bool PauseSynchronization { get; set; }

        public bool InitialazingPropertiesFromModel { get; set; }

        #region IModelConsumer members

        /// <summary>
        /// Copies one named model field into the VM and needs Model to be non-null. For Name, Type
        /// and Domain, an empty model value leaves the VM unchanged instead of clearing it.
        /// Unrecognized names are ignored.
        /// </summary>
        public void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            switch (strModelPropertyNameToSynchronize)
            {
                case "Domain":
                    if (!string.IsNullOrEmpty(Model.Domain))
                    {
                        // The domain name is looked up in the library, and a new component is
                        // created from the found infos. Assigning it goes through
                        // HandleDomainComponentChanged. If the name is not found, a warning is
                        // logged and the current component stays.
                        IFWDomainComponentInfos refDomainInfo = ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(Model.Domain);
                        if (refDomainInfo != null)
                        {
                            DomainComponent = ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().Create(refDomainInfo);                               
                        }
                        else
                        {
                            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The domain component '" + Model.Domain + "' can't be found for the asset '" + Name + "'.", IFWLogPriority.Medium);
                        }
                    }
                    break;
                case "Name":
                    if (!string.IsNullOrEmpty(Model.Name))
                    {
                        Name = Model.Name;
                    }
                    break;
                case "Type":
                    if (!string.IsNullOrEmpty(Model.Type))
                    {
                        IFWContractInfos refContractInfo = ServicesLocator.Resolve<IIFWContractsLibrary>().GetInfos(Model.Type);
                        if (refContractInfo != null)
                        {
                            // The contract library maps the type name to infos, and Contract takes
                            // the Type held there.
                            Contract = refContractInfo.Type;
                        }
                        else
                        {
                            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The contract type " + Model.Type + " can't be found for the asset '" + Name + "'.", IFWLogPriority.Medium);
                        }
                    }
                    break;
                case "Uri":
                    // Unlike the other cases, Uri is passed to the helper even when it is null or
                    // empty.
                    PresentationHelper.UpdateRequestorUriFromPropertyModel(ServicesLocator, this, Name, Model.Uri);
                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}
