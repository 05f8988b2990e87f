/*
 * Event arguments for a bubbling tree event that carry an X and a Y value fixed when the arguments
 * are constructed.
 */
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;


namespace SellaNex.Assets.Medias.DomainComponents.Events
{
    public class IFWEmitParticleTreeEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// A single shared descriptor that every instance passes to its base, so handlers can
        /// recognise this event by it.
        /// </summary>
        public static IFWTreeEvent EMIT_PARTICLE = new IFWTreeEvent("EmitParticle", IFWRoutingMode.Bubbling);

        /// Event X base sur la création des particules
        [IFWComposerAttribute(
        Description = "EmitParticle dX",
        DisplayedName = "EmitParticle dX",
        Category = " ",
        IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public double dX { get; protected set; }

        /// Event Y base sur la création des particules
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(
        Description = "EmitParticle dY",
        DisplayedName = "EmitParticle dY",
        Category = " ",
        IsBrowsable = true)]
        public double dY { get; protected set; }

        /// <summary>
        /// After construction, only this class or a subclass can change dX and dY.
        /// </summary>
        public IFWEmitParticleTreeEventArgs(IFWTreeViewModel refSource, double ndX, double ndY) :
            base(EMIT_PARTICLE, refSource)
        {
            dX = ndX;
            dY = ndY;
        }
    }

}
