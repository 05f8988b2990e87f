using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace PresentationTree.Plugin.Composer.ViewModel.Events
{
    /// <summary>
    /// Delegate for the event PresentationTreeSelectionChanged in PresentationTreeVM.
    /// </summary>
    /// <param name="refSource">Source TreeViewModel that triggers the event.</param>
    /// <param name="e">PresentationTreeSelectionChangedEventArgs instance containing the event data.</param>
    public delegate void PresentationTreeSelectionChangedDelegate(IFWTreeViewModel refSource, PresentationTreeSelectionChangedEventArgs e);
}
