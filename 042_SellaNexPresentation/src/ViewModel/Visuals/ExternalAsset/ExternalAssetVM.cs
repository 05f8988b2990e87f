/*
 * Wraps an ExternalAssetModel as a view model. Assigning Model tears down everything tied to the
 * old model: its descriptor-path subscription, the model-to-VM mapping, Properties, Attachments,
 * export registration and the domain component. It then builds the same set for the new model and
 * copies Name, DescriptorPath and ExternalAssetName across. While that rebuild runs,
 * m_bSettingModel stops HandleDomainComponentChanged from doing a full property initialization.
 * Later descriptor-path edits on the model reach the view model through
 * OnDescriptorPathDataChanged. Binding values aimed at "Uri" go either to Uri or to
 * DomainComponent, and Dispose clears Model so the same teardown runs.
 */
using System;
using System.Linq;
using System.Windows.Markup;

using SellaNex.Assets.Assets;
using SellaNex.SystemCore;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;

using SellaNex.Assets.Common;
using SellaNex.Assets.Attachments;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Composites;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Bindings;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.ServicesLocator.Interfaces.Error;
using SellaNex.Attributes;

using SellaNex.Presentation.ViewModel.Visuals.Properties;
using SellaNex.Presentation.ViewModel.Mapping;
using SellaNex.Presentation.Services;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Presentation.ViewModel.Visuals.Attachments;
using SellaNex.Assets.States;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;

using CM = SellaNex.Presentation.Common;


namespace SellaNex.Presentation.ViewModel.Visuals.ExternalAsset
{
    public class ExternalAssetVM : IFWResolvableVM, IIFWCustomBindingClient, IModelConsumer<ExternalAssetModel>
    {
        /// <summary>
        /// These record whether Uri or DomainComponent currently holds a value put there by
        /// ApplyBindingValue, so the next "Uri" binding value clears only what the binding itself
        /// set.
        /// </summary>
        protected bool m_bUriSetByBinding = false;
        protected bool m_bDomainComponentSetByBinding = false;

        //----------------------------------------------------------------------
        [IstarSync(skip = true)]
        public ExternalAssetModel Model
        {
            get
            {
                return m_refModel;
            }
            set
            {
                ExternalAssetModel refOldValue = m_refModel;
                // Assigning the same instance again does nothing. Otherwise the model is rewired
                // first, then PropertyChanged is raised, then ModelChanged, so listeners see a
                // fully rebuilt view model.
                if (m_refModel != value)
                {
                    m_refModel = value;
                    
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }
        protected ExternalAssetModel m_refModel = null;
        public event IFWPropertyChangedEventHandler<ExternalAssetModel> ModelChanged;
        protected void RaiseModelChanged(ExternalAssetModel refOldValue, ExternalAssetModel refNewValue)
        {
            // With no subscribers, nothing is raised.
            if (null != ModelChanged)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<ExternalAssetModel>(refOldValue, refNewValue));
            }
        }
        //----------------------------------------------------------------------

