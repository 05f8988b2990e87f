using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Medias.DomainComponents.Events
{
    /// <summary>
    /// Deletegate pour l'event ScratchedRatioChangedTreeEvent
    /// </summary>
    /// <param name="refSource">Source de l'event (l'asset ScratchCard)</param>
    /// <param name="e">Arguments envoyés avec l'event</param>
    public delegate void ScratchedRatioChangedTreeEventHandler(IFWTreeViewModel refSource, IFWScratchedRatioChangedTreeEventArgs e);
}
