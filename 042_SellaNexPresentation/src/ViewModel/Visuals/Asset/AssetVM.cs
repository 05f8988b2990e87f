using System;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls;

using SellaNex.Common;
using SellaNex.Assets.Assets;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Bindings;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Assets.States;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Assets.Templates;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Language;
using SellaNex.Presentation.ViewModel.Master;
using SellaNex.Presentation.ViewModel.Mapping;
using SellaNex.Presentation.ViewModel.Visuals.Attachments;
using SellaNex.Presentation.ViewModel.Visuals.Properties;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.Assets.Common;
using SellaNex.Assets.Attachments;
using SellaNex.Attributes;

#region Namespace "SellaNex.Presentation.ViewModel.Visuals.Asset"

namespace SellaNex.Presentation.ViewModel.Visuals.Asset
{
	/// <summary>
	/// Represents a main asset.
	/// </summary>

	public class AssetVM : IFWAssetVM, IMasterCompliantVisual, IContextProvider, IIFWCustomBindingClient, IModelConsumer<AssetModel>, IModelConsumer
	{
		#region Fields

		protected bool m_refIsMasterRoot;
		protected object m_refContext;
		protected bool m_bUriSetByBinding;
		protected bool m_bDomainComponentSetByBinding;
		protected bool m_bSettingModel;
		protected bool m_bPaused;
		protected AssetModel m_refModel;
		protected IPProperties<AssetModel> m_refProperties;
		#endregion

		#region IMasterCompliantVisual

		/// <summary>
		/// Gets or sets a value indicating whether this asset is the root of a master.
		/// </summary>
		public bool IsMasterRoot
		{
			get { return m_refIsMasterRoot; }
			set
			{
				// The old value is captured before assignment so the hook and both notifications
				// get the old and new pair.
				bool bOldValue = m_refIsMasterRoot;

				if (m_refIsMasterRoot != value)
				{
					m_refIsMasterRoot = value;

					// The hook runs before the notifications, so subscribers see any state it
					// changes.
					HandleIsMasterRootChanged(bOldValue, m_refIsMasterRoot);

					NotifyPropertyChanged("IsMasterRoot");
					RaiseIsMasterRootChanged(bOldValue, m_refIsMasterRoot);
				}
			}
		}

		/// <summary>
		/// Property changed event.
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> IsMasterRootChanged;

