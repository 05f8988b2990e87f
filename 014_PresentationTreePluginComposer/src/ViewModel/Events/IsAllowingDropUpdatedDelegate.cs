using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace PresentationTree.Plugin.Composer.ViewModel.Events
{
    /// <summary>
    /// Delegate for the event IsAllowingDropUpdated in BaseNodeVM.
    /// </summary>
    /// <param name="refSource">Object that triggers the event.</param>
    /// <param name="e">IsAllowingDropUpdatedEventArgs instance containing the event data.</param>
    public delegate void IsAllowingDropUpdatedDelegate(IFWTreeViewModel refSource, IsAllowingDropUpdatedEventArgs e);
}
