/*
 * Carries the drop-permission flag for the IsAllowingDropUpdated tree event. The base constructor
 * ties every instance to that event, and receiving nodes copy the flag into IsAllowingDrop.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace PresentationTree.Plugin.Composer.ViewModel.Events
{
    public class IsAllowingDropUpdatedEventArgs : IFWTreeEventArgs
    {
        public bool IsAllowingDrop
        {
            get;
            set;
        }

        public IsAllowingDropUpdatedEventArgs(IFWTreeViewModel refTreeViewModel, bool bIsAllowingDrop)
            : base(PresentationTreeVM.IsAllowingDropUpdatedEventTreeEvent, refTreeViewModel)
        {
            this.IsAllowingDrop = bIsAllowingDrop;
        }
    }
}
