#region using

using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

#endregion

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Design-time view model for a data feed that fills a collection. It always holds one
    /// data-source property, created in the constructor, and it passes context changes on to the
    /// visual that owns the feed.
    /// </summary>
    public class DesignCollectionDataSourceVM : IFWViewModel, ISelectableObject, IPropertiesProvider
    {
        #region Variables

        /// <summary>Backing field for the Name property</summary>
        protected string m_refName;

        /// <summary>Backing field for the OwnerModel property</summary>
        protected CollectionModel m_refOwnerModel;

        /// <summary>Backing field for the Model property</summary>
        protected DataSourceCollectionItemProviderModel m_refModel;

        /// <summary>Backing field for the DataSourcePropertyDefinition property</summary>
        protected DesignDataSourcePropertyDefinitionVM m_refDataSourcePropertyDefinition;

        /// <summary>Backing field for the DataSourceProperty property</summary>
        protected DesignDataSourcePropertyVM m_refDataSourceProperty;

        /// <summary>Backing field for the Properties property</summary>
        protected IFWObservableCollection<DesignPropertyVM> m_refProperties;

        /// <summary>Backing field for the IsSelected property</summary>
        protected bool m_refIsSelected;

        #endregion

        #region Properties

        /// <summary>Gets or sets the name</summary>
        public string Name
        {
            get { return m_refName; }
            set
            {
                string refOldValue = m_refName;
                // The value is only assigned, and events only raised, when it differs from the
                // current one. Setting the same value again does nothing.
                if (m_refName != value)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }

        /// <summary>Gets or sets the owner model</summary>
        public CollectionModel OwnerModel
        {
            get { return m_refOwnerModel; }
            set
            {
                CollectionModel refOldValue = m_refOwnerModel;
                // The handler runs before the change notifications, so subscribers see any work it
                // does. The old value is kept for the event arguments.
                if (m_refOwnerModel != value)
                {
                    m_refOwnerModel = value;
                    HandleOwnerModelChanged(refOldValue, m_refOwnerModel);
                    NotifyPropertyChanged("OwnerModel");
                    RaiseOwnerModelChanged(refOldValue, m_refOwnerModel);
                }
            }
        }

        /// <summary>Gets or sets the model</summary>
        public DataSourceCollectionItemProviderModel Model
        {
            get { return m_refModel; }
            set
            {
                DataSourceCollectionItemProviderModel refOldValue = m_refModel;
                // Same order as the other setters: handler, then NotifyPropertyChanged, then the
                // typed event with old and new values.
                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        /// <summary>Gets or sets the data source property definition</summary>
        public DesignDataSourcePropertyDefinitionVM DataSourcePropertyDefinition
        {
            get { return m_refDataSourcePropertyDefinition; }
            set
            {
                DesignDataSourcePropertyDefinitionVM refOldValue = m_refDataSourcePropertyDefinition;
                // The handler swaps the tagged reference before subscribers are told, so the new
                // definition is already referenced when they see it.
                if (m_refDataSourcePropertyDefinition != value)
                {
                    m_refDataSourcePropertyDefinition = value;
                    HandleDataSourcePropertyDefinitionChanged(refOldValue, m_refDataSourcePropertyDefinition);
                    NotifyPropertyChanged("DataSourcePropertyDefinition");
                    RaiseDataSourcePropertyDefinitionChanged(refOldValue, m_refDataSourcePropertyDefinition);
                }
            }
        }

        /// <summary>Gets or sets the data source property</summary>
        public DesignDataSourcePropertyVM DataSourceProperty
        {
            get { return m_refDataSourceProperty; }
            set
            {
                DesignDataSourcePropertyVM refOldValue = m_refDataSourceProperty;
                // As with the definition, the reference swap happens before any notification.
                if (m_refDataSourceProperty != value)
                {
                    m_refDataSourceProperty = value;
                    HandleDataSourcePropertyChanged(refOldValue, m_refDataSourceProperty);
                    NotifyPropertyChanged("DataSourceProperty");
                    RaiseDataSourcePropertyChanged(refOldValue, m_refDataSourceProperty);
                }
            }
        }

        /// <summary>Gets the properties</summary>
        public IFWObservableCollection<DesignPropertyVM> Properties
        {
            get { return m_refProperties; }
            protected set
            {
                IFWObservableCollection<DesignPropertyVM> refOldValue = m_refProperties;
                // The setter is protected, so only this class and derived classes can replace the
                // collection. It is set once in the constructor.
                if (m_refProperties != value)
                {
                    m_refProperties = value;
                    HandlePropertiesChanged(refOldValue, m_refProperties);
                    NotifyPropertyChanged("Properties");
                    RaisePropertiesChanged(refOldValue, m_refProperties);
                }
            }
        }

        /// <summary>Gets or sets whether the object is selected</summary>
        public bool IsSelected
        {
            get { return m_refIsSelected; }
            set
            {
                bool refOldValue = m_refIsSelected;
                // Selection changes flow through the handler and both notifications.
                // CanExecuteSelect depends on this value.
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        /// <summary>Gets the services locator</summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        /// <summary>Gets the icons set</summary>
        public IconsSetDefinition IconsSet
        {
            // Always null: this object has no icon set.
            get { return null; }
        }

        /// <summary>Gets the command that selects the current object</summary>
        public IFWDelegateCommand Select { get; protected set; }

        #endregion

        #region Events

        #region NameChanged

        /// <summary>Occurs when the Name property has changed</summary>
        public event IFWPropertyChangedEventHandler<string> NameChanged;

        /// <summary>Raises the NameChanged event</summary>
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            // With no subscribers the event is skipped and no argument object is allocated.
            if (NameChanged != null)
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        #endregion

        #region OwnerModelChanged

        /// <summary>Occurs when the OwnerModel property has changed</summary>
        public event IFWPropertyChangedEventHandler<CollectionModel> OwnerModelChanged;

        /// <summary>Raises the OwnerModelChanged event</summary>
        protected void RaiseOwnerModelChanged(CollectionModel refOldValue, CollectionModel refNewValue)
        {
            if (OwnerModelChanged != null)
                OwnerModelChanged(this, new IFWPropertyChangedEventArgs<CollectionModel>(refOldValue, refNewValue));
        }

        #endregion

        #region ModelChanged

        /// <summary>Occurs when the Model property has changed</summary>
        public event IFWPropertyChangedEventHandler<DataSourceCollectionItemProviderModel> ModelChanged;

        /// <summary>Raises the ModelChanged event</summary>
        protected void RaiseModelChanged(DataSourceCollectionItemProviderModel refOldValue, DataSourceCollectionItemProviderModel refNewValue)
        {
            if (ModelChanged != null)
                ModelChanged(this, new IFWPropertyChangedEventArgs<DataSourceCollectionItemProviderModel>(refOldValue, refNewValue));
        }

        #endregion

        #region DataSourcePropertyDefinitionChanged

        /// <summary>Occurs when the DataSourcePropertyDefinition property has changed</summary>
        public event IFWPropertyChangedEventHandler<DesignDataSourcePropertyDefinitionVM> DataSourcePropertyDefinitionChanged;

        /// <summary>Raises the DataSourcePropertyDefinitionChanged event</summary>
        protected void RaiseDataSourcePropertyDefinitionChanged(DesignDataSourcePropertyDefinitionVM refOldValue, DesignDataSourcePropertyDefinitionVM refNewValue)
        {
            if (DataSourcePropertyDefinitionChanged != null)
                DataSourcePropertyDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignDataSourcePropertyDefinitionVM>(refOldValue, refNewValue));
        }

        #endregion

        #region DataSourcePropertyChanged

        /// <summary>Occurs when the DataSourceProperty property has changed</summary>
        public event IFWPropertyChangedEventHandler<DesignDataSourcePropertyVM> DataSourcePropertyChanged;

        /// <summary>Raises the DataSourcePropertyChanged event</summary>
        protected void RaiseDataSourcePropertyChanged(DesignDataSourcePropertyVM refOldValue, DesignDataSourcePropertyVM refNewValue)
        {
            if (DataSourcePropertyChanged != null)
                DataSourcePropertyChanged(this, new IFWPropertyChangedEventArgs<DesignDataSourcePropertyVM>(refOldValue, refNewValue));
        }

        #endregion

        #region PropertiesChanged

        /// <summary>Occurs when the Properties property has changed</summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> PropertiesChanged;

        /// <summary>Raises the PropertiesChanged event</summary>
        protected void RaisePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (PropertiesChanged != null)
                PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyVM>>(refOldValue, refNewValue));
        }

        #endregion

        #region IsSelectedChanged

        /// <summary>Occurs when the IsSelected property has changed</summary>
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        /// <summary>Raises the IsSelectedChanged event</summary>
        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region ImpactorsChanged

        /// <summary>Occurs when Impactors must be updated</summary>
        public event EventHandler ImpactorsChanged;

        /// <summary>Raises the <see cref="ImpactorsChanged"/> event</summary>
        public void RaiseImpactorsChanged()
        {
            // This is public so that others can ask property views to reload the impactors. It
            // carries no data.
            if (ImpactorsChanged != null)
                ImpactorsChanged(this, new EventArgs());
        }

        #endregion

        #region ConsolidationInitiated

        /// <summary>Occurs when a consolidation has been initiated</summary>
        public event EventHandler ConsolidationInitiated;

        /// <summary>Raises the <see cref="ConsolidationInitiated"/> event</summary>
        public void RaiseConsolidationInitiated()
        {
            // Raised from outside the object to signal that a consolidation has started. It is
            // paired with ConsolidationPerformed.
            if (ConsolidationInitiated != null)
                ConsolidationInitiated(this, new EventArgs());
        }

        #endregion

        #region ConsolidationPerformed

        /// <summary>Occurs when a consolidation has been performed</summary>
        public event EventHandler ConsolidationPerformed;

        /// <summary>Raises the <see cref="ConsolidationPerformed"/> event</summary>
        public void RaiseConsolidationPerformed()
        {
            if (ConsolidationPerformed != null)
                ConsolidationPerformed(this, new EventArgs());
        }

        #endregion

        #region PropertiesStructureChanged

        /// <summary>Occurs when the global structure of the Properties has changed</summary>
        public event EventHandler PropertiesStructureChanged;

        /// <summary>Raises the <see cref="PropertiesStructureChanged"/> event</summary>
        public void RaisePropertiesStructureChanged()
        {
            // Signals that the set of properties changed as a whole, not just a single value.
            if (PropertiesStructureChanged != null)
                PropertiesStructureChanged(this, new EventArgs());
        }

        #endregion

        #region PropertiesSectionDescriptionChanged

        /// <summary>Occurs when the Desription of the specific PropertiesSection has changed</summary>
        public event EventHandler PropertiesSectionDescriptionChanged;

        /// <summary>Raises the <see cref="PropertiesSectionDescriptionChanged"/> event</summary>
        public void RaisePropertiesSectionDescriptionChanged()
        {
            if (PropertiesSectionDescriptionChanged != null)
                PropertiesSectionDescriptionChanged(this, new EventArgs());
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>The constructor</summary>
        public DesignCollectionDataSourceVM(IIFWServicesLocator refServicesLocator, CollectionModel refOwnerModel, DataSourceCollectionItemProviderModel refModel)
        {
            // ServicesLocator must be assigned first, because the data-source property definition
            // below is built from it.
            ServicesLocator = refServicesLocator;
            // The OwnerModel and Model setters run virtual handlers and raise events. An override
            // that runs here sees Properties and the data-source members still null.
            OwnerModel = refOwnerModel;
            Model = refModel;

            Name = "Data Feed";
            Select = new IFWDelegateCommand(ExecuteSelect, CanExecuteSelect);

            // Properties must exist before the mandatory data-source property is added to it.
            Properties = new IFWObservableCollection<DesignPropertyVM>();

            // Create the Data Source Property (mandatory)
            DataSourcePropertyDefinition = new DesignDataSourcePropertyDefinitionVM(ServicesLocator);
            // This property is built against this instance as its provider, so it must be created
            // after Properties exists. Properties has to be ready before GetProperty can find the
            // property by name.
            DataSourceProperty = DataSourcePropertyDefinition.CreateDesignProperty(this) as DesignDataSourcePropertyVM;
            Properties.Add(DataSourceProperty);
        }

        #endregion

        #region Commands

        /// <summary>Select the current object</summary>
        /// <param name="objParam">Must be the current collection design vm</param>
        public void ExecuteSelect(object objParam)
        {
            // The selection service is resolved on each call rather than kept, so the current
            // registration is used.
            ISelectionService objSelectionService = ServicesLocator.Resolve<ISelectionService>();
            objSelectionService.Select(this, true);
        }

        /// <summary>Check if the Select() command can be executed</summary>
        /// <param name="objParam">Parameter 1</param>
        public bool CanExecuteSelect(object objParam)
        {
            // Select is only enabled while the object is not already selected.
            return !IsSelected;
        }

        #endregion

        #region HandlePropertyChanged method

        #region OwnerModel

        /// <summary>Performs additional process when the OwnerModel property has changed</summary>
        protected virtual void HandleOwnerModelChanged(CollectionModel refOldValue, CollectionModel refNewValue)
        {
        }

        #endregion

        #region Model

        /// <summary>Performs additional process when the Model property has changed</summary>
        protected virtual void HandleModelChanged(DataSourceCollectionItemProviderModel refOldValue, DataSourceCollectionItemProviderModel refNewValue)
        {
        }

        #endregion

        #region DataSourcePropertyDefinition

        /// <summary>Performs additional process when the DataSourcePropertyDefinition property has changed</summary>
        protected virtual void HandleDataSourcePropertyDefinitionChanged(DesignDataSourcePropertyDefinitionVM refOldValue, DesignDataSourcePropertyDefinitionVM refNewValue)
        {
            // References are counted per tag, so every AddReference with this tag is matched by a
            // RemoveReference when the value is replaced or cleared. The tag strings must stay the
            // same in both calls.
            if (refOldValue != null)
                refOldValue.RemoveReference("DCDS_HDSPDC");

            if (refNewValue != null)
                refNewValue.AddReference("DCDS_HDSPDC");
        }

        #endregion

        #region DataSourceProperty

        /// <summary>Performs additional process when the DataSourceProperty property has changed</summary>
        protected virtual void HandleDataSourcePropertyChanged(DesignDataSourcePropertyVM refOldValue, DesignDataSourcePropertyVM refNewValue)
        {
            // Same pairing as the definition handler, but with its own tag. Replacing the property
            // releases the old one before the new one is referenced.
            if (refOldValue != null)
                refOldValue.RemoveReference("DCDS_HDSPC");

            if (refNewValue != null)
                refNewValue.AddReference("DCDS_HDSPC");
        }

        #endregion

        #region Properties

        /// <summary>Performs additional process when the Properties property has changed</summary>
        protected virtual void HandlePropertiesChanged(
            IFWObservableCollection<DesignPropertyVM> refOldValue,
            IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
        }

        #endregion

        #region IsSelected

        /// <summary>Performs additional process when the IsSelected property has changed</summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #endregion

        #region IISelectableObject Members

        /// <summary>Gets the model</summary>
        /// <returns>The model</returns>
        public AbstractModel GetModel()
        {
            return Model;
        }

        /// <summary>Removes the selectable object from its owner</summary>
        /// <returns>Return the new object design that will be selected</returns>
        public ISelectableObject Delete(string strNewSelectionReferenceTag, bool isPopupAllowed = true)
        {
            // A disposed instance no longer has a usable owner, so nothing is removed and no new
            // selection is offered.
            if (!HasBeenDisposed)
            {
                // The caller's tag is passed through, so the owner design VM returned as the new
                // selection is held under that tag.
                DesignLocalCollectionVM objOwnerDesignVM = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(OwnerModel, strNewSelectionReferenceTag) as DesignLocalCollectionVM;
                // If the owner composite is missing or is not a local collection, the data source
                // stays in place and null is returned.
                if (objOwnerDesignVM != null)
                {
                    // After removal the owning collection becomes the object to select next.
                    objOwnerDesignVM.RemoveDataSource(this);
                    return objOwnerDesignVM;
                }
                else
                    return null;
            }
            return null;
        }

        #endregion

        #region IIPropertiesProvider Members

        /// <summary>Gets the wanted property</summary>
        /// <param name="strPropertyName">The property to match</param>
        /// <returns>The wanted property</returns>
        public DesignPropertyVM GetProperty(string strPropertyName)
        {
            // Matches on the definition name and returns the first match. The result is null when
            // no property has that name.
            return Properties.Where(item => item.Definition.Name == strPropertyName).FirstOrDefault();
        }

        /// <summary>Gets the property that match with the specified path</summary>
        /// <param name="strPropertyPath">The path of the property to find</param>
        /// <param name="strReferenceTag">The reference tag</param>
        /// <returns>The property that match</returns>
        public DesignPropertyVM GetPropertyForBindingPath(string strPropertyPath, string strReferenceTag)
        {
            // This member always throws; callers must not ask a collection data source for a
            // binding path.
            throw new Exception("Cannot bind on collection datasource !");
        }

        /// <summary>Gets the impactors</summary>
        /// <returns>The impactors. Null if no impactors</returns>
        public List<IPropertiesViewImpactor> GetImpactors()
        {
            // Null means there are no impactors for this object.
            return null;
        }

        /// <summary>Gets the description of this object for the Properties</summary>
        /// <returns>The description. Can be null if no desription for this object</returns>
        public PropertiesSectionDescription GetPropertiesSectionDescription()
        {
            // Null means this object has no properties section description.
            return null;
        }

        #endregion

        #region IIFWDisposable

        /// <summary>Releases the unmanaged resources and disposes the managed resources used by the IFWDisposableObject.</summary>
        public override void Dispose()
        {
            // Clearing these through the setters runs the change handlers and raises
            // OwnerModelChanged and ModelChanged before the base class disposes. Subscribers can
            // still react to that.
            OwnerModel = null;
            Model = null;
            DataSourceProperty = null;
            DataSourcePropertyDefinition = null;

            // Base disposal runs last, so the setters above still run on a live object.
            base.Dispose();
        }

        #endregion

        #region IIConsolidatableObject

        /// <summary>Allows to change the conetxt of the visual</summary>
        /// <param name="strSourceContextPath">The old context</param>
        /// <param name="strTargetContextPath">The new context</param>
        public void ChangeVisualContext(string strSourceContextPath, string strTargetContextPath)
        {
            // Refresh value if needed
            if (DataSourceProperty != null)
                DataSourceProperty.ChangeValueContext(strSourceContextPath, strTargetContextPath);

            // The owning visual can only be reached when the master is a visual property value
            // that has a composite. In every other case only the data-source property gets the new
            // context.
            if (Model != null && Model.Master != null && Model.Master is VisualPropertyValueModel
                && (Model.Master as VisualPropertyValueModel).Composite != null)
            {
                VisualModel objMasterVisualModel = (Model.Master as VisualPropertyValueModel).Composite;
                // The composite is fetched under this tag and released under the same tag after
                // use. Both strings must change together, or a reference is left behind.
                DesignLocalVisualVM objMasterVisualVM = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(objMasterVisualModel, "DCDD_CVC") as DesignLocalVisualVM;

                if (objMasterVisualVM != null)
                {
                    // The owning visual is told about the context change with the same source and
                    // target paths, so its own properties follow the same move.
                    objMasterVisualVM.ChangeVisualContext(strSourceContextPath, strTargetContextPath);
                    objMasterVisualVM.RemoveReference("DCDD_CVC");
                }
            }
        }

        #endregion
    }
}
