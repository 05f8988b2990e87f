using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using System.Collections.Generic;

namespace SellaNex.Assets.ExternalAssets.Export
{
    /// <summary>
    /// Service to provide sharing tool
    /// </summary>
    public interface IIFWExportInterfaceService : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// True when at least one exportable is available. Changes are signalled by
        /// AnyExportAvailableChanged.
        /// </summary>
        bool AnyExportAvailable { get; }

        event IFWPropertyChangedEventHandler<bool> AnyExportAvailableChanged;


        /// <summary>
        /// Register an export interface to the export service
        /// The variable codename \"SharingList\" need to be set in script 
        /// to synchro the list with a parent view model
        /// </summary>
        void RegisterSelectionList(IIFWExportSelectionList refSelection);

        /// <summary>
        /// Counterpart of RegisterSelectionList and should be called with the same instance.
        /// </summary>
        void UnregisterSelectionList(IIFWExportSelectionList refSelection);

        /// <summary>
        /// Adds the exportable to the registered selection lists.
        /// </summary>
        void AddToSelection(IIFWExportable refExportable);

        void RemoveFromSelection(IIFWExportable refExportable);

        /// <summary>
        /// Registers an exportable so it appears in GetExportableListeners. It must be undone with
        /// UnregisterExportableListener to stop it being listed.
        /// </summary>
        void RegisterExportableListener(IIFWExportable refExportable);

        void UnregisterExportableListener(IIFWExportable refExportable);

        /// <summary>
        /// get all elements registered in the service wich are implementing 
        /// export interfaces
        /// </summary>
        List<IIFWExportable> GetExportableListeners();
    }
}