        public string Name
        {
            get { return m_refName; }
            set
            {
                string refOldValue = m_refName;
                // Strings compare by value, so assigning equal text raises no notifications.
                if (m_refName != value)
                {
                    m_refName = value;
                    HandleNameChanged(refOldValue, m_refName);
                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }
        protected string m_refName = "";
        public event IFWPropertyChangedEventHandler<string> NameChanged;
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (null != NameChanged)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        //----------------------------------------------------------------------

        /// <summary>
        /// Handle the PropertyChanged event when the property name is Name.
        /// </summary>
        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        {
        }

		/// <summary>
		/// Model to VM properties
		/// </summary>
		public IPProperties<ExternalAssetModel> Properties
		{
			get
			{
				return m_refProperties;
			}
			set
			{
				if (m_refProperties != value)
				{
					m_refProperties = value;

					NotifyPropertyChanged("Properties");
				}
			}
		}
		protected IPProperties<ExternalAssetModel> m_refProperties = null;

		/// <summary>
		/// This is null when DomainComponent is null or is not an IFWExternalAssetDCVM.
		/// </summary>
		public IFWExternalAssetDCVM TypedDomainComponent
		{
			get
			{
				return DomainComponent as IFWExternalAssetDCVM;
			}
		}

		/// <summary>
		/// This is true only inside the new-model branch of HandleModelChanged.
		/// </summary>
		protected bool m_bSettingModel = false;
		

        public ExternalAssetVM()
        {
        }
        
        public ExternalAssetVM(IIFWServicesLocator refServicesLocator)
            : this()
        {
            ServicesLocator = refServicesLocator;
        }
        
        /// <summary>
        /// The locator is set before Model, so HandleModelChanged can add the mapping and pass the
        /// locator to the new domain component. After the parameterless constructor, setting Model
        /// skips the mapping.
        /// </summary>
        public ExternalAssetVM(IIFWServicesLocator refServicesLocator, ExternalAssetModel refExternalAssetModel)
            : this(refServicesLocator)
        {
            Model = refExternalAssetModel;
        }

        protected virtual void HandleModelChanged(ExternalAssetModel refOldValue, ExternalAssetModel refNewValue)
        {
            if (null != refOldValue)
            {
                if (null != refOldValue.DescriptorPath)
                {
                    // Unsubscribing here stops path edits on the old model from reaching this view
                    // model.
                    refOldValue.DescriptorPath.DataChanged -= OnDescriptorPathDataChanged;
                }

                if (null != ServicesLocator)
                {
                    ModelVMCompositeMappingServiceHelper.RemoveMapping(ServicesLocator, refOldValue, this);
                }

                if (null != Properties)
                {
                    Properties.Dispose();
                    Properties = null;
                }

                if (null != Attachments)
                {
                    Attachments.Dispose();
                    Attachments = null;
                }

                // Export unregistration happens only when the current component reports
                // IsExportInterface. It must run before DomainComponent is cleared below, because
                // TypedDomainComponent reads it.
                if ( null != TypedDomainComponent && TypedDomainComponent.IsExportInterface )
                {
                    if ( ServicesLocator.HasServiceForInterface<IPlayerExportInterfaceService>() )
                    {
                        ServicesLocator.Resolve<IPlayerExportInterfaceService>().UnregisterExportInterface(this);
                    }
                }

                DomainComponent = null;
            }

            if (null != refNewValue)
            {
                // The flag is set before the domain component is created, so
                // HandleDomainComponentChanged skips its full initialization during this setup.
                m_bSettingModel = true;

                DomainComponent = new IFWExternalAssetDCVM()
                {
                    ServicesLocator = ServicesLocator,
                };

                if (null != ServicesLocator)
                {
                    ModelVMCompositeMappingServiceHelper.AddMapping(
                        ServicesLocator, refNewValue, this);
                }

                Properties = new IPProperties<ExternalAssetModel>(this, refNewValue);

                Attachments = new IPAttachments(this, refNewValue);

                // Synchronization must come after the domain component exists, since
                // DescriptorPath and ExternalAssetName are only copied when TypedDomainComponent
                // is not null.
                SynchronizeVMFromModel("Name");

				SynchronizeVMFromModel("DescriptorPath");
                SynchronizeVMFromModel("ExternalAssetName");

				if ( null != refNewValue.DescriptorPath )
                {
                    refNewValue.DescriptorPath.DataChanged += OnDescriptorPathDataChanged;
                }

				// After synchronizing, the component's state decides the branch. An error state is
				// reported through the error service, if one is available. Otherwise the asset is
				// registered as an export interface when flagged. A component in error state is
				// therefore never registered.
				if ( DomainComponent.State is IFWErrorStateVM)
                {
					if ( ServicesLocator.HasService<IIFWErrorService>() )
					{
						string errorMessage = (DomainComponent.State as IFWErrorStateVM).ErrorMessage;
						if ( string.IsNullOrEmpty(errorMessage) )
						{
							// This fallback text is used when the error state carries no message.
							errorMessage = "Please check that the files still exists in your project folder!";
						}

						ServicesLocator.Resolve<IIFWErrorService>().NotifyError(
							"Error reading Interface Asset " + Model.Name + ".\r\n" + errorMessage
							);
					}
                }

				else
				{
                    if ( (DomainComponent as IFWExternalAssetDCVM).IsExportInterface )
                    {
                        if ( ServicesLocator.HasServiceForInterface<IPlayerExportInterfaceService>() )
                        {
                            ServicesLocator.Resolve<IPlayerExportInterfaceService>().RegisterExportInterface(this);
                        }
                    }
				}

				// The flag is cleared before the final initialization.
				m_bSettingModel = false;

                // Only attachments and widgets are initialized here, whereas a later domain
                // component change initializes all parts.
                PresentationHelper.InitializeProperties(refNewValue, this, IFWCompositePartTypes.Attachments | IFWCompositePartTypes.WidgetsAndOthers);
            }
        }

		/// <summary>
		/// When the domain component has a Descriptor and the event parameter's text is non-empty,
		/// the descriptor switches straight to that source. Otherwise the path is re-read from the
		/// model, which does nothing if Model is null or synchronization is paused.
		/// </summary>
		private void OnDescriptorPathDataChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> refArgs)
        {
			if ( DomainComponent is IFWExternalAssetDCVM && (DomainComponent as IFWExternalAssetDCVM).Descriptor != null
				 && refArgs.Param != null && !string.IsNullOrEmpty(refArgs.Param.ToString())
                )
            {
				(DomainComponent as IFWExternalAssetDCVM).Descriptor.ChangeSource(refArgs.Param.ToString());
            }
			else
			{
				SynchronizeVMFromModel("DescriptorPath");
			}
        }
		
		/// <summary>
		/// A domain component replaced outside model setup, for example by a binding, triggers
		/// initialization of all parts. A null component or a missing Model skips it.
		/// </summary>
		protected override void HandleDomainComponentChanged(IFWDomainComponentVM refOldValue, IFWDomainComponentVM refNewValue)
        {
            base.HandleDomainComponentChanged(refOldValue, refNewValue);

            if ( null != refNewValue && null != Model && m_bSettingModel == false)
            {
                PresentationHelper.InitializeProperties(Model, this, IFWCompositePartTypes.All);
            }
        }
        
        public object GetModel()
        {
            return Model;
        }

        public bool PauseSynchronization
        {
            get;
            set;
        }

        public bool InitialazingPropertiesFromModel
        {
            get;
            set;
        }

        /// <summary>
        /// Copies one named model property into the view model, and unknown names are ignored.
        /// Nothing happens while Model is null or PauseSynchronization is true. An empty Name or
        /// ExternalAssetName leaves the current view model value untouched.
        /// </summary>
        public void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            if (null == Model  || PauseSynchronization)
                return;

            switch (strModelPropertyNameToSynchronize)
            {
                case "Name":
                    if (!String.IsNullOrEmpty(Model.Name))
                    {
                        Name = Model.Name;
                    }
                    break;

                case "DescriptorPath":
                    if ((null != TypedDomainComponent) && (null != Model.DescriptorPath))
                    {
                        // The DescriptorPath value model is applied to the domain component's
                        // "DescriptorPath" property through PresentationHelper.
                        PresentationHelper.SetPropertyFromPropertyValueModel(Model.DescriptorPath, DomainComponent, "DescriptorPath", null);
                    }
                    break;
                case "ExternalAssetName":
                    if ((null != TypedDomainComponent) && (!string.IsNullOrEmpty(Model.ExternalAssetName)))
                    {
                        TypedDomainComponent.ExternalAssetName = Model.ExternalAssetName;
                    }
                    break;
                default:
                    break;
            }
        }

        #region Asset override

        public override void Dispose()
        {
            // Clearing Model runs the teardown branch of HandleModelChanged before the base
            // disposal.
            Model = null;

            base.Dispose();            
        }
        
        #endregion

        #region IIFWCustomBindingClient

        /// <summary>
        /// A "Uri" target is handled here. Whatever the previous binding value set is cleared
        /// first, then the new value is routed by its type. Example: a binding delivers a Uri, and
        /// later an IFWDomainComponentVM. The second call sets Uri to null and then assigns
        /// DomainComponent, which in turn triggers HandleDomainComponentChanged. A null value only
        /// clears, and any other type throws.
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

                if (null != refValue)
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
                        throw new Exception("Invalid binding : Cannot set the Uri property of asset '" + this.Name + "' to an object of type '" + refValue.GetType() + "'");
                    }
                }
            }
            else
            {
                // Every other target property is set by reflection on the binding's target object.
                IFWReflection.SetValueOfProperty(refBindingInfo.TargetObject, refBindingInfo.TargetPropertyName, refValue);
            }
        }

        #endregion
    }
}
