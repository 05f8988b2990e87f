/*
 * Links two sets of registrants, selection lists and exportables, so that every registered
 * exportable is a source of every registered list, whichever side registers first. Selection
 * changes are forwarded to all lists, and AnyExportAvailableChanged is raised only when the count
 * of lists crosses between zero and one.
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.ExternalAssets.Export
{
    /// <summary>
    /// Keeps the registered selection lists (the sharing interfaces) and the exportables shown on screen.
    /// An export is available while at least one selection list is registered; exportables added to the
    /// selection go to every registered list, and registered exportables are linked as sources of the
    /// items they show.
    /// </summary>
    public class IFWExportInterfaceService : IIFWExportInterfaceService
    {
        /// <summary>
        /// Duplicates and nulls are kept out by the Register methods.
        /// </summary>
        private readonly List<IIFWExportSelectionList> m_lstSelectionLists = new List<IIFWExportSelectionList>();
        private readonly List<IIFWExportable> m_lstExportableListeners = new List<IIFWExportable>();

        public IIFWServicesLocator ServicesLocator { get; set; }

        public bool AnyExportAvailable
        {
            // Turns true with the first registered list and false after the last one is removed.
            get { return m_lstSelectionLists.Count > 0; }
        }

        public event IFWPropertyChangedEventHandler<bool> AnyExportAvailableChanged;

        public void RegisterSelectionList(IIFWExportSelectionList refSelection)
        {
            // A repeat registration returns before the old value is read, so it raises no event
            // and links no sources twice.
            if (refSelection == null || m_lstSelectionLists.Contains(refSelection))
                return;
            bool bOldValue = AnyExportAvailable;
            m_lstSelectionLists.Add(refSelection);
            // A late list gets every exportable already registered.
            foreach (IIFWExportable refExportable in m_lstExportableListeners.ToList())
                refSelection.RegisterSource(refExportable);
            NotifyAnyExportAvailableChanged(bOldValue);
        }

        public void UnregisterSelectionList(IIFWExportSelectionList refSelection)
        {
            bool bOldValue = AnyExportAvailable;
            // Remove returns false for a list that was never registered, and then no event is
            // raised.
            if (m_lstSelectionLists.Remove(refSelection))
                NotifyAnyExportAvailableChanged(bOldValue);
        }

        public void AddToSelection(IIFWExportable refExportable)
        {
            // Iterates over a copy, so a list that registers or unregisters from inside the call
            // does not break the loop; with no lists this does nothing.
            foreach (IIFWExportSelectionList refSelection in m_lstSelectionLists.ToList())
                refSelection.AddToSelection(refExportable);
        }

        public void RemoveFromSelection(IIFWExportable refExportable)
        {
            foreach (IIFWExportSelectionList refSelection in m_lstSelectionLists.ToList())
                refSelection.RemoveFromSelection(refExportable);
        }

        public void RegisterExportableListener(IIFWExportable refExportable)
        {
            if (refExportable == null || m_lstExportableListeners.Contains(refExportable))
                return;
            m_lstExportableListeners.Add(refExportable);
            // Links the new exportable to every list already present, the counterpart of the loop
            // in RegisterSelectionList.
            foreach (IIFWExportSelectionList refSelection in m_lstSelectionLists.ToList())
                refSelection.RegisterSource(refExportable);
        }

        public void UnregisterExportableListener(IIFWExportable refExportable)
        {
            // An unknown exportable returns here, so lists are asked to drop only sources they
            // were given.
            if (!m_lstExportableListeners.Remove(refExportable))
                return;
            foreach (IIFWExportSelectionList refSelection in m_lstSelectionLists.ToList())
                refSelection.UnregisterSource(refExportable);
        }

        public List<IIFWExportable> GetExportableListeners()
        {
            // Returns a copy, so callers cannot change the registered set.
            return m_lstExportableListeners.ToList();
        }

        private void NotifyAnyExportAvailableChanged(bool bOldValue)
        {
            bool bNewValue = AnyExportAvailable;
            // Registering a second list keeps the value true, so no event follows.
            if (bOldValue != bNewValue && AnyExportAvailableChanged != null)
                AnyExportAvailableChanged(this, new IFWPropertyChangedEventArgs<bool>(bOldValue, bNewValue));
        }
    }
}
