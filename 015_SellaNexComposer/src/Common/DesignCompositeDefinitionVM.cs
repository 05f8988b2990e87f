using System;
using System.Collections.Generic;
using System.Linq;








using SellaNex.Dynamic;







using SellaNex.Helpers;
using SellaNex.Common;
using SellaNex.Cryptography;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Utilities;







using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;




using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;



using SellaNex.Composer.Common.Perspective;
using SellaNex.Composer.Services;
using SellaNex.Composer.Common.Properties;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces;
using InnerWrapper = SellaNex.Composer.Wrapper;
using InnerEventArgs = SellaNex.Events;
using ExtensibilityComposer = SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.PropertiesManagement;

namespace SellaNex.Composer.Common
{
	/// <summary>
	/// Designer view model for one composite. It mirrors the property, event and method definitions
	/// reported by the player wrapper for the composite's running instance, grouped by part
	/// (ACTIVITY, CONTAINER, VIEW). It merges them with the virtual items declared by the
	/// composite's design infos and by each registered part definition, and exposes the result as
	/// Properties, Triggers and Actions plus a PropertiesStructure. Subclasses decide through
	/// IsReadyForConsolidation when this merge may run.
	/// </summary>
	public abstract class DesignCompositeDefinitionVM : IFWViewModel
	{

		#region Events

		/// <summary>
		/// Custom Implementation for PropertyChanged event
		/// This event will be raised whene a part is added or removed 
		/// Means : add or remove the associated part designer
		/// </summary>
		public event EventHandler PartsCollectionModified;

		public void RaisePartsCollectionModified()
		{
			if (PartsCollectionModified != null)
			{
				PartsCollectionModified(this, new EventArgs());
			}
		}

		/// <summary>
		/// Event Raised when the composite or one of its part is deleted
		/// This event becomes usefull when your composite contains resources
		/// which shoud be removed as well
		/// </summary>
		public event EventHandler ConsolidationInitiated;

		public void RaiseConsolidationInitiated()
		{
			if (ConsolidationInitiated != null)
			{
				ConsolidationInitiated(this, new EventArgs());
			}
		}

		/// <summary>
		/// Event Raised when the composite or one of its part is deleted
		/// This event becomes usefull when your composite contains resources
		/// which shoud be removed as well
		/// </summary>
		public event EventHandler ConsolidationPerformed;

		public void RaiseConsolidationPerformed()
		{
			if (ConsolidationPerformed != null)
			{
				ConsolidationPerformed(this, new EventArgs());
			}
		}

		#endregion

		#region Properties






		protected IIFWServicesLocator m_refServicesLocator;

		/// <summary>
		/// Get and Set the m_refServicesLocator Property
		/// </summary>
		public IIFWServicesLocator ServicesLocator
		{
			get
			{
				return this.m_refServicesLocator;
			}

			set
			{
				// Check if we need to update m_refServicesLocator
				IIFWServicesLocator refOldValue = this.m_refServicesLocator;
				// The getter is used for the comparison, so a subclass that overrides nothing
				// still compares against the stored field.
				if (this.ServicesLocator != value)
				{
					this.m_refServicesLocator = value;


					this.HandleServicesLocatorChanged(refOldValue, this.m_refServicesLocator);

					// Raise both NotifyPropertyChanged and m_refServicesLocatorChanged
					this.NotifyPropertyChanged("ServicesLocator");
					this.RaiseServicesLocatorChanged(refOldValue, this.m_refServicesLocator);


				}
			}
		}

		/// <summary>
		/// Raise the ServicesLocatorChanged event
		/// </summary>
		public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

