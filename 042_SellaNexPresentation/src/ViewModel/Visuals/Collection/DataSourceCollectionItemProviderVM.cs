/*
 * Mirrors a DataSourceCollectionItemProviderModel into this item provider. When a model is
 * attached, the view model subscribes to its PropertyChanged event and copies DataSource, wrapped
 * in a new ResolvableVM, and Master into its own properties. When Master is a
 * VisualPropertyValueModel, its Composite is registered with ModelVMCompositeMappingServiceHelper
 * as a master root visual, and its CompositeChanged event keeps that registration current. Each
 * change of Master or of its composite first raises a data reset. Every asset the base class
 * prepares for a domain component gets the current master applied through MasterHelper.
 */
using System.ComponentModel;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.ViewModel.Visuals.Contract;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.Assets.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Mapping;
using SellaNex.Presentation.ViewModel.Master;
using SellaNex.Assets.Assets;
using SellaNex.Assets.DomainComponents;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.ViewModel.Visuals.Collection
{
    /// <summary>
    /// Provides ListBoxItems from a Contract
    /// </summary>
    public class DataSourceCollectionItemProviderVM : Assets.Collections.IFWDataSourceCollectionItemProviderVM
    {
        #region Construction/Destruction

        /// <summary>
        /// Default constructor
        /// </summary>
        public DataSourceCollectionItemProviderVM() { }

        /// <summary>
        /// ServicesLocator must be set before a model or master is attached, because ResolvableVM
        /// creation and the root visual registration both pass it on.
        /// </summary>
        public DataSourceCollectionItemProviderVM(IIFWServicesLocator refServicesLocator)
            : this()
        {
            ServicesLocator = refServicesLocator;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assign through Master rather than this field, otherwise HandleMasterChanged is skipped
        /// and the CompositeChanged subscription and root visual registration fall out of step with
        /// the stored value.
        /// </summary>
        protected PropertyValueModel m_refMaster;

        /// <summary>
        /// Visual providing a new Visual collection
        /// </summary>
        public PropertyValueModel Master
        {
            get { return m_refMaster; }
            set
            {
                PropertyValueModel refOldValue = m_refMaster;

                // Assigning the value already held does nothing, so no reset, registration or
                // event happens.
                if (m_refMaster != value)
                {
                    m_refMaster = value;

                    // Registration and the data reset are done before PropertyChanged and
                    // MasterChanged fire, so listeners already see the provider in its new state.
                    HandleMasterChanged(refOldValue, m_refMaster);

                    /// PropertyChanged notification
                    NotifyPropertyChanged("Master");
                    /// Event notification
                    RaiseMasterChanged(refOldValue, m_refMaster);
                }
            }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// MasterChanged event
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyValueModel> MasterChanged;

        /// <summary>
        /// Raise MasterChanged event
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseMasterChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue) { if (MasterChanged != null) MasterChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue)); }

        #endregion Events

        #region Event handlers

        /// <summary>
        /// Master composite is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnMasterCompositeChanged(object sender, IFWPropertyChangedEventArgs<VisualModel> args)
        {
            // The reset comes before the registration swap, so listeners drop their items before
            // the old composite is removed as a master root visual.
            this.RaiseDataReset(new IFWDataResetEventArgs(this));

            if (args.OldValue != null)
            {
                // Either value may be null, for example when a composite is first set or is
                // cleared, and each side is handled independently.
                ModelVMCompositeMappingServiceHelper.RemoveMasterRootVisual(ServicesLocator, args.OldValue);
            }

            if (args.NewValue != null)
            {
                ModelVMCompositeMappingServiceHelper.AddMasterRootVisual(ServicesLocator, args.NewValue);
            }
        }

        #endregion Event handlers

        #region Helpers

        /// <summary>
        /// Only a VisualPropertyValueModel gets a root visual registration and a CompositeChanged
        /// subscription; any other PropertyValueModel, or null, only causes the data reset.
        /// </summary>
        protected virtual void HandleMasterChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            this.RaiseDataReset(new IFWDataResetEventArgs(this));

            if (refOldValue != null)
            {
                // unregister from all relative events
                if (refOldValue is VisualPropertyValueModel)
                {
                    // The old composite is unregistered and the handler detached, so a later
                    // composite swap on a dropped master no longer reaches this provider.
                    if ((refOldValue as VisualPropertyValueModel).Composite != null)
                    {
                        ModelVMCompositeMappingServiceHelper.RemoveMasterRootVisual(ServicesLocator, (refOldValue as VisualPropertyValueModel).Composite);
                    }

                    (refOldValue as VisualPropertyValueModel).CompositeChanged -= OnMasterCompositeChanged;
                }
            }

            // A new master whose Composite is still null only gets the subscription;
            // OnMasterCompositeChanged registers the composite once it is set.
            if (refNewValue != null)
            {
                // register to all relative events
                if (refNewValue is VisualPropertyValueModel)
                {
                    if ((refNewValue as VisualPropertyValueModel).Composite != null)
                    {
                        ModelVMCompositeMappingServiceHelper.AddMasterRootVisual(ServicesLocator, (refNewValue as VisualPropertyValueModel).Composite);
                    }

                    (refNewValue as VisualPropertyValueModel).CompositeChanged += OnMasterCompositeChanged;
                }
            }
        }

        /// <summary>
        /// Prepare asset for a specified domain component VM
        /// </summary>
        /// <param name="refDomainComponent"></param>
        /// <returns></returns>
        protected override IFWAssetVM PrepareAssetForDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            // The base class builds the asset; this override only adds the master to it.
            IFWAssetVM refAsset = base.PrepareAssetForDomainComponent(refDomainComponent);

            // With no master, the asset is returned exactly as the base class built it.
            if (Master != null)
            {
                MasterHelper.SetMasterToAssetFromMasterModel(refAsset, Master);
            }

            return refAsset;
        }

        #endregion Helpers

        #region Destruction

        /// <summary>
        /// Dispose VM
        /// </summary>
        public override void Dispose()
        {
            // Clearing Model first runs HandleModelChanged, which clears Master and DataSource and
            // detaches the model handler; the following Master = null therefore only acts when a
            // master was set with no model attached.
            this.Model = null;

            this.Master = null;

            base.Dispose();
        }

        #endregion Destruction

        #region Model integration

        /// <summary>
        /// Assign through Model so HandleModelChanged attaches or detaches the PropertyChanged
        /// handler and resynchronizes the provider.
        /// </summary>
        protected DataSourceCollectionItemProviderModel m_refModel;

        /// <summary>
        /// Model attached to VM
        /// </summary>
        public DataSourceCollectionItemProviderModel Model
        {
            get { return m_refModel; }
            set
            {
                DataSourceCollectionItemProviderModel refOldValue = m_refModel;

                // Reassigning the same model does not resubscribe or resynchronize.
                if (m_refModel != value)
                {
                    m_refModel = value;

                    // Synchronization from the new model finishes before ModelChanged is raised,
                    // so handlers see DataSource, Resolvable and Master already updated.
                    HandleModelChanged(refOldValue, m_refModel);

                    /// PropertyChanged notification
                    NotifyPropertyChanged("Model");
                    /// Event notification
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        #endregion Model integration

        #region Events

        /// <summary>
        /// ModelChanged event
        /// </summary>
        public event IFWPropertyChangedEventHandler<DataSourceCollectionItemProviderModel> ModelChanged;

        /// <summary>
        /// Raise ModelChanged event
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseModelChanged(DataSourceCollectionItemProviderModel refOldValue, DataSourceCollectionItemProviderModel refNewValue) { if (ModelChanged != null) ModelChanged(this, new IFWPropertyChangedEventArgs<DataSourceCollectionItemProviderModel>(refOldValue, refNewValue)); }

        #endregion Events

        #region Construction/Destruction

        /// <summary>
        /// ServicesLocator is assigned before Model because attaching the model synchronizes at
        /// once, and that builds a ResolvableVM and may register a master root visual with the
        /// locator.
        /// </summary>
        public DataSourceCollectionItemProviderVM(IIFWServicesLocator refServicesLocator, DataSourceCollectionItemProviderModel refModel)
        {
            ServicesLocator = refServicesLocator;

            Model = refModel;
        }

        #endregion Construction/Destruction

        #region Event handlers

        /// <summary>
        /// Any property changed notification received from model is redirected to handler to synchronize VM by considering same notification sender
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the names DataSource and Master lead to any work; notifications for every other
            // property are ignored by SynchronizeVMFromModel.
            SynchronizeVMFromModel(e.PropertyName);
        }

        #endregion Event handlers

        #region Helpers

        /// <summary>
        /// The old model's values are cleared before its handler is detached, so swapping from
        /// model A to model B unregisters A's master composite before B's is registered.
        /// </summary>
        protected virtual void HandleModelChanged(DataSourceCollectionItemProviderModel refOldValue, DataSourceCollectionItemProviderModel refNewValue)
        {
            if (refOldValue != null)
            {
                // clear properties
                Master = null;
                DataSource = null;

                // unregister from model property changed notification
                refOldValue.PropertyChanged -= OnModelPropertyChanged;
            }

            // The handler is attached before the first synchronization, and both DataSource and
            // Master are copied explicitly because the model raises no events for values it
            // already holds.
            if (refNewValue != null)
            {
                // register for model changed notification
                refNewValue.PropertyChanged += OnModelPropertyChanged;

                // synchronize properties
                SynchronizeVMFromModel("DataSource");

                SynchronizeVMFromModel("Master");
            }
        }

        #endregion Helpers

        #region Synchronization

        /// <summary>
        /// Synchronize VM from Model by considering Model's property changed
        /// </summary>
        /// <param name="strModelPropertyNameToSynchronize"></param>
        public void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            DataSourceCollectionItemProviderModel refModel = Model;
            // Without a model, calls, including those made directly by other code, change nothing.
            if (refModel == null) { return; }

            switch (strModelPropertyNameToSynchronize)
            {
                case "DataSource":
                    {
                        ContractModel refDataSource = refModel.DataSource;
                        if (refDataSource != null)
                        {
                            // A new ResolvableVM is built on every DataSource notification, even
                            // if the contract instance is the same one as before.
                            Resolvable = new ResolvableVM(ServicesLocator, refDataSource);
                        }
                        else
                        {
                            Resolvable = null;
                        }
                    }
                    break;
                case "Master":
                    {
                        // The Master setter performs the registration work, and does nothing when
                        // the model reports the master it already has.
                        Master = refModel.Master;
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion Synchronization
    }
}