		protected void RaiseIsMasterRootChanged(bool refOldValue, bool refNewValue)
		{
			if (IsMasterRootChanged != null)
			{
				IsMasterRootChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Called when IsMasterRoot changed.
		/// </summary>
		/// <param name="refOldValue"></param>
		/// <param name="refNewValue"></param>
		protected virtual void HandleIsMasterRootChanged(bool refOldValue, bool refNewValue)
		{
		}
		#endregion

		#region IContextProvider

		/// <summary>
		/// Gets or sets the context.
		/// </summary>
		public object Context
		{
			get { return m_refContext; }
			set
			{
				object refOldValue = m_refContext;

				if (m_refContext != value)
				{
					m_refContext = value;

					// Unlike the other properties, Context raises no NotifyPropertyChanged.
					HandleContextChanged(refOldValue, m_refContext);
					RaiseContextChanged(refOldValue, m_refContext);
				}
			}
		}

		/// <summary>
		/// Property changed event.
		/// </summary>
		public event IFWPropertyChangedEventHandler<object> ContextChanged;

		protected void RaiseContextChanged(object refOldValue, object refNewValue)
		{
			if (ContextChanged != null)
			{
				ContextChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
			}
		}
		#endregion

		#region Constructors

		public AssetVM()
		{
		}

		public AssetVM(IIFWServicesLocator refServicesLocator)
		{
			ServicesLocator = refServicesLocator;
		}

		public AssetVM(IIFWServicesLocator refServicesLocator, object refContext, AssetModel refAssetModel)
			: this(refServicesLocator)
		{
			Context = refContext;
			Model = refAssetModel;
		}

		public override void FinalizeAsset()
		{
			// Uri as to be defined, or some genuine DCs as to be used, or an Asset View
			if (Uri == null && DomainComponent == null && AssetView == null)
			{
				// Check if the Uri is defined on the Model
				if (Model != null && Model.Uri == null)
				{
					State = new IFWErrorStateVM("Asset '" + Name + "' doesn't define any Uri or domain component !");
				}
			}
				// A Uri is defined by binding
			else if(DomainComponent is IIFWDataContract && (DomainComponent as IIFWDataContract).Source == null
				// No Uri defined in the Model !
				&& Model != null && Model.Properties != null && Model.Properties.Count > 0
					&& Model.Properties.Any((refPropertyModel) => { return refPropertyModel.Name == "Source" && refPropertyModel.Type == PartEnumType.Binding ; }))
			{
				State = new IFWUninitializedStateVM();
			}

			// Logs any error state present, including one set before this call.
			if (State is IFWErrorStateVM)
			{
				IFWLoggerHelper.WriteWarningEntry(ServicesLocator, ((IFWErrorStateVM)State).ErrorMessage, IFWLogPriority.High);
			}
		}

		public override IIFWExportable GetFirstExportablePart()
		{
			IIFWExportable refFirstExportablePart = base.GetFirstExportablePart();

			// Falls back to the master view's root when the base finds nothing or a part that
			// doesn't allow export. The fallback result is returned without checking AllowExport.
			if (refFirstExportablePart == null || !refFirstExportablePart.AllowExport)
			{
				MasterViewVM refMasterView = AssetView as MasterViewVM;
				if (refMasterView != null && refMasterView.RootVisual != null)
				{
					refFirstExportablePart = refMasterView.RootVisual.GetFirstExportablePart();
				}
			}

			return refFirstExportablePart;
		}

		public override T GetFirstFeaturedPart<T>()
		{
			T refFirstFeaturedPart = base.GetFirstFeaturedPart<T>();

			// Same fallback as for exportable parts, used only when the base finds none.
			if (refFirstFeaturedPart == null)
			{
				MasterViewVM refMasterView = AssetView as MasterViewVM;
				if (refMasterView != null && refMasterView.RootVisual != null)
				{
					refFirstFeaturedPart = refMasterView.RootVisual.GetFirstFeaturedPart<T>();
				}
			}

			return refFirstFeaturedPart;
		}
		#endregion

		#region Interface Implementations
		#region IFWAssetItemVM

		protected override void OnEventDispatched(IIFWComposite source, IFWDispatchedEventArgs refDispatchedEventArgs)
		{
			base.OnEventDispatched(source, refDispatchedEventArgs);

			// We don't want the VM's notifications to be propagated to the VS through the asset master
			if (InitialazingPropertiesFromModel && refDispatchedEventArgs.Name == "Hidden")
			{
				refDispatchedEventArgs.IsPropagating = false;
			}

			// Avoid to propagate container property events for the asset, for working projects seems to consider them as intentional
			if (IsMasterRoot && refDispatchedEventArgs.PartType == IFWCompositePartTypes.Container)
			{
				refDispatchedEventArgs.IsPropagating = false;
			}
		}

		/// <summary>
		/// Called when Context changed.
		/// </summary>
		/// <param name="refOldValue"></param>
		/// <param name="refNewValue"></param>
		protected virtual void HandleContextChanged(object refOldValue, object refNewValue)
		{
		}

		public override void Dispose()
		{
			// Clearing the model runs HandleModelChanged with the old model, which unsubscribes
			// events, removes the mapping and disposes Properties and Attachments before the base
			// disposal.
			Model = null;
			base.Dispose();
		}
		#endregion

		#region IIFWCustomBindingClient

		/// <summary>
		/// Application of the associated binding value.
		/// </summary>
		/// <param name="refBindingInfo">Infos of the binding.</param>
		/// <param name="refValue">Value to apply.</param>
		public void ApplyBindingValue(IFWBindingInfos refBindingInfo, object refValue)
		{
			if (refBindingInfo.TargetPropertyName == "Uri")
			{
				// A previous bound value is cleared before the new one is applied, so at most one
				// of Uri and DomainComponent ever holds a binding-set value. A null value leaves
				// both cleared.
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
					// We support DC binding targeting the Uri of the asset
					if (refValue is IFWDomainComponentVM)
					{
						m_bDomainComponentSetByBinding = true;
						DomainComponent = refValue as IFWDomainComponentVM;
					}
					else
					{
						// We handle usual binding to asset's uri property
						m_bUriSetByBinding = IFWReflection.SetValueOfProperty(refBindingInfo.TargetObject, refBindingInfo.TargetPropertyName, refValue);

						//the binding content has been provided but something gone wrong during the settings
						if (!m_bUriSetByBinding)
						{
							// Thrown only for a non-null value that couldn't be set. Both
							// binding-set values were already cleared above, so the asset is left
							// with neither.
							throw new Exception("Invalid binding : Cannot set the "
							+ "Uri property of asset '" + Name + "' to an object of type '" + refValue.GetType() + "'");
						}
					}
				}
			}
			else
			{
				// The result is ignored here: a failed set of any other property neither throws
				// nor is tracked.
				IFWReflection.SetValueOfProperty(refBindingInfo.TargetObject, refBindingInfo.TargetPropertyName, refValue);
			}
		}
		#endregion

		#region IModelConsumer<AssetModel>

		[IstarSync(skip = true)]
		public AssetModel Model
		{
			get { return m_refModel; }
			set
			{
				AssetModel refOldValue = m_refModel;

				if (m_refModel != value)
				{
					m_refModel = value;

					HandleModelChanged(refOldValue, m_refModel);

					NotifyPropertyChanged("Model");
					RaiseModelChanged(refOldValue, m_refModel);
				}
			}
		}

		/// <summary>
		/// Property changed event.
		/// </summary>
		public event IFWPropertyChangedEventHandler<AssetModel> ModelChanged;

		protected void RaiseModelChanged(AssetModel refOldValue, AssetModel refNewValue)
		{
			if (ModelChanged != null)
			{
				ModelChanged(this, new IFWPropertyChangedEventArgs<AssetModel>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Called when Model changed.
		/// </summary>
		/// <param name="refOldValue"></param>
		/// <param name="refNewValue"></param>
		protected virtual void HandleModelChanged(AssetModel refOldValue, AssetModel refNewValue)
		{
			if (refOldValue != null)
			{
				// Unregister the model's Templates to prevent from useless update of the VM's Templates
				if(refOldValue.Templates != null)
				{
					refOldValue.Templates.DataChanged -= OnTemplatesDataChanged;
				}

				// Temporary assets are never mapped, so removal uses the same condition as
				// AddMapping.
				if (ServicesLocator != null && !IsTemporary)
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

				// Detached from the old model so its Uri changes no longer update this asset.
				refOldValue.UriValueChanged -= OnModelUriValueChanged;
			}

			if (refNewValue != null)
			{
				// Register the model's Templates to automatically update the VM's Templates
				if (refNewValue.Templates != null)
				{
					refNewValue.Templates.DataChanged += OnTemplatesDataChanged;
				}

				if (ServicesLocator != null && !IsTemporary)
				{
					ModelVMCompositeMappingServiceHelper.AddMapping(ServicesLocator, refNewValue, this);
				}

				// Handle Properties (depends on the order of definition of Model setter events)
				Properties = new IPProperties<AssetModel>(this, refNewValue);

				// Attachments
				Attachments = new IPAttachments(this, refNewValue);

				// Synchronise VM before PresentationHelper.InitializeProperties to prevent any impact on resetting of model's properties
				// and to evaluate visual child binding correctly
				m_bSettingModel = true;
				// Model synchronization runs with m_bSettingModel set, so the ApplyTemplates
				// follow-up and the Domain, AssetView and Container change handlers skip their
				// template and property work while these parts are set. Templates go first so the
				// collection is in place before the parts it can affect are assigned.
				SynchronizeVMFromModel("Templates");
				SynchronizeVMFromModel("Name");
				SynchronizeVMFromModel("Type");
				SynchronizeVMFromModel("Domain");
				SynchronizeVMFromModel("Visual");
				SynchronizeVMFromModel("Uri");
				SynchronizeVMFromModel("Style");
				SynchronizeVMFromModel("Container");
				SynchronizeVMFromModel("ContainerStyle");
				m_bSettingModel = false;

				// Initialize all properties from the Model's.  This method triggers the BusinessChanged event. For the moment, no modification on model is
				// made by this method on the Asset type
				PresentationHelper.InitializeProperties(refNewValue, this, IFWCompositePartTypes.All);

				// Subscribed only after initialization, so the model's Uri changes during setup
				// don't reach OnModelUriValueChanged.
				refNewValue.UriValueChanged += OnModelUriValueChanged;

				// Updates flushable state
				FinalizeAsset();
			}
		}
		#endregion
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the properties (auto-creations of hosting visuals according to the properties).
		/// </summary>
		public IPProperties<AssetModel> Properties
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
		#endregion

		#region Methods
		/// <summary>
		/// Applies Templates by getting a TemplatesApplyResult.
		/// </summary>
		protected override IFWTemplatesApplyResult ApplyTemplates()
		{
			// With no templates, the empty result is returned and no synchronization or
			// FinalizeAsset happens.
			IFWTemplatesApplyResult refResult = IFWTemplatesApplyResult.EmptyResult;

			if (Templates != null)
			{
				refResult = base.ApplyTemplates();

				// Skipped during model synchronization, where HandleModelChanged does the
				// initialization itself.
				if (Model != null && ! m_bSettingModel)
				{
					if (refResult.AffectsStyle)
					{
						SynchronizeVMFromModel("Style");
					}

					if (refResult.AffectsContainer)
					{
						SynchronizeVMFromModel("Container");
					}

					if (refResult.AffectsContainerStyle)
					{
						SynchronizeVMFromModel("ContainerStyle");
					}

					if (refResult.AffectedProperties != null && refResult.AffectedProperties.Count > 0)
					{
						PresentationHelper.InitializeProperties(Model, this, IFWCompositePartTypes.All, refResult.AffectedProperties);
					}

					// Updates flushable state now that visual is created (template may have changed Domain)
					FinalizeAsset();
				}
			}

			return refResult;
		}

		/// <summary>
		/// OnModelUriValueChanged.
		/// Cancel the event propagation making sure once more that we're on the right thread.
		/// No need to propagate the event to the VS.
		/// </summary>
		/// <param name="refSource"></param>
		/// <param name="refArgs"></param>
		protected void OnModelUriValueChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> refArgs)
		{
			// Update the Uri of the asset
			PresentationHelper.UpdateRequestorUriFromPropertyModel(ServicesLocator, this, Name, refArgs.Param as PropertyValueModel);

			// Stops the propagation - no need to propagate to the VS
			refArgs.IsPropagating = false;
		}

		/// <summary>
		/// Called when the ResultingContainerVariation property changes.
		/// </summary>
		/// <param name="sender">The container that sent the event</param>
		/// <param name="args">A ViewModelPropertyChangedEventArgs containing the old and new value</param>
		protected virtual void OnResultingContainerStateChanged(object sender, IFWPropertyChangedEventArgs<IFWClosableState> args)
		{
			switch (args.NewValue)
			{
				case IFWClosableState.Closed:
					if (IsTemporary)
					{
						// Only a close of a temporary asset's container asks for its removal;
						// other states are ignored.
						RaiseRemoveTemporaryVisualRequested();
					}

					break;
			}
		}

		/// <summary>
		/// Called when the Model's TemplatesCollection's Data changed.
		/// </summary>
		/// <param name="refSource"></param>
		/// <param name="refArgs"></param>
		private void OnTemplatesDataChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> refArgs)
		{
			SynchronizeVMFromModel("Templates");
		}

		protected override void HandleDomainComponentChanged(IFWDomainComponentVM refOldValue, IFWDomainComponentVM refNewValue)
		{
			base.HandleDomainComponentChanged(refOldValue, refNewValue);

			// A cleared domain component, a missing model or an ongoing model synchronization
			// skips reapplying templates and properties.
			if (refNewValue != null && Model != null && ! m_bSettingModel)
			{
				if(Templates != null)
				{
					ApplyTemplates();
				}
				// n.b.: m_refModel can be null before deserialization
				PresentationHelper.InitializeProperties(Model, this, IFWCompositePartTypes.Domain);
			}
		}

		protected override void HandleAssetViewChanged(IFWAssetViewVM refOldValue, IFWAssetViewVM refNewValue)
		{
			base.HandleAssetViewChanged(refOldValue, refNewValue);

			if (refNewValue != null && Model != null && ! m_bSettingModel)
			{
				if (Templates != null)
				{
					ApplyTemplates();
				}
				// n.b.: m_refModel can be null before deserialization
				PresentationHelper.InitializeProperties(Model, this, IFWCompositePartTypes.Visual);
				// The style is resolved against the asset view's type, so it is synchronized again
				// once a new view exists.
				SynchronizeVMFromModel("Style");
			}
		}

		protected override void HandleContainerInterfaceChanged(IFWContainerVM refOldValue, IFWContainerVM refNewValue)
		{
			if (refOldValue != null)
			{
				// The old container is taken off screen, unbound and released. Its Visual link is
				// broken only when this asset isn't a master root, matching how it was set.
				refOldValue.IsOnScreen = false;
				UnbindFromPart(IFWCompositePartTypes.Container, refOldValue);
				if(! IsMasterRoot)
				{
					// To break circular dependance.
					refOldValue.Visual = null;
				}
				refOldValue.RemoveReference();
			}

			if (refNewValue != null)
			{
				// The reference is taken before binding and released after unbinding, so the
				// container is held for as long as it is bound.
				refNewValue.AddReference();
				// On screen only when a visual control already exists.
				refNewValue.IsOnScreen = VisualControl != null;
				BindToPart(IFWCompositePartTypes.Container, refNewValue);
				if(! IsMasterRoot)
				{
					refNewValue.Visual = this;
				}
			}

			if (refOldValue != null)
			{
				refOldValue.ResultingOpeningStateChanged -= OnResultingContainerStateChanged;
			}

			if (refNewValue != null)
			{
				// Only the current container's closing state is observed, so an old container
				// closing has no effect.
				refNewValue.ResultingOpeningStateChanged += OnResultingContainerStateChanged;

				// n.b.: m_refModel can be null before deserialization
				if (Model != null && ! m_bSettingModel)
				{
					if (Templates != null)
					{
						ApplyTemplates();
					}

					// n.b.: m_refModel can be null before deserialization
					PresentationHelper.InitializeProperties(Model, this, IFWCompositePartTypes.Container);
				}
			}
		}

		/// <returns>
		/// The model on which all information are based.
		/// </returns>
		public object GetModel()
		{
			return Model;
		}

		/// <summary>
		/// Gets or sets a value indicating whether [pause synchronization].
		/// </summary>
		/// <value>
		///   <c>true</c> if [pause synchronization]; otherwise, <c>false</c>.
		/// </value>
		public bool PauseSynchronization
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether [initialazing properties from model].
		/// </summary>
		/// <value>
		/// <c>true</c> if [initialazing properties from model]; otherwise, <c>false</c>.
		/// </value>
		public bool InitialazingPropertiesFromModel
		{
			get;
			set;
		}

		/// <summary>
		/// Synchronizes some aspects of the viewmodel from its model.
		/// </summary>
		/// <param name="strModelPropertyNameToSynchronize">Name of the model property to synchronize.</param>
		public void SynchronizeVMFromModel(String strModelPropertyNameToSynchronize)
		{
			// When paused, nothing is synchronized and the request is dropped, not queued. Every
			// other case assumes Model is non-null and throws otherwise.
			if (PauseSynchronization)
			{
				return;
			}

			switch (strModelPropertyNameToSynchronize)
			{
				case "Domain":
					DomainComponent = PresentationHelper.CreateDomainComponentFromPropertyValueModel(ServicesLocator, Model.Domain, this);
					break;

				case "Name":
					// An empty model name keeps the current name.
					if (String.IsNullOrEmpty(Model.Name) == false)
					{
						Name = Model.Name;
					}

					break;

				case "Style":
					if (Model.Style != null)
					{
						if (AssetView != null)
						{
							// An unknown style or a missing asset view only logs a warning and
							// keeps the current style.
							IFWStyleInfos refStyleInfos = ServicesLocator.Resolve<IIFWStylesLibrary>().GetStyleByName(AssetView.GetType(), Model.Style);
							if (refStyleInfos != null)
							{
								AssetView.Style = refStyleInfos;
							}
							else
							{
								IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The style '"
									+ Model.Style
									+ "' can't be found for the '" + AssetView.Infos.Name + "' renderer interface of asset '" + Name + "'.",
									IFWLogPriority.Medium);
							}
						}
						else
						{
							IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The style '"
								+ Model.Style
								+ "' can't be applied on asset '" + Name + "', for it doesn't define any renderer interface.",
								IFWLogPriority.Medium);
						}
					}

					break;

				case "Type":
					if (! string.IsNullOrEmpty(Model.Type))
					{
						// An unknown contract type logs a warning and keeps the current contract.
						IFWContractInfos refContractInfos = ServicesLocator.Resolve<IIFWContractsLibrary>().GetInfos(Model.Type);

						if (refContractInfos != null)
						{
							Contract = refContractInfos.Type;
						}
						else
						{
							IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The contract type " + Model.Type + " can't be found for the asset '" + Name + "'.", IFWLogPriority.High);
						}
					}

					break;

				case "Uri":
					// Requests Uri
					PresentationHelper.UpdateRequestorUriFromPropertyModel(ServicesLocator, this, Name, Model.Uri);
					break;

				case "Visual":
					UpdateVisual(Model.Visual);
					break;

				case "Container":
					// Temporary assets keep their container variation and style; the model's
					// values are not applied to them.
					if (!string.IsNullOrEmpty(Model.Container) && ! IsTemporary)
					{
						IFWContainerVariationInfos refContainerVariationInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerVariationInfos(Model.Container);

						if (refContainerVariationInfos != null)
						{
							DesiredContainerVariation = refContainerVariationInfos.Type;
						}
						else
						{
							IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The container variation '" + Model.Container + "' can't be found for the asset '" + Name + "'.", IFWLogPriority.High);
						}
					}

					break;

				case "ContainerStyle":
					if (Model.ContainerStyle != null && ! IsTemporary)
					{
						DesiredContainerStyle = Model.ContainerStyle;
					}
					break;

				case "Templates":
					if(Model.Templates != null)
					{
						IFWTemplatesCollection refTemplatesCollection = null;

						if(Model.Templates.Data is TemplatesCollectionModel)
						{
							// The Templates are defined directly on the model's property
							refTemplatesCollection = PresentationHelper.PrepareTemplatesCollectionFromModel(Model.Templates.Data as TemplatesCollectionModel);
						}
						else if (Model.Templates is ResourcePropertyValueModel
							// The Templates are defined as a resource on the model's property
							&& ((ResourcePropertyValueModel)Model.Templates).Resource != null
								&& ((ResourcePropertyValueModel)Model.Templates).Resource.Templates != null)
						{
							refTemplatesCollection = PresentationHelper.PrepareTemplatesCollectionFromModel(((ResourcePropertyValueModel)Model.Templates).Resource.Templates);
						}

						if (refTemplatesCollection != null)
						{
							refTemplatesCollection.ServicesLocator = ServicesLocator;
						}

						// Assigned even when null, so templates in neither supported form clear
						// the previous collection.
						Templates = refTemplatesCollection;
					}
					break;
			}
		}

		/// <summary>
		/// Updates the Visual View from its name.
		/// </summary>
		public void UpdateVisual(String visual)
		{
			// An empty name or an unknown visual leaves AssetView unchanged, the latter with a
			// warning.
			if(!String.IsNullOrEmpty(visual))
			{
				IFWAssetViewInfos refAssetViewInfos = ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(visual);
				if (refAssetViewInfos != null)
				{
					AssetView = ServicesLocator.Resolve<IIFWAssetViewsLibrary>().Create(refAssetViewInfos);
					// Set only when a view was actually created from the model.
					HasVisualBeenSetByModel = true;
				}
				else
				{
					IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The visual '" + visual + "' can't be found for the asset '" + Name + "'.", IFWLogPriority.High);
				}
			}
		}
		#endregion
	}
}

#endregion
