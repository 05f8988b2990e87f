using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Medias.DomainComponents.Events
{
    /// <summary>
    /// Deletegate pour l'event EmitParticleRequestedTreeEvent
    /// </summary>
    /// <param name="refSource">Source de l'event (l'asset Particle)</param>
    /// <param name="e">Arguments envoyés avec l'event</param>
    public delegate void EmitParticleTreeEventHandler(IFWTreeViewModel refSource, IFWEmitParticleTreeEventArgs e);
}
