/*
 * Wraps a selection service's SelectionEventArgs in a tree event bound to PresentationTreeVM's
 * selection-changed event, so a selection change can be routed through the tree. Each receiving
 * node compares the old and new values with its own model to update IsSelected.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace PresentationTree.Plugin.Composer.ViewModel.Events
{
    public class PresentationTreeSelectionChangedEventArgs : IFWTreeEventArgs
    {
        public SelectionEventArgs SelectionEventArgs
        {
            get;
            set;
        }

        public PresentationTreeSelectionChangedEventArgs(IFWTreeViewModel refTreeViewModel, SelectionEventArgs refSelectionEventArgs)
            : base(PresentationTreeVM.PresentationTreeSelectionChangedEventTreeEvent, refTreeViewModel)
        {
            this.SelectionEventArgs = refSelectionEventArgs;
        }
    }
}