		/// <summary>
		/// Raise the notification that m_refServicesLocator has been changed
		/// </summary>
		/// <param name="refOldValue">m_refServicesLocator old value</param>
		/// <param name="refNewValue">m_refServicesLocator new value</param>
		protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
		{
			if (this.ServicesLocatorChanged != null)
			{
				this.ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
		{
		}

		protected bool m_refIsInitialized;

		/// <summary>
		/// Get and Set the m_refIsInitialized Property
		/// </summary>
		public bool IsInitialized
		{
			get
			{
				return this.m_refIsInitialized;
			}

			set
			{
				// Check if we need to update m_refIsInitialized
				bool refOldValue = this.m_refIsInitialized;
				if (this.m_refIsInitialized != value)
				{
					this.m_refIsInitialized = value;


					this.HandleIsInitializedChanged(refOldValue, this.m_refIsInitialized);

					// Raise both NotifyPropertyChanged and m_refIsInitializedChanged
					this.NotifyPropertyChanged("IsInitialized");
					this.RaiseIsInitializedChanged(refOldValue, this.m_refIsInitialized);


				}
			}
		}

		/// <summary>
		/// Raise the IsInitializedChanged event
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> IsInitializedChanged;

		/// <summary>
		/// Raise the notification that m_refIsInitialized has been changed
		/// </summary>
		/// <param name="refOldValue">m_refIsInitialized old value</param>
		/// <param name="refNewValue">m_refIsInitialized new value</param>
		protected void RaiseIsInitializedChanged(bool refOldValue, bool refNewValue)
		{
			if (this.IsInitializedChanged != null)
			{
				this.IsInitializedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleIsInitializedChanged(bool refOldValue, bool refNewValue)
		{
		}

		protected object m_refRuntimeInstanceId;

		/// <summary>
		/// Get and Set the m_refRuntimeInstanceId Property
		/// </summary>
		public object RuntimeInstanceId
		{
			get
			{
				return this.m_refRuntimeInstanceId;
			}

			protected set
			{
				// Check if we need to update m_refRuntimeInstanceId
				object refOldValue = this.m_refRuntimeInstanceId;
				if (this.m_refRuntimeInstanceId != value)
				{
					this.m_refRuntimeInstanceId = value;


					this.HandleRuntimeInstanceIdChanged(refOldValue, this.m_refRuntimeInstanceId);

					// Raise both NotifyPropertyChanged and m_refRuntimeInstanceIdChanged
					this.NotifyPropertyChanged("RuntimeInstanceId");
					this.RaiseRuntimeInstanceIdChanged(refOldValue, this.m_refRuntimeInstanceId);


				}
			}
		}

		/// <summary>
		/// Raise the RuntimeInstanceIdChanged event
		/// </summary>
		public event IFWPropertyChangedEventHandler<object> RuntimeInstanceIdChanged;

		/// <summary>
		/// Raise the notification that m_refRuntimeInstanceId has been changed
		/// </summary>
		/// <param name="refOldValue">m_refRuntimeInstanceId old value</param>
		/// <param name="refNewValue">m_refRuntimeInstanceId new value</param>
		protected void RaiseRuntimeInstanceIdChanged(object refOldValue, object refNewValue)
		{
			if (this.RuntimeInstanceIdChanged != null)
			{
				this.RuntimeInstanceIdChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Handlers are always unbound from the old instance before any binding to the new one. The
		/// per-part lists are also reset here, so definitions of two instances are never mixed.
		/// </summary>
		protected virtual void HandleRuntimeInstanceIdChanged(object refOldValue, object refNewValue)
		{
			if (refOldValue != null)
			{
				this.m_bHasRuntimeInstanceIdBeenParsed = false;

				this.m_refPlayerPerspective.PlayerWrapper.UnlistenCompositeIsReadyChanged(refOldValue, this.OnRuntimeInstanceIdIsReadyChanged);
				this.m_refPlayerPerspective.PlayerWrapper.UnbindFromCompositePropertyDefinitionsAddedEvent(refOldValue, this.OnCompositePropertyDefinitionsAdded);
				this.m_refPlayerPerspective.PlayerWrapper.UnbindFromCompositePropertyDefinitionsRemovedEvent(refOldValue, this.OnCompositePropertyDefinitionsRemoved);
				this.m_refPlayerPerspective.PlayerWrapper.UnbindFromCompositeEventDefinitionsAddedEvent(refOldValue, this.OnCompositeEventDefinitionsAdded);
				this.m_refPlayerPerspective.PlayerWrapper.UnbindFromCompositeEventDefinitionsRemovedEvent(refOldValue, this.OnCompositeEventDefinitionsRemoved);
				this.m_refPlayerPerspective.PlayerWrapper.UnbindFromCompositeMethodDefinitionsAddedEvent(refOldValue, this.OnCompositeMethodDefinitionsAdded);
				this.m_refPlayerPerspective.PlayerWrapper.UnbindFromCompositeMethodDefinitionsRemovedEvent(refOldValue, this.OnCompositeMethodDefinitionsRemoved);
				this.m_refPlayerPerspective.PlayerWrapper.UnbindFromCompositePropertyEventMethodDefinitionsAddedEvent(refOldValue, this.OnCompositePropertyEventMethodDefinitionsAdded);
				this.m_refPlayerPerspective.PlayerWrapper.UnbindFromCompositePropertyEventMethodDefinitionsRemovedEvent(refOldValue, this.OnCompositePropertyEventMethodDefinitionsRemoved);

				// Reset all PropertiesByParts
				this.m_mapPartToWrapperProperties[PartEnumType.ACTIVITY] = new List<IFWPropertyInfo>();
				this.m_mapPartToWrapperProperties[PartEnumType.Container] = new List<IFWPropertyInfo>();
				this.m_mapPartToWrapperProperties[PartEnumType.Visual] = new List<IFWPropertyInfo>();

				// Reset all EventsByParts
				this.m_mapPartToWrapperEvents[PartEnumType.ACTIVITY] = new List<IFWEventInfo>();
				this.m_mapPartToWrapperEvents[PartEnumType.Container] = new List<IFWEventInfo>();
				this.m_mapPartToWrapperEvents[PartEnumType.Visual] = new List<IFWEventInfo>();

				// Reset all MethodsByParts
				this.m_mapPartToWrapperMethods[PartEnumType.ACTIVITY] = new List<IFWMethodInfo>();
				this.m_mapPartToWrapperMethods[PartEnumType.Container] = new List<IFWMethodInfo>();
				this.m_mapPartToWrapperMethods[PartEnumType.Visual] = new List<IFWMethodInfo>();

				// Gestures is set to null, not left as an empty list. Null therefore means "no
				// gestures", and it is rebuilt only when the new instance reports at least one.
				if (this.Gestures != null)
				{
					this.Gestures.Clear();
					this.Gestures = null;
				}
			}

			if (refNewValue != null)
			{
				this.m_refPlayerPerspective.PlayerWrapper.ListenCompositeIsReadyChanged(refNewValue, this.OnRuntimeInstanceIdIsReadyChanged);
				this.m_refPlayerPerspective.PlayerWrapper.BindToCompositePropertyDefinitionsAddedEvent(refNewValue, this.OnCompositePropertyDefinitionsAdded);
				this.m_refPlayerPerspective.PlayerWrapper.BindToCompositePropertyDefinitionsRemovedEvent(refNewValue, this.OnCompositePropertyDefinitionsRemoved);
				this.m_refPlayerPerspective.PlayerWrapper.BindToCompositeEventDefinitionsAddedEvent(refNewValue, this.OnCompositeEventDefinitionsAdded);
				this.m_refPlayerPerspective.PlayerWrapper.BindToCompositeEventDefinitionsRemovedEvent(refNewValue, this.OnCompositeEventDefinitionsRemoved);
				this.m_refPlayerPerspective.PlayerWrapper.BindToCompositeMethodDefinitionsAddedEvent(refNewValue, this.OnCompositeMethodDefinitionsAdded);
				this.m_refPlayerPerspective.PlayerWrapper.BindToCompositeMethodDefinitionsRemovedEvent(refNewValue, this.OnCompositeMethodDefinitionsRemoved);
				this.m_refPlayerPerspective.PlayerWrapper.BindToCompositePropertyEventMethodDefinitionsAddedEvent(refNewValue, this.OnCompositePropertyEventMethodDefinitionsAdded);
				this.m_refPlayerPerspective.PlayerWrapper.BindToCompositePropertyEventMethodDefinitionsRemovedEvent(refNewValue, this.OnCompositePropertyEventMethodDefinitionsRemoved);

				// RuntimeInstanceId already holds refNewValue here, because the setter assigns the
				// field before calling this handler.
				List<InnerWrapper::WrapperPropertyInfo> lstWrapperPropertyInfos = this.m_refPlayerPerspective.PlayerWrapper.GetCompositePropertyDefinitions(this.RuntimeInstanceId);
				List<InnerWrapper::WrapperEventInfo> lstWrapperEventInfos = this.m_refPlayerPerspective.PlayerWrapper.GetCompositeEventDefinitions(this.RuntimeInstanceId);
				List<InnerWrapper::WrapperMethodInfo> lstWrapperMethodInfos = this.m_refPlayerPerspective.PlayerWrapper.GetCompositeMethodDefinitions(this.RuntimeInstanceId);

				foreach (InnerWrapper::WrapperPropertyInfo refWrapperPropertyInfo in lstWrapperPropertyInfos)
				{
					// The indexer assumes every reported PartType is one of the three keys created
					// in the constructor. Any other part type throws KeyNotFoundException.
					this.m_mapPartToWrapperProperties[refWrapperPropertyInfo.PartType].Add(refWrapperPropertyInfo.PropertyInfos);
				}

				foreach (InnerWrapper::WrapperEventInfo refWrapperEventInfo in lstWrapperEventInfos)
				{
					this.m_mapPartToWrapperEvents[refWrapperEventInfo.PartType].Add(refWrapperEventInfo.EventInfos);
				}

				foreach (InnerWrapper::WrapperMethodInfo refWrapperMethodInfo in lstWrapperMethodInfos)
				{
					this.m_mapPartToWrapperMethods[refWrapperMethodInfo.PartType].Add(refWrapperMethodInfo.MethodInfos);
				}

				List<InnerWrapper::WrapperGestureInfos> lstWrapperGestureInfos = this.m_refPlayerPerspective.PlayerWrapper.GetCompositeGestureDefinitions(this.RuntimeInstanceId);
				if (lstWrapperGestureInfos != null && lstWrapperGestureInfos.Count > 0)
				{
					this.Gestures = new List<DesignGestureDefinition>();
					foreach (InnerWrapper::WrapperGestureInfos refGestureInfos in lstWrapperGestureInfos)
					{
						this.Gestures.Add(new DesignGestureDefinition(refGestureInfos.Name, refGestureInfos.Description, refGestureInfos.DisplayedName,
							refGestureInfos.Category, refGestureInfos.HasSpecifications, refGestureInfos.SpecificationDisplayedName));
					}
				}

				// m_bHasRuntimeInstanceIdBeenParsed becomes true only after every definition list
				// has been read, and it is reset whenever an old instance is released.
				this.m_bHasRuntimeInstanceIdBeenParsed = true;
			}

			// Consolidation runs on every change, including a change to null. In that case the
			// collections become empty because the builders skip the null instance.
			this.ConsolidateComposite();
		}

		protected string m_refConfigurationName = null;

		/// <summary>
		/// Get and Set the m_refConfigurationName Property
		/// </summary>
		public string ConfigurationName
		{
			get
			{
				return this.m_refConfigurationName;
			}

			set
			{
				// Check if we need to update m_refConfigurationName
				string refOldValue = this.m_refConfigurationName;
				if (this.m_refConfigurationName != value)
				{
					this.m_refConfigurationName = value;


					this.HandleConfigurationNameChanged(refOldValue, this.m_refConfigurationName);

					// Raise both NotifyPropertyChanged and m_refConfigurationNameChanged
					this.NotifyPropertyChanged("ConfigurationName");
					this.RaiseConfigurationNameChanged(refOldValue, this.m_refConfigurationName);

				}
			}
		}

		/// <summary>
		/// Raise the ConfigurationNameChanged event
		/// </summary>
		public event IFWPropertyChangedEventHandler<string> ConfigurationNameChanged;

		/// <summary>
		/// Raise the notification that m_refConfigurationName has been changed
		/// </summary>
		/// <param name="refOldValue">m_refConfigurationName old value</param>
		/// <param name="refNewValue">m_refConfigurationName new value</param>
		protected void RaiseConfigurationNameChanged(string refOldValue, string refNewValue)
		{
			if (this.ConfigurationNameChanged != null)
			{
				this.ConfigurationNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleConfigurationNameChanged(string refOldValue, string refNewValue)
		{
		}


		protected IconsSetDefinition m_refIconsSet;

		/// <summary>
		/// Get and Set the m_refIconsSet Property
		/// </summary>
		public IconsSetDefinition IconsSet
		{
			get
			{
				return this.m_refIconsSet;
			}

			set
			{
				// Check if we need to update m_refIconsSet
				IconsSetDefinition refOldValue = this.m_refIconsSet;
				if (this.m_refIconsSet != value)
				{
					this.m_refIconsSet = value;


					// Raise both NotifyPropertyChanged and m_refIconsSetChanged
					this.NotifyPropertyChanged("IconsSet");
					this.RaiseIconsSetChanged(refOldValue, this.m_refIconsSet);
				}
			}
		}

		/// <summary>
		/// Raise the IconsSetChanged event
		/// </summary>
		public event IFWPropertyChangedEventHandler<IconsSetDefinition> IconsSetChanged;

		/// <summary>
		/// Raise the notification that m_refIconsSet has been changed
		/// </summary>
		/// <param name="refOldValue">m_refIconsSet old value</param>
		/// <param name="refNewValue">m_refIconsSet new value</param>
		protected void RaiseIconsSetChanged(IconsSetDefinition refOldValue, IconsSetDefinition refNewValue)
		{
			if (this.IconsSetChanged != null)
			{
				this.IconsSetChanged(this, new IFWPropertyChangedEventArgs<IconsSetDefinition>(refOldValue, refNewValue));
			}
		}

		protected PropertiesStructure m_refPropertiesStructure;

		/// <summary>
		/// Get and Set the m_refPropertiesStructure Property
		/// </summary>
		public PropertiesStructure PropertiesStructure
		{
			get
			{
				return this.m_refPropertiesStructure;
			}

			set
			{
				// Check if we need to update m_refPropertiesStructure
				PropertiesStructure refOldValue = this.m_refPropertiesStructure;
				if (this.m_refPropertiesStructure != value)
				{
					this.m_refPropertiesStructure = value;


					this.HandlePropertiesStructureChanged(refOldValue, this.m_refPropertiesStructure);

					// Raise both NotifyPropertyChanged and m_refPropertiesStructureChanged
					this.NotifyPropertyChanged("PropertiesStructure");
					this.RaisePropertiesStructureChanged(refOldValue, this.m_refPropertiesStructure);

				}
			}
		}

		/// <summary>
		/// Raise the PropertiesStructureChanged event
		/// </summary>
		public event IFWPropertyChangedEventHandler<PropertiesStructure> PropertiesStructureChanged;

		/// <summary>
		/// Raise the notification that m_refPropertiesStructure has been changed
		/// </summary>
		/// <param name="refOldValue">m_refPropertiesStructure old value</param>
		/// <param name="refNewValue">m_refPropertiesStructure new value</param>
		protected void RaisePropertiesStructureChanged(PropertiesStructure refOldValue, PropertiesStructure refNewValue)
		{
			if (this.PropertiesStructureChanged != null)
			{
				this.PropertiesStructureChanged(this, new IFWPropertyChangedEventArgs<PropertiesStructure>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandlePropertiesStructureChanged(PropertiesStructure refOldValue, PropertiesStructure refNewValue)
		{
		}

		protected IFWObservableCollection<DesignPropertyDefinitionVM> m_refProperties = null;

		/// <summary>
		/// Get and Set the m_refProperties Property
		/// </summary>
		public IFWObservableCollection<DesignPropertyDefinitionVM> Properties
		{
			get
			{
				return this.m_refProperties;
			}

			set
			{
				// Check if we need to update m_refProperties
				IFWObservableCollection<DesignPropertyDefinitionVM> refOldValue = this.m_refProperties;
				if (this.m_refProperties != value)
				{
					this.m_refProperties = value;


					this.HandlePropertiesChanged(refOldValue, this.m_refProperties);

					// Raise both NotifyPropertyChanged and m_refPropertiesChanged
					this.NotifyPropertyChanged("Properties");
					this.RaisePropertiesChanged(refOldValue, this.m_refProperties);

				}
			}
		}

		/// <summary>
		/// Raise the PropertiesChanged event
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyDefinitionVM>> PropertiesChanged;

		/// <summary>
		/// Raise the notification that m_refProperties has been changed
		/// </summary>
		/// <param name="refOldValue">m_refProperties old value</param>
		/// <param name="refNewValue">m_refProperties new value</param>
		protected void RaisePropertiesChanged(IFWObservableCollection<DesignPropertyDefinitionVM> refOldValue, IFWObservableCollection<DesignPropertyDefinitionVM> refNewValue)
		{
			if (this.PropertiesChanged != null)
			{
				this.PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyDefinitionVM>>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Clear runs while the handlers are still attached, so any removal notifications it raises
		/// still reach OnCollectionItemRemoved and release the "ADCD_CI" references.
		/// </summary>
		protected virtual void HandlePropertiesChanged(IFWObservableCollection<DesignPropertyDefinitionVM> refOldValue, IFWObservableCollection<DesignPropertyDefinitionVM> refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.Clear();
				refOldValue.ItemAdded -= OnCollectionItemAdded;
				refOldValue.ItemRemoved -= OnCollectionItemRemoved;
			}

			if (refNewValue != null)
			{
				refNewValue.ItemAdded += OnCollectionItemAdded;
				refNewValue.ItemRemoved += OnCollectionItemRemoved;

				// Items already present in the new collection never raise ItemAdded. They get
				// their "ADCD_CI" reference here, so every item holds exactly one reference
				// whichever way it arrived.
				foreach (DesignPropertyDefinitionVM refProperty in refNewValue)
				{
					refProperty.AddReference("ADCD_CI");
				}
			}
		}

		protected IFWObservableCollection<DesignTriggerDefinitionVM> m_refTriggers = null;

		/// <summary>
		/// Get and Set the m_refTriggers Property
		/// </summary>
		public IFWObservableCollection<DesignTriggerDefinitionVM> Triggers
		{
			get
			{
				return this.m_refTriggers;
			}

			set
			{
				// Check if we need to update m_refTriggers
				IFWObservableCollection<DesignTriggerDefinitionVM> refOldValue = this.m_refTriggers;
				if (this.m_refTriggers != value)
				{
					this.m_refTriggers = value;


					this.HandleTriggersChanged(refOldValue, this.m_refTriggers);

					// Raise both NotifyPropertyChanged and m_refTriggersChanged
					this.NotifyPropertyChanged("Triggers");
					this.RaiseTriggersChanged(refOldValue, this.m_refTriggers);

				}
			}
		}

		/// <summary>
		/// Raise the TriggersChanged event
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignTriggerDefinitionVM>> TriggersChanged;

		/// <summary>
		/// Raise the notification that m_refTriggers has been changed
		/// </summary>
		/// <param name="refOldValue">m_refTriggers old value</param>
		/// <param name="refNewValue">m_refTriggers new value</param>
		protected void RaiseTriggersChanged(IFWObservableCollection<DesignTriggerDefinitionVM> refOldValue, IFWObservableCollection<DesignTriggerDefinitionVM> refNewValue)
		{
			if (this.TriggersChanged != null)
			{
				this.TriggersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignTriggerDefinitionVM>>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleTriggersChanged(IFWObservableCollection<DesignTriggerDefinitionVM> refOldValue, IFWObservableCollection<DesignTriggerDefinitionVM> refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.Clear();
				refOldValue.ItemAdded -= OnCollectionItemAdded;
				refOldValue.ItemRemoved -= OnCollectionItemRemoved;
			}

			if (refNewValue != null)
			{
				refNewValue.ItemAdded += OnCollectionItemAdded;
				refNewValue.ItemRemoved += OnCollectionItemRemoved;

				foreach (DesignTriggerDefinitionVM refProperty in refNewValue)
				{
					refProperty.AddReference("ADCD_CI");
				}
			}
		}

		protected IFWObservableCollection<DesignActionDefinitionVM> m_refActions = null;

		/// <summary>
		/// Get and Set the m_refActions Property
		/// </summary>
		public IFWObservableCollection<DesignActionDefinitionVM> Actions
		{
			get
			{
				return this.m_refActions;
			}

			set
			{
				// Check if we need to update m_refActions
				IFWObservableCollection<DesignActionDefinitionVM> refOldValue = this.m_refActions;
				if (this.m_refActions != value)
				{
					this.m_refActions = value;


					this.HandleActionsChanged(refOldValue, this.m_refActions);

					// Raise both NotifyPropertyChanged and m_refActionsChanged
					this.NotifyPropertyChanged("Actions");
					this.RaiseActionsChanged(refOldValue, this.m_refActions);

				}
			}
		}

		/// <summary>
		/// Raise the ActionsChanged event
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignActionDefinitionVM>> ActionsChanged;

		/// <summary>
		/// Raise the notification that m_refActions has been changed
		/// </summary>
		/// <param name="refOldValue">m_refActions old value</param>
		/// <param name="refNewValue">m_refActions new value</param>
		protected void RaiseActionsChanged(IFWObservableCollection<DesignActionDefinitionVM> refOldValue, IFWObservableCollection<DesignActionDefinitionVM> refNewValue)
		{
			if (this.ActionsChanged != null)
			{
				this.ActionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignActionDefinitionVM>>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleActionsChanged(IFWObservableCollection<DesignActionDefinitionVM> refOldValue, IFWObservableCollection<DesignActionDefinitionVM> refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.Clear();
				refOldValue.ItemAdded -= OnCollectionItemAdded;
				refOldValue.ItemRemoved -= OnCollectionItemRemoved;
			}

			if (refNewValue != null)
			{
				refNewValue.ItemAdded += OnCollectionItemAdded;
				refNewValue.ItemRemoved += OnCollectionItemRemoved;

				foreach (DesignActionDefinitionVM refProperty in refNewValue)
				{
					refProperty.AddReference("ADCD_CI");
				}
			}
		}

		protected List<DesignGestureDefinition> m_refGestures = null;

		/// <summary>
		/// Get and Set the m_refGestures Property
		/// </summary>
		public List<DesignGestureDefinition> Gestures
		{
			get
			{
				return this.m_refGestures;
			}

			set
			{
				// Check if we need to update m_refGestures
				List<DesignGestureDefinition> refOldValue = this.m_refGestures;
				// Subclasses may override ValidateGesturesChange to refuse a change. By default
				// any different reference is accepted, null included.
				if (this.ValidateGesturesChange(refOldValue, value))
				{
					this.m_refGestures = value;


					this.HandleGesturesChanged(refOldValue, this.m_refGestures);

					// Raise both NotifyPropertyChanged and m_refGesturesChanged
					this.NotifyPropertyChanged("Gestures");
					this.RaiseGesturesChanged(refOldValue, this.m_refGestures);

				}
			}
		}

		/// <summary>
		/// Raise the GesturesChanged event
		/// </summary>
		public event IFWPropertyChangedEventHandler<List<DesignGestureDefinition>> GesturesChanged;

		/// <summary>
		/// Raise the notification that m_refGestures has been changed
		/// </summary>
		/// <param name="refOldValue">m_refGestures old value</param>
		/// <param name="refNewValue">m_refGestures new value</param>
		protected void RaiseGesturesChanged(List<DesignGestureDefinition> refOldValue, List<DesignGestureDefinition> refNewValue)
		{
			if (this.GesturesChanged != null)
			{
				this.GesturesChanged(this, new IFWPropertyChangedEventArgs<List<DesignGestureDefinition>>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateGesturesChange(List<DesignGestureDefinition> refOldValue, List<DesignGestureDefinition> refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleGesturesChanged(List<DesignGestureDefinition> refOldValue, List<DesignGestureDefinition> refNewValue)
		{
		}

		protected PropertiesStructureDefinition m_refCompositePropertiesStructureDefinition;

		/// <summary>
		/// Get and Set the m_refCompositePropertiesStructureDefinition Property
		/// </summary>
		public PropertiesStructureDefinition CompositePropertiesStructureDefinition
		{
			get
			{
				return this.m_refCompositePropertiesStructureDefinition;
			}

			set
			{
				// Check if we need to update m_refCompositePropertiesStructureDefinition
				PropertiesStructureDefinition refOldValue = this.m_refCompositePropertiesStructureDefinition;
				if (this.m_refCompositePropertiesStructureDefinition != value)
				{
					this.m_refCompositePropertiesStructureDefinition = value;


					// Raise both NotifyPropertyChanged and m_refCompositePropertiesStructureDefinitionChanged
					this.NotifyPropertyChanged("CompositePropertiesStructureDefinition");
					this.RaiseCompositePropertiesStructureDefinitionChanged(refOldValue, this.m_refCompositePropertiesStructureDefinition);

				}
			}
		}

		/// <summary>
		/// Raise the CompositePropertiesStructureDefinitionChanged event
		/// </summary>
		public event IFWPropertyChangedEventHandler<PropertiesStructureDefinition> CompositePropertiesStructureDefinitionChanged;

		/// <summary>
		/// Raise the notification that m_refCompositePropertiesStructureDefinition has been changed
		/// </summary>
		/// <param name="refOldValue">m_refCompositePropertiesStructureDefinition old value</param>
		/// <param name="refNewValue">m_refCompositePropertiesStructureDefinition new value</param>
		protected void RaiseCompositePropertiesStructureDefinitionChanged(PropertiesStructureDefinition refOldValue, PropertiesStructureDefinition refNewValue)
		{
			if (this.CompositePropertiesStructureDefinitionChanged != null)
			{
				this.CompositePropertiesStructureDefinitionChanged(this, new IFWPropertyChangedEventArgs<PropertiesStructureDefinition>(refOldValue, refNewValue));
			}
		}

		protected IFWObservableCollection<DesignPropertyDefinitionVM> m_refVirtualProperties = null;

		/// <summary>
		/// Get and Set the m_refVirtualProperties Property
		/// </summary>
		public IFWObservableCollection<DesignPropertyDefinitionVM> VirtualProperties
		{
			get
			{
				return this.m_refVirtualProperties;
			}

			set
			{
				// Check if we need to update m_refVirtualProperties
				IFWObservableCollection<DesignPropertyDefinitionVM> refOldValue = this.m_refVirtualProperties;
				if (this.m_refVirtualProperties != value)
				{
					this.m_refVirtualProperties = value;


					this.HandleVirtualPropertiesChanged(refOldValue, this.m_refVirtualProperties);

					// Raise both NotifyPropertyChanged and m_refVirtualPropertiesChanged
					this.NotifyPropertyChanged("VirtualProperties");
				}
			}
		}

		protected virtual void HandleVirtualPropertiesChanged(IFWObservableCollection<DesignPropertyDefinitionVM> refOldValue, IFWObservableCollection<DesignPropertyDefinitionVM> refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.Clear();
				refOldValue.ItemAdded -= OnCollectionItemAdded;
				refOldValue.ItemRemoved -= OnCollectionItemRemoved;
			}

			if (refNewValue != null)
			{
				refNewValue.ItemAdded += OnCollectionItemAdded;
				refNewValue.ItemRemoved += OnCollectionItemRemoved;

				foreach (DesignPropertyDefinitionVM refProperty in refNewValue)
				{
					refProperty.AddReference("ADCD_CI");
				}
			}
		}

		protected IFWObservableCollection<DesignTriggerDefinitionVM> m_refVirtualTriggers = null;

		/// <summary>
		/// Get and Set the m_refVirtualTriggers Property
		/// </summary>
		public IFWObservableCollection<DesignTriggerDefinitionVM> VirtualTriggers
		{
			get
			{
				return this.m_refVirtualTriggers;
			}

			set
			{
				// Check if we need to update m_refVirtualTriggers
				IFWObservableCollection<DesignTriggerDefinitionVM> refOldValue = this.m_refVirtualTriggers;
				if (this.m_refVirtualTriggers != value)
				{
					this.m_refVirtualTriggers = value;


					this.HandleVirtualTriggersChanged(refOldValue, this.m_refVirtualTriggers);

					// Raise both NotifyPropertyChanged and m_refVirtualTriggersChanged
					this.NotifyPropertyChanged("VirtualTriggers");
				}
			}
		}

		protected virtual void HandleVirtualTriggersChanged(IFWObservableCollection<DesignTriggerDefinitionVM> refOldValue, IFWObservableCollection<DesignTriggerDefinitionVM> refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.Clear();
				refOldValue.ItemAdded -= OnCollectionItemAdded;
				refOldValue.ItemRemoved -= OnCollectionItemRemoved;
			}

			if (refNewValue != null)
			{
				refNewValue.ItemAdded += OnCollectionItemAdded;
				refNewValue.ItemRemoved += OnCollectionItemRemoved;

				foreach (DesignTriggerDefinitionVM refTrigger in refNewValue)
				{
					refTrigger.AddReference("ADCD_CI");
				}
			}
		}

		protected IFWObservableCollection<DesignActionDefinitionVM> m_refVirtualActions = null;

		/// <summary>
		/// Get and Set the m_refVirtualActions Property
		/// </summary>
		public IFWObservableCollection<DesignActionDefinitionVM> VirtualActions
		{
			get
			{
				return this.m_refVirtualActions;
			}

			set
			{
				// Check if we need to update m_refVirtualActions
				IFWObservableCollection<DesignActionDefinitionVM> refOldValue = this.m_refVirtualActions;
				if (this.m_refVirtualActions != value)
				{
					this.m_refVirtualActions = value;


					this.HandleVirtualActionsChanged(refOldValue, this.m_refVirtualActions);

					// Raise both NotifyPropertyChanged and m_refVirtualActionsChanged
					this.NotifyPropertyChanged("VirtualActions");
				}
			}
		}

		protected virtual void HandleVirtualActionsChanged(IFWObservableCollection<DesignActionDefinitionVM> refOldValue, IFWObservableCollection<DesignActionDefinitionVM> refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.Clear();
				refOldValue.ItemAdded -= OnCollectionItemAdded;
				refOldValue.ItemRemoved -= OnCollectionItemRemoved;
			}

			if (refNewValue != null)
			{
				refNewValue.ItemAdded += OnCollectionItemAdded;
				refNewValue.ItemRemoved += OnCollectionItemRemoved;

				foreach (DesignActionDefinitionVM refAction in refNewValue)
				{
					refAction.AddReference("ADCD_CI");
				}
			}
		}

		protected AbstractPlayerPerspectiveProviderVM m_refPlayerPerspective;

		#endregion

		#region properties only used for code optimization during runtimeinstanceid changes

		protected bool m_bHasRuntimeInstanceIdBeenParsed;

		protected Dictionary<PartEnumType, List<IFWPropertyInfo>> m_mapPartToWrapperProperties = new Dictionary<PartEnumType, List<IFWPropertyInfo>>();

		protected Dictionary<PartEnumType, List<IFWEventInfo>> m_mapPartToWrapperEvents = new Dictionary<PartEnumType, List<IFWEventInfo>>();

		protected Dictionary<PartEnumType, List<IFWMethodInfo>> m_mapPartToWrapperMethods = new Dictionary<PartEnumType, List<IFWMethodInfo>>();

		protected Dictionary<PartEnumType, Dictionary<String, bool>> m_mapCompositeBlackListedProperties = new Dictionary<PartEnumType, Dictionary<string, bool>>();

		protected Dictionary<PartEnumType, Dictionary<String, bool>> m_mapCompositeBlackListedTriggers = new Dictionary<PartEnumType, Dictionary<string, bool>>();

		protected Dictionary<PartEnumType, Dictionary<String, bool>> m_mapCompositeBlackListedActions = new Dictionary<PartEnumType, Dictionary<string, bool>>();

		protected Dictionary<PartEnumType, Dictionary<String, bool>> m_mapPartsBlackListedProperties = new Dictionary<PartEnumType, Dictionary<string, bool>>();

		protected Dictionary<PartEnumType, Dictionary<String, bool>> m_mapPartsBlackListedTriggers = new Dictionary<PartEnumType, Dictionary<string, bool>>();

		protected Dictionary<PartEnumType, Dictionary<String, bool>> m_mapPartsBlackListedActions = new Dictionary<PartEnumType, Dictionary<string, bool>>();

		protected Dictionary<PartEnumType, DesignPartDefinitionVM> m_mapPartsDefinitions = new Dictionary<PartEnumType, DesignPartDefinitionVM>();

		protected Dictionary<DesignPartDefinitionVM, DesignPartDefinitionInfosVM> m_mapPartsDefinitionsToInfos = new Dictionary<DesignPartDefinitionVM, DesignPartDefinitionInfosVM>();

		protected Dictionary<string, DesignChildPropertyDefinitionVM> m_mapTemporariesPropertiesDefinitions = new Dictionary<string, DesignChildPropertyDefinitionVM>();

		#endregion

		#region DesignCompositeDefinitionVM Constructor

		public DesignCompositeDefinitionVM(IIFWServicesLocator refServicesLocator)
		{
			// ServicesLocator must be set before resolving the player perspective. Every later
			// wrapper call goes through m_refPlayerPerspective.
			this.ServicesLocator = refServicesLocator;
			m_refPlayerPerspective = this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider;

			// Initializing all PropertiesByParts => RAZ
			this.m_mapPartToWrapperProperties = new Dictionary<PartEnumType, List<IFWPropertyInfo>>();
			this.m_mapPartToWrapperProperties[PartEnumType.ACTIVITY] = new List<IFWPropertyInfo>();
			this.m_mapPartToWrapperProperties[PartEnumType.Container] = new List<IFWPropertyInfo>();
			this.m_mapPartToWrapperProperties[PartEnumType.Visual] = new List<IFWPropertyInfo>();

			// Initializing all EventsByParts => RAZ
			this.m_mapPartToWrapperEvents = new Dictionary<PartEnumType, List<IFWEventInfo>>();
			this.m_mapPartToWrapperEvents[PartEnumType.ACTIVITY] = new List<IFWEventInfo>();
			this.m_mapPartToWrapperEvents[PartEnumType.Container] = new List<IFWEventInfo>();
			this.m_mapPartToWrapperEvents[PartEnumType.Visual] = new List<IFWEventInfo>();

			// Initializing all MethodsByParts => RAZ
			this.m_mapPartToWrapperMethods = new Dictionary<PartEnumType, List<IFWMethodInfo>>();
			this.m_mapPartToWrapperMethods[PartEnumType.ACTIVITY] = new List<IFWMethodInfo>();
			this.m_mapPartToWrapperMethods[PartEnumType.Container] = new List<IFWMethodInfo>();
			this.m_mapPartToWrapperMethods[PartEnumType.Visual] = new List<IFWMethodInfo>();

			// Initializing observable collection declared in this composite
			this.Properties = new IFWObservableCollection<DesignPropertyDefinitionVM>();
			this.Actions = new IFWObservableCollection<DesignActionDefinitionVM>();
			this.Triggers = new IFWObservableCollection<DesignTriggerDefinitionVM>();

			// Initializing observable collection for Virtual (not serialized) Properties 
			this.VirtualProperties = new IFWObservableCollection<DesignPropertyDefinitionVM>();
			this.VirtualTriggers = new IFWObservableCollection<DesignTriggerDefinitionVM>();
			this.VirtualActions = new IFWObservableCollection<DesignActionDefinitionVM>();

			// Initializing default Icons references
			this.IconsSet = this.GetDefaultIconsSetDefinition();



		}

		/// <summary>
		/// "ADCD_CI" must match the tag released in OnCollectionItemRemoved. Items must be view
		/// models (IFWViewModel), or the cast yields null and the call throws.
		/// </summary>
		protected void OnCollectionItemAdded(object sender, InnerEventArgs::IFWGenericEventArgs<object> e)
		{
			(e.Param as IFWViewModel).AddReference("ADCD_CI");
		}

		protected void OnCollectionItemRemoved(object sender, InnerEventArgs::IFWGenericEventArgs<object> e)
		{
			(e.Param as IFWViewModel).RemoveReference("ADCD_CI");
		}

		protected void OnRuntimeInstanceIdIsReadyChanged(object objEventSource,
			IFWPropertyChangedEventArgs<bool> eventArgs)
		{
			this.ConsolidateComposite();
		}

		/// <summary>
		/// The key is found by searching for the value, because the cache is keyed by path and the
		/// sender is the only thing known here. A sender that is not cached leaves the map
		/// unchanged.
		/// </summary>
		protected void OnSubPropertyDefinitionDisposed(object sender, EventArgs e)
		{
			DesignChildPropertyDefinitionVM refSubPropertyDefinition = sender as DesignChildPropertyDefinitionVM;
			string strKey = this.m_mapTemporariesPropertiesDefinitions.Where(item =>
				{
					return item.Value == refSubPropertyDefinition;
				}).Select(item =>
					{
						return item.Key;
					}).FirstOrDefault();

			if (strKey != null)
			{
				refSubPropertyDefinition.Disposed -= this.OnSubPropertyDefinitionDisposed;
				this.m_mapTemporariesPropertiesDefinitions.Remove(strKey);
			}
		}

		#endregion

		#region Methods

		public void OnCompositRuntimeInstanceIdChangedDelegate(CompositeModel refComposite, object refRuntimeInstanceId)
		{
			this.RuntimeInstanceId = refRuntimeInstanceId;
		}

		public void OnCompositePropertyDefinitionsAdded(object refCompositeId,
			List<InnerWrapper::WrapperPropertyInfo> lstWrapperPropertyInfos)
		{
			foreach (InnerWrapper::WrapperPropertyInfo refWrapperPropertyInfo in lstWrapperPropertyInfos)
			{
				// Definitions already present, compared with Equals, are skipped, so repeated add
				// notifications do not create duplicates in the designer lists.
				if (!this.m_mapPartToWrapperProperties[refWrapperPropertyInfo.PartType].Contains(refWrapperPropertyInfo.PropertyInfos))
				{
					this.m_mapPartToWrapperProperties[refWrapperPropertyInfo.PartType].Add(refWrapperPropertyInfo.PropertyInfos);
				}
			}

			this.ConsolidateComposite();
		}

		public void OnCompositePropertyDefinitionsRemoved(object refCompositeId,
			List<InnerWrapper::WrappedRemovedProperty> lstWrappedPropertyInfos)
		{
			foreach (InnerWrapper::WrappedRemovedProperty refProperty in lstWrappedPropertyInfos)
			{
				// Removal is by name within the given part. Only the first match is removed, and
				// unknown names are ignored.
				IFWPropertyInfo refPropertyInfo = this.m_mapPartToWrapperProperties[refProperty.PartType].Where(item => item.Name == refProperty.PropertyName).FirstOrDefault();
				if (refPropertyInfo != null)
				{
					this.m_mapPartToWrapperProperties[refProperty.PartType].Remove(refPropertyInfo);
				}
			}

			this.ConsolidateComposite();
		}

		public void OnCompositeEventDefinitionsAdded(object refCompositeId,
			List<InnerWrapper::WrapperEventInfo> lstWrapperEventInfos)
		{
			foreach (InnerWrapper::WrapperEventInfo refWrapperEventInfo in lstWrapperEventInfos)
			{
				if (!this.m_mapPartToWrapperEvents[refWrapperEventInfo.PartType].Contains(refWrapperEventInfo.EventInfos))
				{
					this.m_mapPartToWrapperEvents[refWrapperEventInfo.PartType].Add(refWrapperEventInfo.EventInfos);
				}
			}

			this.ConsolidateComposite();
		}

		public void OnCompositeEventDefinitionsRemoved(object refCompositeId,
			List<InnerWrapper::WrappedRemovedEvent> lstWrappedEventInfos)
		{
			foreach (InnerWrapper::WrappedRemovedEvent refEvent in lstWrappedEventInfos)
			{
				IFWEventInfo refEventInfo = this.m_mapPartToWrapperEvents[refEvent.PartType].Where(item => item.Name == refEvent.EventName).FirstOrDefault();
				if (refEventInfo != null)
				{
					this.m_mapPartToWrapperEvents[refEvent.PartType].Remove(refEventInfo);
				}
			}

			this.ConsolidateComposite();
		}

		public void OnCompositeMethodDefinitionsAdded(object refCompositeId,
			List<InnerWrapper::WrapperMethodInfo> lstWrapperMethodInfos)
		{
            foreach (InnerWrapper::WrapperMethodInfo refWrapperMethodInfo in lstWrapperMethodInfos)
            {
                if (!this.m_mapPartToWrapperMethods[refWrapperMethodInfo.PartType].Contains(refWrapperMethodInfo.MethodInfos))
                {
                    this.m_mapPartToWrapperMethods[refWrapperMethodInfo.PartType].Add(refWrapperMethodInfo.MethodInfos);
                }
            }

            this.ConsolidateComposite();
		}

		public void OnCompositeMethodDefinitionsRemoved(object refCompositeId,
			List<InnerWrapper::WrappedRemovedMethod> lstWrappedMethodInfos)
		{
			foreach (InnerWrapper::WrappedRemovedMethod refMethod in lstWrappedMethodInfos)
			{
				IFWMethodInfo refMethodInfo = this.m_mapPartToWrapperMethods[refMethod.PartType].Where(item => item.Name == refMethod.MethodName).FirstOrDefault();
				if (refMethodInfo != null)
				{
					this.m_mapPartToWrapperMethods[refMethod.PartType].Remove(refMethodInfo);
				}
			}

			this.ConsolidateComposite();
		}

		public void OnCompositePropertyEventMethodDefinitionsAdded(object refCompositeId,
			List<InnerWrapper::WrapperPropertyInfo> lstWrapperPropertyInfos,
			List<InnerWrapper::WrapperEventInfo> lstWrapperEventInfos,
			List<InnerWrapper::WrapperMethodInfo> lstWrapperMethodInfos)
		{
			foreach (InnerWrapper::WrapperPropertyInfo refWrapperPropertyInfo in lstWrapperPropertyInfos)
			{
				if (!this.m_mapPartToWrapperProperties[refWrapperPropertyInfo.PartType].Contains(refWrapperPropertyInfo.PropertyInfos))
				{
					this.m_mapPartToWrapperProperties[refWrapperPropertyInfo.PartType].Add(refWrapperPropertyInfo.PropertyInfos);
				}
			}

			foreach (InnerWrapper::WrapperEventInfo refWrapperEventInfo in lstWrapperEventInfos)
			{
				if (!this.m_mapPartToWrapperEvents[refWrapperEventInfo.PartType].Contains(refWrapperEventInfo.EventInfos))
				{
					this.m_mapPartToWrapperEvents[refWrapperEventInfo.PartType].Add(refWrapperEventInfo.EventInfos);
				}
			}

			foreach (InnerWrapper::WrapperMethodInfo refWrapperMethodInfo in lstWrapperMethodInfos)
			{
				if (!this.m_mapPartToWrapperMethods[refWrapperMethodInfo.PartType].Contains(refWrapperMethodInfo.MethodInfos))
				{
					this.m_mapPartToWrapperMethods[refWrapperMethodInfo.PartType].Add(refWrapperMethodInfo.MethodInfos);
				}
			}

			this.ConsolidateComposite();
		}

		public void OnCompositePropertyEventMethodDefinitionsRemoved(object refCompositeId,
			List<InnerWrapper::WrappedRemovedProperty> lstWrappedPropertyInfos,
			List<InnerWrapper::WrappedRemovedEvent> lstWrappedEventInfos,
			List<InnerWrapper::WrappedRemovedMethod> lstWrappedMethodInfos)
		{
			foreach (InnerWrapper::WrappedRemovedProperty refProperty in lstWrappedPropertyInfos)
			{
				var refPropertyInfo = this.m_mapPartToWrapperProperties[refProperty.PartType].Where(item => item.Name == refProperty.PropertyName).FirstOrDefault();
				if (refPropertyInfo != null)
				{
					this.m_mapPartToWrapperProperties[refProperty.PartType].Remove(refPropertyInfo);
				}
			}

			foreach (InnerWrapper::WrappedRemovedEvent refEvent in lstWrappedEventInfos)
			{
				var refEventInfo = this.m_mapPartToWrapperEvents[refEvent.PartType].Where(item => item.Name == refEvent.EventName).FirstOrDefault();
				if (refEventInfo != null)
				{
					this.m_mapPartToWrapperEvents[refEvent.PartType].Remove(refEventInfo);
				}
			}

			foreach (InnerWrapper::WrappedRemovedMethod refMethod in lstWrappedMethodInfos)
			{
				var refMethodInfo = this.m_mapPartToWrapperMethods[refMethod.PartType].Where(item => item.Name == refMethod.MethodName).FirstOrDefault();
				if (refMethodInfo != null)
				{
					this.m_mapPartToWrapperMethods[refMethod.PartType].Remove(refMethodInfo);
				}
			}

			this.ConsolidateComposite();
		}

		#endregion

		#region Abstract Part of ADCD

		protected abstract bool IsReadyForConsolidation();

		#endregion

		#region DesignCompositeDefinition consolidation process

		/// <summary>
		/// Method to call when a part definition is added
		/// each part definition added is registered in this design composite definition VM
		/// in its dictionary of PartDefinitions
		/// </summary>
		/// <param name="refPartDefinition"></param>
		protected virtual void RegisterPartDefinition(DesignPartDefinitionVM refPartDefinition)
		{
			// Only one definition is kept per part type. Registering a second one for the same
			// part replaces the first in the map.
			this.m_mapPartsDefinitions[refPartDefinition.Part] = refPartDefinition;
			this.ConsolidateComposite();
		}

		/// <summary>
		/// Method to call when a part definition is removed
		/// each part definition removed is removed from this design composite definition VM
		/// from the dictionary of PartDefinitions and the dictionary of PartDefinitions infos
		/// </summary>
		/// <param name="refPartDefinition"></param>
		protected virtual void UnregisterPartDefinition(DesignPartDefinitionVM refPartDefinition)
		{
			this.m_mapPartsDefinitions.Remove(refPartDefinition.Part);
			this.ReleasePartDefinitionInfos(refPartDefinition);
			this.ConsolidateComposite();
		}

		/// <summary>
		/// Method to retrieve all logical info of a part definition
		/// 3 collections will be generated at this time
		/// - Property : if the part should require some properties (for exemple : VideoPlayerPartDefinitionVM)
		/// - Trigger  : if the part should require some triggers (for exemple : ...)
		/// - Action   : if the part should require some actions (for exemple : ...)
		/// </summary>
		/// <param name="refPartDefinition"></param>
		protected void RetrievePartDefinitionInfos(DesignPartDefinitionVM refPartDefinition)
		{
			List<DesignPropertyDefinitionVM> refProperties = refPartDefinition.DeclareCustomProperties(this);
			List<DesignTriggerDefinitionVM> refTriggers = refPartDefinition.DeclareCustomEventTrigger(this);
			List<DesignActionDefinitionVM> refActions = refPartDefinition.DeclareCustomAction(this);

			DesignPartDefinitionInfosVM refPartDefinitionInfos = new DesignPartDefinitionInfosVM();

			if (refProperties != null)
			{
				foreach (var refProperty in refProperties)
				{
					// The tags "RPD_P", "RPD_T" and "RPD_A" must match those released in
					// ReleasePartDefinitionInfos. These references are separate from the "ADCD_CI"
					// ones taken when the items join Properties, Triggers or Actions.
					refProperty.AddReference("RPD_P");
					refPartDefinitionInfos.VirtualProperties.Add(refProperty);
				}
			}
			if (refTriggers != null)
			{
				foreach (var refTrigger in refTriggers)
				{
					refTrigger.AddReference("RPD_T");
					refPartDefinitionInfos.VirtualTriggers.Add(refTrigger);
				}
			}
			if (refActions != null)
			{
				foreach (var refAction in refActions)
				{
					refAction.AddReference("RPD_A");
					refPartDefinitionInfos.VirtualActions.Add(refAction);
				}
			}

			// Retrieving again for the same part replaces the entry without releasing the earlier
			// items. Callers retrieve only when no entry exists, as
			// UpdatePartsDefinitionsDesignInfos does.
			this.m_mapPartsDefinitionsToInfos[refPartDefinition] = refPartDefinitionInfos;
		}

		/// <summary>
		/// Method to release all logical info of a part definition
		/// it basically says to release all properties, triggers and actions
		/// that were previously generated by RetrievePartDefinitionInfos
		/// </summary>
		/// <param name="refPartDefinition"></param>
		protected void ReleasePartDefinitionInfos(DesignPartDefinitionVM refPartDefinition)
		{
			// Releasing a part that was never retrieved does nothing.
			if (this.m_mapPartsDefinitionsToInfos.ContainsKey(refPartDefinition))
			{
				DesignPartDefinitionInfosVM refPartDefinitionInfos = this.m_mapPartsDefinitionsToInfos[refPartDefinition];
				foreach (var refSubDefinition in refPartDefinitionInfos.VirtualProperties)
				{
					refSubDefinition.RemoveReference("RPD_P");
				}
				foreach (var refSubDefinition in refPartDefinitionInfos.VirtualTriggers)
				{
					refSubDefinition.RemoveReference("RPD_T");
				}
				foreach (var refSubDefinition in refPartDefinitionInfos.VirtualActions)
				{
					refSubDefinition.RemoveReference("RPD_A");
				}

				refPartDefinitionInfos.VirtualProperties.Clear();
				refPartDefinitionInfos.VirtualTriggers.Clear();
				refPartDefinitionInfos.VirtualActions.Clear();

				this.m_mapPartsDefinitionsToInfos.Remove(refPartDefinition);
			}
		}

		/// <summary>
		/// Main method which call all method to clean, update, consolidate collections :
		/// + PropertiesStructure 
		/// + Properties
		/// + Triggers
		/// + Actions
		/// + and Previewer
		/// </summary>
		protected void ConsolidateComposite()
		{
			// ConsolidationInitiated and ConsolidationPerformed are raised on every call, even
			// when the composite is not ready, so listeners always receive them as a pair.
			this.RaiseConsolidationInitiated();

			if (this.IsReadyForConsolidation())
			{
				// Clear All Blacklist
				this.m_mapCompositeBlackListedProperties.Clear();
				this.m_mapCompositeBlackListedTriggers.Clear();
				this.m_mapCompositeBlackListedActions.Clear();

				// On Black Liste les properties dont les parts ont besoin à la base ...
				this.m_mapPartsBlackListedProperties.Clear();
				this.m_mapPartsBlackListedTriggers.Clear();
				this.m_mapPartsBlackListedActions.Clear();

				// Design infos must be read before the three collections are built. They fill the
				// blacklists, the virtual collections and the per-part infos that the builders
				// read.
				this.UpdateCompositeDesignInfos();
				this.UpdatePartsDefinitionsDesignInfos();

				this.ConsolidateDesignCompositeProperties();
				this.ConsolidateDesignCompositeTriggers();
				this.ConsolidateDesignCompositeActions();

				this.IsInitialized = true;
			}
			else
			{
				// Collections are emptied only on the change from initialized to not ready, so
				// repeated not-ready calls do no work.
				if (this.IsInitialized)
				{
					this.IsInitialized = false;

					this.CleanUpCollections();
				}
			}

			this.RaiseConsolidationPerformed();
		}

		/// <summary>
		/// Method to update all design infos of this design composite definition VM
		/// It can define :
		/// + all triggers that should be blacklisted
		/// + wether the composite needs virtual properties, virtual triggers or virtual actions to be visible to the user
		/// </summary>
		protected virtual void UpdateCompositeDesignInfos()
		{
			// ConfigurationName, the structure definition and the virtual collections are reset
			// first. When there is no design library, no running instance or no design info, they
			// therefore stay empty. IconsSet is not reset and keeps its last value.
			this.ConfigurationName = null;
			this.CompositePropertiesStructureDefinition = null;

			this.VirtualProperties.Clear();
			this.VirtualTriggers.Clear();
			this.VirtualActions.Clear();

			if (m_refPlayerPerspective.DesignLibrary != null && RuntimeInstanceId != null)
			{
				IDesignCompositeDefinitionInfos designInfo = m_refPlayerPerspective.DesignLibrary.GetCompositeDesignInfoProperties<IDesignCompositeDefinitionInfos>(this);
				if (designInfo != null)
				{
					this.ConfigurationName = designInfo.ConfigurationName;
					// A design info without icons falls back to the default set.
					// GetIconForGeneratedEventOrAction relies on IconsSet never being null.
					this.IconsSet = designInfo.IconsSet != null ? designInfo.IconsSet : this.GetDefaultIconsSetDefinition();
					this.CompositePropertiesStructureDefinition = designInfo.GetStructureDefinition();

					List<DesignPropertyDefinitionVM> lstVirtualProperties = designInfo.GetVirtualProperties(this);
					List<DesignTriggerDefinitionVM> lstVirtualTriggers = designInfo.GetVirtualTriggers(this);
					List<DesignActionDefinitionVM> lstVirtualActions = designInfo.GetVirtualActions(this);

					if (lstVirtualProperties != null)
					{
						foreach (var refProperty in lstVirtualProperties)
						{
							this.VirtualProperties.Add(refProperty);
						}
					}

					if (lstVirtualTriggers != null)
					{
						foreach (var refTrigger in lstVirtualTriggers)
						{
							this.VirtualTriggers.Add(refTrigger);
						}
					}

					if (lstVirtualActions != null)
					{
						foreach (var refAction in lstVirtualActions)
						{
							this.VirtualActions.Add(refAction);
						}
					}

					List<BlacklistedItemDefinition> lstBlackListedProperties = designInfo.GetBlackListedProperties(this);
					List<BlacklistedItemDefinition> lstBlackListedTriggers = designInfo.GetBlackListedTriggers(this);
					List<BlacklistedItemDefinition> lstBlackListedActions = designInfo.GetBlackListedActions(this);

					if (lstBlackListedProperties != null)
					{
						foreach (var refItem in lstBlackListedProperties)
						{
							// The per-part blacklist map is created lazily. Lookups elsewhere
							// always check ContainsKey on the part before checking the name.
							if (!this.m_mapCompositeBlackListedProperties.ContainsKey(refItem.Part))
							{
								this.m_mapCompositeBlackListedProperties[refItem.Part] = new Dictionary<string, bool>();
							}
							this.m_mapCompositeBlackListedProperties[refItem.Part][refItem.Name] = true;
						}
					}

					if (lstBlackListedTriggers != null)
					{
						foreach (var refItem in lstBlackListedTriggers)
						{
							if (!this.m_mapCompositeBlackListedTriggers.ContainsKey(refItem.Part))
							{
								this.m_mapCompositeBlackListedTriggers[refItem.Part] = new Dictionary<string, bool>();
							}
							this.m_mapCompositeBlackListedTriggers[refItem.Part][refItem.Name] = true;
						}
					}

					if (lstBlackListedActions != null)
					{
						foreach (var refItem in lstBlackListedActions)
						{
							if (!this.m_mapCompositeBlackListedActions.ContainsKey(refItem.Part))
							{
								this.m_mapCompositeBlackListedActions[refItem.Part] = new Dictionary<string, bool>();
							}
							this.m_mapCompositeBlackListedActions[refItem.Part][refItem.Name] = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Method to update all design infos of all part definitions composite design info
		/// It can define :
		/// + all triggers that should be blacklisted
		/// + wether the composite needs virtual properties, virtual triggers or virtual actions to be visible to the user
		/// </summary>
		protected virtual void UpdatePartsDefinitionsDesignInfos()
		{
			foreach (var item in this.m_mapPartsDefinitions)
			{
				// Part infos are retrieved once per registered part and then reused. Ignore lists,
				// in contrast, are asked for again on every consolidation.
				if (!this.m_mapPartsDefinitionsToInfos.ContainsKey(item.Value))
				{
					this.RetrievePartDefinitionInfos(item.Value);
				}

				List<string> lstIgnoredPropertiesName = item.Value.DeclareIgnoredGeneratedProperties(this);
				List<string> lstIgnoredTriggersName = item.Value.DeclareIgnoredGeneratedTriggers(this);
				List<string> lstIgnoredActionsName = item.Value.DeclareIgnoredGeneratedActions(this);

				if (lstIgnoredPropertiesName != null)
				{
					foreach (var item2 in lstIgnoredPropertiesName)
					{
						if (!this.m_mapPartsBlackListedProperties.ContainsKey(item.Key))
						{
							this.m_mapPartsBlackListedProperties[item.Key] = new Dictionary<string, bool>();
						}

						this.m_mapPartsBlackListedProperties[item.Key][item2] = true;
					}
				}

				if (lstIgnoredTriggersName != null)
				{
					foreach (var item2 in lstIgnoredTriggersName)
					{
						if (!this.m_mapPartsBlackListedTriggers.ContainsKey(item.Key))
						{
							this.m_mapPartsBlackListedTriggers[item.Key] = new Dictionary<string, bool>();
						}
						this.m_mapPartsBlackListedTriggers[item.Key][item2] = true;
					}
				}

				if (lstIgnoredActionsName != null)
				{
					foreach (var item2 in lstIgnoredActionsName)
					{
						if (!this.m_mapPartsBlackListedActions.ContainsKey(item.Key))
						{
							this.m_mapPartsBlackListedActions[item.Key] = new Dictionary<string, bool>();
						}
						this.m_mapPartsBlackListedActions[item.Key][item2] = true;
					}
				}
			}
		}

		/// <summary>
		/// Method which seeks in Design part definition VM to get all logical designer information to build the
		/// properties of this composite desginer, and add them in this.Properties, which is the collection of properties
		/// displayed by the properties view of the SketchFlow Composition Designer.
		/// This method basically takes all properties from wrapper (kind a reflection of the source composite) and translate
		/// them into "viewable property" and take all design property defined in part definition vm and add them in the
		/// this.Properties collection.
		/// This method is called each time "RuntimeInstanceId" property is modified.
		/// So, it is called when a composite is loaded from xaml and when a composite is updated from the hierarchy view.
		/// The first step is to clear this.Properties collection.
		/// The second step is to take properties from wrapper by "categories/source", which is the reflection of the
		/// composite source childrens (each game/music/video, ...), which are the ActivityModel, ContainerModel, VisualModel.
		/// The three main loops from the beginning of this method are these second step.
		/// The last step is to take design property description of part definition vm and to add them to vm properties.
		/// When the collection of this.Properties of this composite design vm is filled, the method calls the method
		/// to update the composite properties structure by calling "UpdatePropertiesStructure" method.
		/// </summary>
		protected void ConsolidateDesignCompositeProperties()
		{
			// Clear this.PropertiesStructure
			this.PropertiesStructure = null;

			// Clear this.Properties
			this.Properties.Clear();

		    // Clean the dictionary refering properties according to thier path
            // to avoid to forget some references
            if (m_mapTemporariesPropertiesDefinitions != null && m_mapTemporariesPropertiesDefinitions.Any())
            {
                // Disposed handlers are detached before the cache is cleared. Otherwise a later
                // disposal of a child would call back into this view model for an entry that no
                // longer exists.
                foreach (var itemProperty in m_mapTemporariesPropertiesDefinitions)
                {
                    itemProperty.Value.Disposed -= OnSubPropertyDefinitionDisposed;
                }
                m_mapTemporariesPropertiesDefinitions.Clear();
            }

			// With no running instance, Properties stays empty, yet the structure is still rebuilt
			// below from the composite and part structure definitions.
			if (this.RuntimeInstanceId != null)
			{
				foreach (var item in this.m_mapPartToWrapperProperties)
				{
					PartEnumType ePartType = item.Key;
					foreach (IFWPropertyInfo refProperty in item.Value)
					{
						var refComposerInfo = refProperty.GetMetadata("Composer") as IFWComposerInfo;

						// A wrapper property is shown in two cases. It is a dynamic property with
						// no "Composer" metadata, or it carries Composer metadata marked
						// browsable. Non-dynamic properties without metadata are always hidden.
						if ((refProperty is IFWDynamicPropertyInfo && refComposerInfo == null)
							|| (refComposerInfo != null && refComposerInfo.IsBrowsable))
						{
							// bIsBlackListed comes from the composite design infos and
							// bShouldBeIgnored from the part definitions' ignore lists. Either one
							// hides the property. Both are matched by part and exact name.
							bool bIsBlackListed = this.m_mapCompositeBlackListedProperties.ContainsKey(ePartType) &&
								this.m_mapCompositeBlackListedProperties[ePartType].ContainsKey(refProperty.Name);

							bool bShouldBeIgnored = this.m_mapPartsBlackListedProperties.ContainsKey(ePartType) &&
								this.m_mapPartsBlackListedProperties[ePartType].ContainsKey(refProperty.Name);

							if (!bIsBlackListed && !bShouldBeIgnored)
							{
								DesignPropertyDefinitionVM refDesignProperty = null;

								// The editor is chosen in a fixed order. A Composer constraint
								// wins over any type-based choice, so a constrained TimeSpan gets
								// RangePropertyEditor and not RangeTimeSpanPropertyEditor.
								if (refComposerInfo != null && refComposerInfo.Constraint != null)
								{
									refDesignProperty = new DesignModelPropertyDefinitionVM(this.ServicesLocator, ePartType, refProperty) { ExplicitEditorType = typeof(RangePropertyEditor) };
								}
								else if (refProperty.Type is IFWExplicitTypeDescriptor)
								{
									IFWExplicitTypeDescriptor refTypeDescriptor = refProperty.Type as IFWExplicitTypeDescriptor;
									if (refTypeDescriptor.Type == typeof(Uri))
									{
										// A Uri with a non-default resource role becomes a source
										// definition that handles resources. Without a role it
										// stays a plain model property shown with the source
										// editor.
										if (refComposerInfo != null && refComposerInfo.Role != default(IFWComposerResourceRole))
										{
											refDesignProperty = new DesignSourcePropertyDefinitionVM(this.ServicesLocator, ePartType, refProperty, null, null, false);
										}
										else
										{
											refDesignProperty = new DesignModelPropertyDefinitionVM(this.ServicesLocator, ePartType, refProperty) { ExplicitEditorType = typeof(SourcePropertyEditor) };
										}
									}
									else if (refTypeDescriptor.Type.BaseType == typeof(Enum))
									{
										refDesignProperty = new DesignModelPropertyDefinitionVM(this.ServicesLocator, ePartType, refProperty) { ExplicitEditorType = typeof(EnumPropertyEditor) };
									}
									else if (refTypeDescriptor.Type == typeof(TimeSpan))
									{
										refDesignProperty = new DesignModelPropertyDefinitionVM(this.ServicesLocator, ePartType, refProperty) { ExplicitEditorType = typeof(RangeTimeSpanPropertyEditor) };
									}
									else if (refTypeDescriptor.Type == typeof(IFWLatitude))
									{
										refDesignProperty = new DesignModelPropertyDefinitionVM(this.ServicesLocator, ePartType, refProperty) { ExplicitEditorType = typeof(LatitudeEditor) };
									}
									else if (refTypeDescriptor.Type == typeof(IFWLongitude))
									{
										refDesignProperty = new DesignModelPropertyDefinitionVM(this.ServicesLocator, ePartType, refProperty) { ExplicitEditorType = typeof(LongitudeEditor) };
									}
									else if (refTypeDescriptor.Type == typeof(IFWTypeface))
									{
										refDesignProperty = new DesignModelPropertyDefinitionVM(this.ServicesLocator, ePartType, refProperty) { ExplicitEditorType = typeof(FontPropertyEditor) };
									}
									else if (refTypeDescriptor.Type == typeof(IFWEncryptedString))
									{
										refDesignProperty = new DesignModelPropertyDefinitionVM(this.ServicesLocator, ePartType, refProperty) { ExplicitEditorType = typeof(PasswordPropertyEditor) };
									}
								}

								// Types with no dedicated editor, and types not described by
								// IFWExplicitTypeDescriptor, fall back to the default model
								// property.
								if (refDesignProperty == null)
								{
									refDesignProperty = new DesignModelPropertyDefinitionVM(this.ServicesLocator, ePartType, refProperty);
								}

								this.Properties.Add(refDesignProperty);
							}
						}
					}
				}

				foreach (var item in this.m_mapPartsDefinitions)
				{
					// The indexer throws if a registered part has no infos entry.
					// UpdatePartsDefinitionsDesignInfos fills that entry for every registered
					// part, and ConsolidateComposite runs it before this method, so that order
					// must be kept.
					List<DesignPropertyDefinitionVM> lstVirtualProperties = this.m_mapPartsDefinitionsToInfos[item.Value].VirtualProperties;
					foreach (var refProperty in lstVirtualProperties)
					{
						// Virtual properties declared by parts are checked only against the
						// composite blacklist, keyed by their owner part. Part ignore lists apply
						// only to properties generated from the wrapper. Items that are not
						// DesignModelPropertyDefinitionVM are never filtered.
						bool bIsBlackListed = refProperty is DesignModelPropertyDefinitionVM &&
						this.m_mapCompositeBlackListedProperties.ContainsKey((refProperty as DesignModelPropertyDefinitionVM).OwnerPartType) &&
						this.m_mapCompositeBlackListedProperties[(refProperty as DesignModelPropertyDefinitionVM).OwnerPartType].ContainsKey(refProperty.Name);
						if (!bIsBlackListed)
						{
							this.Properties.Add(refProperty);
						}
					}
				}

				// The composite's own virtual properties are added last and are never filtered by
				// any blacklist.
				foreach (var refProperty in this.VirtualProperties)
				{
					this.Properties.Add(refProperty);
				}
			}

			// At the end, update the properties structure of this composite
			this.UpdatePropertiesStructure();
		}

		/// <summary>
		/// Method which seeks in Design part definition VM to get all logical designer information to build the
		/// triggers of this composite designer, and add them in this.Triggers, which is the collection of triggers
		/// displayed by the triggers view of the SketchFlow Composition Designer.
		/// This method basically takes all triggers from wrapper (kind a reflection of the source composite) and translate
		/// them into "viewable trigger" and take all design trigger defined in part definition vm and add them in the
		/// this.Triggers collection.
		/// This method is called each time "RuntimeInstanceId" property is modified.
		/// So, it is called when a composite is loaded from xaml and when a composite is updated from the hierarchy view.
		/// The first step is to clear this.Triggers collection.
		/// The second step is to take triggers from wrapper by "categories/source", which is the reflection of the
		/// composite source childrens (each game/music/video, ...), which are the ActivityModel, ContainerModel, VisualModel.
		/// The three main loops from the beginning of this method are these second step.
		/// The last step is to take design trigger description of part definition vm and to add them to vm triggers.
		/// </summary>
		protected void ConsolidateDesignCompositeTriggers()
		{
			// Clear this.Triggers
			this.Triggers.Clear();

			if (this.RuntimeInstanceId != null)
			{
				foreach (var item in this.m_mapPartToWrapperEvents)
				{
					PartEnumType ePartType = item.Key;
					foreach (IFWEventInfo refEvent in item.Value)
					{
						var refComposerInfo = refEvent.GetMetadata("Composer") as IFWComposerInfo;

						// Unlike properties and actions, events are shown only with browsable
						// Composer metadata. Dynamic events without metadata stay hidden.
						if (refComposerInfo != null && refComposerInfo.IsBrowsable)
						{
							bool bIsBlackListed = this.m_mapCompositeBlackListedTriggers.ContainsKey(ePartType) &&
						    this.m_mapCompositeBlackListedTriggers[ePartType].ContainsKey(refEvent.Name);

							bool bShouldBeIgnored = m_mapPartsBlackListedTriggers.ContainsKey(ePartType) &&
							this.m_mapPartsBlackListedTriggers[ePartType].ContainsKey(refEvent.Name);

							if (!bIsBlackListed && !bShouldBeIgnored)
							{
								var refDesignEventTrigger = new DesignEventTriggerDefinitionVM(this.ServicesLocator, refEvent, ePartType, false);
								this.ConsolidateTriggerCategoryName(refDesignEventTrigger);

								// Generated triggers without an icon take the small icon of the
								// current IconsSet. This happens after the category hook, which
								// may set an icon of its own.
								if (String.IsNullOrEmpty(refDesignEventTrigger.Icon))
								{
									refDesignEventTrigger.Icon = this.GetIconForGeneratedEventOrAction();
								}

								this.Triggers.Add(refDesignEventTrigger);
							}
						}
					}
				}

				foreach (var item in this.m_mapPartsDefinitions)
				{
					var lstVirtualTriggers = this.m_mapPartsDefinitionsToInfos[item.Value].VirtualTriggers;
					foreach (var refTrigger in lstVirtualTriggers)
					{
						// As with properties, virtual triggers from parts are checked only against
						// the composite blacklist, keyed by EventType.
						bool bIsBlackListed = refTrigger is DesignEventTriggerDefinitionVM &&
						this.m_mapCompositeBlackListedTriggers.ContainsKey((refTrigger as DesignEventTriggerDefinitionVM).EventType) &&
						this.m_mapCompositeBlackListedTriggers[(refTrigger as DesignEventTriggerDefinitionVM).EventType].ContainsKey(refTrigger.Name);
						if (!bIsBlackListed)
						{
							this.Triggers.Add(refTrigger);
						}
					}
				}

				foreach (var refTrigger in this.VirtualTriggers)
				{
					this.Triggers.Add(refTrigger);
				}
			}
		}

		/// <summary>
		/// Method which seeks in Design part definition VM to get all logical designer information to build the
		/// actions of this composite designer, and add them in this.Actions, which is the collection of actions
		/// displayed by the actions view of the SketchFlow Composition Designer.
		/// This method basically takes all actions from wrapper (kind a reflection of the source composite) and translate
		/// them into "viewable action" and take all design action defined in part definition vm and add them in the
		/// this.Actions collection.
		/// This method is called each time "RuntimeInstanceId" property is modified.
		/// So, it is called when a composite is loaded from xaml and when a composite is updated from the hierarchy view.
		/// The first step is to clear this.Actions collection.
		/// The second step is to take actions from wrapper by "categories/source", which is the reflection of the
		/// composite source childrens (each game/music/video, ...), which are the ActivityModel, ContainerModel, VisualModel.
		/// The three main loops from the beginning of this method are these second step.
		/// The last step is to take design action description of part definition vm and to add them to vm actions.
		/// </summary>
		protected void ConsolidateDesignCompositeActions()
		{
			this.Actions.Clear();

			if (this.RuntimeInstanceId != null)
			{
				foreach (var item in this.m_mapPartToWrapperMethods)
				{
					PartEnumType ePartType = item.Key;
					foreach (IFWMethodInfo refMethod in item.Value)
					{
						var refComposerInfo = refMethod.GetMetadata("Composer") as IFWComposerInfo;

						// Actions follow the same visibility rule as properties. A dynamic method
						// with no Composer metadata is shown.
						if ((refMethod is IFWDynamicMethodInfo && refComposerInfo == null)
							|| (refComposerInfo != null && refComposerInfo.IsBrowsable))
						{
							bool bIsBlackListed = this.m_mapCompositeBlackListedActions.ContainsKey(ePartType) &&
								this.m_mapCompositeBlackListedActions[ePartType].ContainsKey(refMethod.Name);

							bool bShouldBeIgnored = m_mapPartsBlackListedActions.ContainsKey(ePartType) &&
								 this.m_mapPartsBlackListedActions[ePartType].ContainsKey(refMethod.Name);

							if (!bIsBlackListed && !bShouldBeIgnored)
							{
								var refDesignEventAction = new DesignMethodActionDefinitionVM(this.ServicesLocator, refMethod, ePartType, true);

								this.ConsolidateActionCategoryName(refDesignEventAction);

								if (String.IsNullOrEmpty(refDesignEventAction.Icon))
								{
									refDesignEventAction.Icon = this.GetIconForGeneratedEventOrAction();
								}

								this.Actions.Add(refDesignEventAction);
							}
						}
					}
				}

				foreach (var item in this.m_mapPartsDefinitions)
				{
					var lstVirtualActions = this.m_mapPartsDefinitionsToInfos[item.Value].VirtualActions;
					foreach (var refAction in lstVirtualActions)
					{
						// Virtual actions from parts are checked only against the composite
						// blacklist, keyed by MethodType.
						bool bIsBlackListed = refAction is DesignMethodActionDefinitionVM &&
						this.m_mapCompositeBlackListedActions.ContainsKey((refAction as DesignMethodActionDefinitionVM).MethodType) &&
						this.m_mapCompositeBlackListedActions[(refAction as DesignMethodActionDefinitionVM).MethodType].ContainsKey(refAction.Name);
						if (!bIsBlackListed)
						{
							this.Actions.Add(refAction);
						}
					}
				}

				foreach (var refAction in this.VirtualActions)
				{
					this.Actions.Add(refAction);
				}
			}
		}

		/// <summary>
		/// Hook for subclasses to set the category of each generated trigger. It is called before
		/// the icon fallback.
		/// </summary>
		protected virtual void ConsolidateTriggerCategoryName(DesignTriggerDefinitionVM refTriggerDefinition)
		{
		}

		protected virtual void ConsolidateActionCategoryName(DesignActionDefinitionVM refActionDefinition)
		{
		}

		protected virtual IconsSetDefinition GetDefaultIconsSetDefinition()
		{
			return new IconsSetDefinition();
		}

		protected virtual string GetIconForGeneratedEventOrAction()
		{
			return this.IconsSet.SmallIcon;
		}

		/// <summary>
		/// Clean All Collection Properties (IFWCollectionExtended)
		/// </summary>
		protected void CleanUpCollections()
		{
			if (this.VirtualProperties != null)
			{
				this.VirtualProperties.Clear();
			}

			if (this.VirtualTriggers != null)
			{
				this.VirtualTriggers.Clear();
			}

			if (this.VirtualActions != null)
			{
				this.VirtualActions.Clear();
			}

			if (this.Properties != null)
			{
				this.Properties.Clear();
			}

			if (this.Triggers != null)
			{
				this.Triggers.Clear();
			}

			if (this.Actions != null)
			{
				this.Actions.Clear();
			}
		}

		/// <summary>
		/// Méthodes pour la gestion des propriétés du composite
		/// </summary>
		protected void UpdatePropertiesStructure()
		{
			List<PropertiesStructureDefinition> refStructureDefinitions = new List<PropertiesStructureDefinition>();
			if (this.CompositePropertiesStructureDefinition != null)
			{
				refStructureDefinitions.Add(this.CompositePropertiesStructureDefinition);
			}

			foreach (var item in this.m_mapPartsDefinitions)
			{
				PropertiesStructureDefinition refStructureDefinition = item.Value.GetStructureDefinition();
				if (refStructureDefinition != null)
				{
					refStructureDefinitions.Add(refStructureDefinition);
				}
			}

			// The structure is built from the composite definition first and then the part
			// definitions in map order, over the Properties collection as it stands right now.
			this.PropertiesStructure = new PropertiesStructure(refStructureDefinitions, this.Properties);
		}

        public DesignPropertyDefinitionVM GetPropertyDefinitionForBindingPath(string strPropertyPath, string strReferenceTag)
		{
			bool bIsCurrentPathValid = false;

			// Trailing separators are dropped first, so "VIEW/Source/" and "VIEW/Source" share one
			// cache key and split into the same segments.
			strPropertyPath = strPropertyPath.TrimEnd(new char[] { '/', '\\' });

			if (!String.IsNullOrWhiteSpace(strPropertyPath))
			{
				// If Requested Path has been accessed before, use it
				if (this.m_mapTemporariesPropertiesDefinitions.ContainsKey(strPropertyPath))
				{
					DesignChildPropertyDefinitionVM refSubPropertyDefinition = this.m_mapTemporariesPropertiesDefinitions[strPropertyPath];
					refSubPropertyDefinition.AddReference(strReferenceTag);
					return refSubPropertyDefinition;
				}

				// Split into a list the path looked for
				List<string> lstRequestedPaths = strPropertyPath.Split(new char[] { '/', '\\' }).ToList();

                // The first two segments are fused back into one, because the first level of the
                // path names a part together with its source. For example "VIEW/Image/Width"
                // becomes ["VIEW/Image", "Width"]. A path with a single segment is passed on
                // unchanged.
                if (lstRequestedPaths.Count() >= 2)
                {
                    string strPartSourceSpecificPath = lstRequestedPaths[0] + "/" + lstRequestedPaths[1];
                    lstRequestedPaths.RemoveAt(0);
                    lstRequestedPaths.RemoveAt(0);
                    lstRequestedPaths.Insert(0, strPartSourceSpecificPath);
                }

                // Empty segments from doubled separators are removed after the fusion. In "A//B"
                // the fused head therefore stays "A/" and only the later empty pieces are dropped.
                lstRequestedPaths = lstRequestedPaths.Where(item => !String.IsNullOrWhiteSpace(item)).ToList();

				// Seek for the proper path
				foreach (var item in this.Properties)
				{
					// Each top-level property tries to resolve the remaining segments itself.
					// bIsCurrentPathValid tells whether this property owned the path even when no
					// definition came back.
					DesignPropertyDefinitionVM refRequestedPropertyDefinition = item.GetPropertyDefinitionForBindingPath(lstRequestedPaths, out bIsCurrentPathValid);

					if (refRequestedPropertyDefinition != null)
					{
                        // Only child definitions are cached under the full path. They are removed
                        // from the cache again through OnSubPropertyDefinitionDisposed, so a
                        // disposed child is never handed out from the cache.
                        if (refRequestedPropertyDefinition is DesignChildPropertyDefinitionVM)
						{
							refRequestedPropertyDefinition.Disposed += this.OnSubPropertyDefinitionDisposed;
                            m_mapTemporariesPropertiesDefinitions[strPropertyPath] = refRequestedPropertyDefinition as DesignChildPropertyDefinitionVM;
						}
						refRequestedPropertyDefinition.AddReference(strReferenceTag);
						return refRequestedPropertyDefinition;
					}

					// The path belonged to this property but resolved to nothing. Later properties
					// cannot own it, so the search stops and null is returned.
					if (bIsCurrentPathValid)
					{
						break;
					}
				}
			}

			return null;
		}

        public virtual List<IPropertiesViewImpactor> GetEditionImpactors()
		{
			List<IPropertiesViewImpactor> returnImpactors = new List<IPropertiesViewImpactor>();

			if (m_refPlayerPerspective.DesignLibrary != null && RuntimeInstanceId != null)
			{
				IDesignCompositeDefinitionInfos designInfo = m_refPlayerPerspective.DesignLibrary.GetCompositeDesignInfoProperties<IDesignCompositeDefinitionInfos>(this);
				if (designInfo != null)
				{
					IPropertiesViewImpactor refCompositeImpactor = designInfo.GetEditionImpactor();
					if (refCompositeImpactor != null)
					{
						returnImpactors.Add(refCompositeImpactor);
					}
				}

				foreach (var item in m_mapPartsDefinitions)
				{
					IPropertiesViewImpactor refPartImpactor = item.Value.GetEditionImpactor();
					if (refPartImpactor != null)
					{
						returnImpactors.Add(refPartImpactor);
					}
				}
			}

			return returnImpactors;
		}

		/// <summary>
		/// When there is no design info, "Is tapped" is the preferred name. If no trigger has that
		/// name, the first trigger is used, and null comes back when Triggers is empty.
		/// </summary>
		public virtual DesignTriggerDefinitionVM GetDefaultTrigger()
		{
			string strDefaultNewTriggerName = "Is tapped";

			IDesignCompositeDefinitionInfos designInfo = m_refPlayerPerspective.DesignLibrary != null ? m_refPlayerPerspective.DesignLibrary.GetCompositeDesignInfoProperties<IDesignCompositeDefinitionInfos>(this) : null;
			if (designInfo != null)
			{
				strDefaultNewTriggerName = designInfo.GetDefaultNewTriggerName();
			}

			DesignTriggerDefinitionVM refDefaultTrigger = this.Triggers.Where(item => item.Name == strDefaultNewTriggerName).FirstOrDefault();
			if (refDefaultTrigger == null)
			{
				refDefaultTrigger = this.Triggers.FirstOrDefault();
			}
			return refDefaultTrigger;
		}

		public IFWPropertyInfo GetWrapperPropertyInfos(PartEnumType ePartType, string strPropertyName)
		{
			if (this.m_mapPartToWrapperProperties.ContainsKey(ePartType))
			{
				List<IFWPropertyInfo> lstProperties = this.m_mapPartToWrapperProperties[ePartType];
				return lstProperties.Where(item => item.Name == strPropertyName).FirstOrDefault();
			}
			return null;
		}

		public IFWEventInfo GetWrapperEventInfos(PartEnumType ePartType, string strEventName)
		{
			if (this.m_mapPartToWrapperProperties.ContainsKey(ePartType))
			{
				List<IFWEventInfo> lstProperties = this.m_mapPartToWrapperEvents[ePartType];
				return lstProperties.Where(item => item.Name == strEventName).FirstOrDefault();
			}

			return null;
		}

		public IFWMethodInfo GetWrapperMethodInfos(PartEnumType ePartType, string strMethodName)
		{
			if (this.m_mapPartToWrapperProperties.ContainsKey(ePartType))
			{
				List<IFWMethodInfo> lstProperties = this.m_mapPartToWrapperMethods[ePartType];
				return lstProperties.Where(item => item.Name == strMethodName).FirstOrDefault();
			}
			return null;
		}

		public List<KeyValuePair<string, string>> GetUnderlyingModelProperties(string strFamily = null)
		{
			var returnValue = new List<KeyValuePair<string, string>>();

			// A null family lists every part, as pairs of part name and property name.
			if (strFamily == null)
			{
				foreach (var item in this.m_mapPartToWrapperProperties)
				{
					foreach (var item2 in item.Value)
					{
						returnValue.Add(new KeyValuePair<string, string>(item.Key.ToString(), item2.Name));
					}
				}
			}
			else
			{
				// Enum.Parse is case-sensitive and throws for a family that names no PartEnumType.
				PartEnumType ePartType = (PartEnumType)Enum.Parse(typeof(PartEnumType), strFamily);
				if (this.m_mapPartToWrapperProperties.ContainsKey(ePartType))
				{
					foreach (var item2 in this.m_mapPartToWrapperProperties[ePartType])
					{
						returnValue.Add(new KeyValuePair<string, string>(ePartType.ToString(), item2.Name));
					}
				}
			}

			return returnValue;
		}

		#endregion

		#region IDisposable Members

		public override void Dispose()
		{
			// Setting RuntimeInstanceId to null first unbinds every wrapper handler and runs a
			// final consolidation. Only after that are the collections emptied and detached.
			this.RuntimeInstanceId = null;

			this.CleanUpCollections();

			this.VirtualProperties = null;
			this.VirtualTriggers = null;
			this.VirtualActions = null;

			this.Properties = null;
			this.Triggers = null;
			this.Actions = null;

			// ServicesLocator is cleared last, after every step that might still need it.
			this.ServicesLocator = null;

            base.Dispose();
        }

		#endregion
	}
}
