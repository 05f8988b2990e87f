using System.Collections.Generic;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Export
{
    /// <summary>
    /// Interface of list selection of sharing container
    /// </summary>
    public interface IIFWExportSelectionList : IIFWDataSourceContract, SellaNex.ServicesLocator.Interfaces.IIFWServicesClient
    {
        /// <summary>
        /// Wether items are split by type
        /// </summary>
        bool IsSplittedListByTypeEnabled { get; set; }
       
        /// <summary>
        /// Used by IIFWExportable implementations
        /// Return the type of the exported data and the data itself
        /// </summary>
        List<object> GetExportedData();

        /// <summary>
        /// Used by IIFWExportable implementations
        /// Register an export informations in the selection
        /// </summary>
        /// <param name="refExportable">IIFWExportable object</param>
        void AddToSelection(IIFWExportable refExportable);

        /// <summary>
        /// Add data to a selection list, data can be any object
        /// </summary>
        /// <param name="data">Data to add</param>
        void AddToSelection(object data);

        /// <summary>
        /// Used by IIFWExportable implementations
        /// Unregister an export informations in the selection
        /// </summary>
        /// <param name="refExportable">IIFWExportable object</param>
        void RemoveFromSelection(IIFWExportable refExportable);

        /// <summary>
        /// Remove data to a selection list
        /// </summary>
        /// <param name="data">Data to remove</param>
        void RemoveFromSelection(object data);

        /// <summary>
        /// Cancel all export requests
        /// </summary>
        void ClearSelection();

        /// <summary>
        /// Register a new source in the selection list
        /// </summary>
        /// <param name="refSource">Source to register to the selection</param>
        void RegisterSource(IIFWExportable refSource);

        /// <summary>
        /// Counterpart of RegisterSource for the same exportable.
        /// </summary>
        void UnregisterSource(IIFWExportable refSource);

        /// <summary>
        /// Describes the type of this selection list for reflection-based callers.
        /// </summary>
        IFWTypeDescriptor GetTypeDescriptor();
    }
}
