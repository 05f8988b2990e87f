namespace SellaNex.Presentation.ViewModel.Mapping
{
    using System;

    using Assets.Composites;

    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.Presentation.ViewModel.Services;

    /// <summary>
    /// The service to manage the Mappings between Models and ViewModels.
    /// </summary>
    public class ModelVMCompositeMappingService : IModelVMCompositeMappingService
    {
        #region MappingAdded
        /// <summary>
        /// Event raised when a new Mapping is added.
        /// </summary>
        public event EventHandler<SellaNex.Events.IFWGenericEventArgs<CompositeModel, IFWCompositeVM>> MappingAdded;

        /// <summary>
        /// Raised when a new mapping has been added.
        /// </summary>
        /// <param name="refFirstArgument">the Model</param>
        /// <param name="refSecondArgument">the VMComposite</param>
        protected void RaiseMappingAdded(CompositeModel refFirstArgument, IFWCompositeVM refSecondArgument)
        {
            // General subscribers are notified before the per-model listeners.
            if (this.MappingAdded != null)
            {
                this.MappingAdded(
                    this,
                    new SellaNex.Events.IFWGenericEventArgs<CompositeModel, IFWCompositeVM>(refFirstArgument, refSecondArgument));
            }

            // Per-model listeners are looked up with the same key as the mapping, so only
            // listeners registered for this exact model are called.
            if (this.m_mapModelToMappingListeners.ContainsKey(refFirstArgument))
            {
                m_mapModelToMappingListeners[refFirstArgument](refFirstArgument, refSecondArgument, MappingAction.eViewModelAttached);
            }
        }
        #endregion

        #region MappingRemoved
        /// <summary>
        /// Event raised when a Mapping is removed.
        /// </summary>
        public event EventHandler<SellaNex.Events.IFWGenericEventArgs<CompositeModel, IFWCompositeVM>> MappingRemoved;

        /// <summary>
        /// Raised when a mapping has been removed.
        /// </summary>
        /// <param name="refFirstArgument">the Model</param>
        /// <param name="refSecondArgument">the VMComposite</param>
        protected void RaiseMappingRemoved(CompositeModel refFirstArgument, IFWCompositeVM refSecondArgument)
        {
            // Raised before the entry leaves the dictionary, so handlers can still look up the
            // view model being removed.
            if (this.MappingRemoved != null)
            {
                this.MappingRemoved(
                    this,
                    new SellaNex.Events.IFWGenericEventArgs<CompositeModel, IFWCompositeVM>(refFirstArgument, refSecondArgument));
            }

            if (this.m_mapModelToMappingListeners.ContainsKey(refFirstArgument))
            {
                m_mapModelToMappingListeners[refFirstArgument](refFirstArgument, refSecondArgument, MappingAction.eViewModelDetached);
            }
        }
        #endregion

        #region m_dicModelVMCompositeMapping
        /// <summary>
        /// Keys are compared with the CompositeModel's own equality; one view model per model,
        /// later writes overwrite.
        /// </summary>
        protected System.Collections.Generic.Dictionary<CompositeModel, IFWCompositeVM> m_dicModelVMCompositeMapping = new System.Collections.Generic.Dictionary<CompositeModel, IFWCompositeVM>();
        #endregion

        #region m_mapModelToMappingListeners
        /// <summary>
        /// Each model holds one multicast delegate combining all its listeners.
        /// </summary>
        protected System.Collections.Generic.Dictionary<CompositeModel, MappingListenerDelegate> m_mapModelToMappingListeners = new System.Collections.Generic.Dictionary<CompositeModel, MappingListenerDelegate>();
        #endregion

        #region IModelVMCompositeMappingService
        /// <summary>
        /// Registers a Model To ViewModel Mapping.
        /// </summary>
        /// <param name="refCompositeModel">The Model.</param>
        /// <param name="refCompositeVM">The ViewModel.</param> 
        public void AddMapping(CompositeModel refCompositeModel, IFWCompositeVM refCompositeVM)
        {
            // The indexer overwrites any existing entry instead of throwing, so a duplicate add
            // replaces the view model and raises MappingAdded again.
            m_dicModelVMCompositeMapping[refCompositeModel] = refCompositeVM;
            this.RaiseMappingAdded(refCompositeModel, refCompositeVM);
        }

        /// <summary>
        /// Removes a Model To ViewModel Mapping.
        /// </summary>
        /// <param name="refCompositeModel">The Model.</param>
        /// <param name="refCompositeVM">The ViewModel.</param>
        /// <returns>True if it has been successfully removed.</returns>
        public bool RemoveMapping(CompositeModel refCompositeModel, IFWCompositeVM refCompositeVM)
        {
            // Removal happens only if the stored view model is the same one passed in; a stale
            // view model leaves the current mapping intact.
            if (m_dicModelVMCompositeMapping.ContainsKey(refCompositeModel))
            {
                IFWCompositeVM refCurrentCompositeVM = m_dicModelVMCompositeMapping[refCompositeModel];
                if (refCurrentCompositeVM == refCompositeVM)
                {
                    // The event is raised before removal so handlers still see the mapping.
                    this.RaiseMappingRemoved(refCompositeModel, refCurrentCompositeVM);
                    m_dicModelVMCompositeMapping.Remove(refCompositeModel);
                    return true;
                }
            }

            return false;
        }

        public void AddMasterRootVisual(VisualModel refMasterRootVisual)
        {
            // Void
        }

        public bool RemoveMasterRootVisual(VisualModel refMasterRootVisual)
        {
            return true;
        }

        /// <summary>
        /// Gets a ViewModel from a Model.
        /// </summary>
        /// <param name="refCompositeModel">The Model.</param>
        /// <returns>The ViewModel.</returns>
        public IFWCompositeVM GetCompositeVM(CompositeModel refCompositeModel)
        {
            // Unmapped models give null rather than an exception.
            if (!m_dicModelVMCompositeMapping.ContainsKey(refCompositeModel))
            {
                return null;
            }

            return m_dicModelVMCompositeMapping[refCompositeModel];
        }

        /// <summary>
        /// Registers a Mapping Listener.
        /// </summary>
        /// <param name="refCompositeModel">the Model</param>
        /// <param name="dlgMappingListener">the Delegate</param>
        public void RegisterMappingListener(CompositeModel refCompositeModel, MappingListenerDelegate dlgMappingListener)
        {
            // The first listener creates the entry; later listeners are combined into the existing
            // multicast delegate.
            if (!this.m_mapModelToMappingListeners.ContainsKey(refCompositeModel))
            {
                this.m_mapModelToMappingListeners[refCompositeModel] = dlgMappingListener;
            }
            else
            {
                this.m_mapModelToMappingListeners[refCompositeModel] += dlgMappingListener;
            }
        }

        /// <summary>
        /// Unregisters a Mapping Listener.
        /// </summary>
        /// <param name="refCompositeModel">the Model</param>
        /// <param name="dlgMappingListener">the Delegate</param>
        public void UnregisterMappingListener(CompositeModel refCompositeModel, MappingListenerDelegate dlgMappingListener)
        {
            if (this.m_mapModelToMappingListeners.ContainsKey(refCompositeModel))
            {
                var dlgMainDelegate = this.m_mapModelToMappingListeners[refCompositeModel];
                dlgMainDelegate -= dlgMappingListener;
                // Removing the last listener yields null, and the entry is dropped so RaiseMapping
                // calls skip the model.
                if (dlgMainDelegate == null || dlgMainDelegate.GetInvocationList().Length == 0)
                {
                    this.m_mapModelToMappingListeners.Remove(refCompositeModel);
                }
                else
                {
                    // Delegates are immutable, so the reduced delegate must be written back.
                    this.m_mapModelToMappingListeners[refCompositeModel] = dlgMainDelegate;
                }
            }
        }
        #endregion

        #region IIFWService
        /// <summary>
        /// After Dispose the mapping dictionary is null and any further add, remove or lookup
        /// throws; listener entries and event subscribers are kept.
        /// </summary>
        public void Dispose()
        {
            m_dicModelVMCompositeMapping.Clear();
            m_dicModelVMCompositeMapping = null;
        }
        #endregion
    }
}
