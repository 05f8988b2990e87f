using System;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections
{
    /// <summary>
    /// Adds added, removed and reset notifications for the underlying data, forwarded unchanged
    /// from the datasource to this provider's listeners.
    /// </summary>
    public abstract class IFWDataCollectionItemProviderVM 
        : IFWCollectionItemProviderVM
    {
        #region Events from Abstract Collection Provider

        // Raised when some data has been added to the datasource
        public event EventHandler<IFWDataAddedEventArgs> DataAdded;

        // Raise DataAdded event
        protected void RaiseDataAdded(IFWDataAddedEventArgs refEventArgs)
        {
            if (DataAdded != null)
            {
                DataAdded(this, refEventArgs);
            }
        }

        // Raised when some data has been removed from the datasource
        public event EventHandler<IFWDataRemovedEventArgs> DataRemoved;

        // Raise DataRemoved event
        protected void RaiseDataRemoved(IFWDataRemovedEventArgs refEventArgs)
        {
            if (DataRemoved != null)
            {
                DataRemoved(this, refEventArgs);
            }
        }

        // Raised when the data of the datasource has been reset
        public event EventHandler<IFWDataResetEventArgs> DataReset;

        // Raise DataReset event
        protected void RaiseDataReset(IFWDataResetEventArgs refEventArgs)
        {
            if (DataReset != null)
            {
                DataReset(this, refEventArgs);
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// These forwarders keep the original event args, so listeners see the datasource's data
        /// unchanged; the sending datasource is not passed on, the provider is reported as sender
        /// instead.
        /// </summary>
        protected void OnDataSourceDataAdded(
            IFWTreeViewModel refSource,
            IFWDataAddedEventArgs refArgs)
        {
            // Redirect the event that was raised
            // by the datasource to the listeners
            RaiseDataAdded(refArgs);
        }

        protected void OnDataSourceDataRemoved(
            IFWTreeViewModel refSource,
            IFWDataRemovedEventArgs refArgs)
        {
            // Redirect the event that was raised
            // by the datasource to the listeners
            RaiseDataRemoved(refArgs);
        }

        protected void OnDataSourceDataReset(
            IFWTreeViewModel refSource,
            IFWDataResetEventArgs refArgs)
        {
            // Redirect the event that was raised
            // by the datasource to the listeners
            RaiseDataReset(refArgs);
        }

        #endregion
    }
    
}
