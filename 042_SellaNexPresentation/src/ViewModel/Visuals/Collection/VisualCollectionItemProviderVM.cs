/*
 * Mirrors a VisualCollectionItemProviderModel into a Visual view model for this item provider.
 * Attaching a model subscribes to its PropertyChanged event and rebuilds Visual from the model's
 * Visual. An AssetModel becomes a new AssetVM and a CollectionModel becomes a new CollectionVM,
 * each given this provider's ServicesLocator and Context. Context is the IContextProvider value
 * and must be set before the model so the first Visual receives it. Dispose detaches the model
 * before base disposal.
 */
using System.ComponentModel;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.ViewModel.Visuals.Collection
{
    /// <summary>
    /// Provides specified Visual by cloning it
    /// </summary>
    public class VisualCollectionItemProviderVM : Assets.Collections.IFWVisualCollectionItemProviderVM, IContextProvider
    {
        #region Construction/Destruction

        /// <summary>
        /// Constructor
        /// </summary>
        public VisualCollectionItemProviderVM() { }

        /// <summary>
        /// Constuctor with parameters
        /// </summary>
        /// <param name="refServicesLocator"></param>
        public VisualCollectionItemProviderVM(IIFWServicesLocator refServicesLocator)
            : this()
        {
            // This constructor leaves Context null, so any Visual built afterwards gets a null
            // context unless Context is set before Model.
            ServicesLocator = refServicesLocator;
        }

        #endregion

        #region Model integration

        /// <summary>
        /// Assign through Model so the PropertyChanged handler is moved to the new model and Visual
        /// is rebuilt.
        /// </summary>
        protected VisualCollectionItemProviderModel m_refModel;

        /// <summary>
        /// Model attached to VM
        /// </summary>
        public VisualCollectionItemProviderModel Model
        {
            get { return m_refModel; }
            set
            {
                VisualCollectionItemProviderModel refOldValue = m_refModel;

                // Reassigning the same model leaves the current Visual untouched.
                if (m_refModel != value)
                {
                    m_refModel = value;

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
        public event IFWPropertyChangedEventHandler<VisualCollectionItemProviderModel> ModelChanged;

        /// <summary>
        /// Raise ModelChanged event
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseModelChanged(VisualCollectionItemProviderModel refOldValue, VisualCollectionItemProviderModel refNewValue) { if (ModelChanged != null) ModelChanged(this, new IFWPropertyChangedEventArgs<VisualCollectionItemProviderModel>(refOldValue, refNewValue)); }

        #endregion Events

        #region Construction/Destruction

        /// <summary>
        /// The order matters: ServicesLocator and Context are stored first because setting Model
        /// builds the Visual view model immediately from both.
        /// </summary>
        public VisualCollectionItemProviderVM(IIFWServicesLocator refServicesLocator, object refContext, VisualCollectionItemProviderModel refModel)
        {
            ServicesLocator = refServicesLocator;

            Context = refContext;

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
            // Only the name Visual is acted upon; every other model property name falls to the
            // default branch and is ignored.
            SynchronizeVMFromModel(e.PropertyName);
        }

        #endregion Event handlers

        #region Helpers

        /// <summary>
        /// Detaching a model only unsubscribes; Visual keeps the view model built from the old
        /// model until a new model supplies a Visual.
        /// </summary>
        protected virtual void HandleModelChanged(VisualCollectionItemProviderModel refOldValue, VisualCollectionItemProviderModel refNewValue)
        {
            if (refOldValue != null)
            {
                // unregister from model property changed notification
                refOldValue.PropertyChanged -= OnModelPropertyChanged;
            }

            // Visual is synchronized explicitly after subscribing because the model raises no
            // notification for the value it already holds.
            if (refNewValue != null)
            {
                // register for model changed notification
                refNewValue.PropertyChanged += OnModelPropertyChanged;

                // synchronize properties
                SynchronizeVMFromModel("Visual");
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
            VisualCollectionItemProviderModel refModel = Model;
            // Without a model, nothing is rebuilt and Visual keeps its value.
            if (refModel == null) { return; }

            switch (strModelPropertyNameToSynchronize)
            {
                case "Visual":
                    {
                        // A new view model is created on each Visual notification, so reporting
                        // the same visual again still replaces Visual with a fresh instance.
                        ContainableVisualModel refModelVisual = refModel.Visual;
                        if (refModelVisual != null)
                        {
                            // The AssetModel check runs first, so a model that is both types
                            // becomes an AssetVM.
                            if (refModelVisual is AssetModel)
                            {
                                Visual = new AssetVM(ServicesLocator, Context, refModelVisual as AssetModel);
                            }
                            else if (refModelVisual is CollectionModel)
                            {
                                // A visual that is neither an AssetModel nor a CollectionModel
                                // matches no branch, so Visual keeps its previous value.
                                Visual = new CollectionVM(ServicesLocator, Context, refModelVisual as CollectionModel);
                            }
                        }
                        else
                        {
                            // Only a null model visual clears Visual.
                            Visual = null;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion Synchronization

        #region IContextProvider Members

        /// <summary>
        /// Assign through Context so HandleContextChanged runs and ContextChanged is raised.
        /// </summary>
        protected object m_refContext;

        public object Context
        {
            get
            {
                return m_refContext;
            }
            set
            {
                object refOldValue = m_refContext;

                // Setting the value already held raises no ContextChanged.
                if (m_refContext != value)
                {
                    m_refContext = value;

                    // The base handler does nothing, so a new Context reaches only Visual view
                    // models built afterwards, not the current one.
                    HandleContextChanged(refOldValue, m_refContext);

                    RaiseContextChanged(refOldValue, m_refContext);
                }
            }
        }

        /// <summary>
        /// ContextChanged event
        /// </summary>
        public event IFWPropertyChangedEventHandler<object> ContextChanged;

        /// <summary>
        /// Raise ContextChanged event
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseContextChanged(object refOldValue, object refNewValue) { if (ContextChanged != null) ContextChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue)); }

        /// <summary>
        /// Override point for reacting to a new context; this class leaves it empty.
        /// </summary>
        protected virtual void HandleContextChanged(object refOldValue, object refNewValue) { }

        #endregion

        #region Destruction

        public override void Dispose()
        {
            // Setting Model to null unsubscribes from the model's PropertyChanged before base
            // disposal; Visual and Context are left as they are.
            Model = null;

            base.Dispose();
        }

        #endregion Destruction
    }
}
