using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Medias.DomainComponents.Events;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.ComponentModel;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// Contrat esposant le scratch card.
    /// </summary>
    [IFWViewModelInterface(Description = "Scratch card asset contract", Version = 1.0)]
    [IFWContractDefinition(Name = "ScratchCardContract")]
    public interface IIFWScratchCardContract : IIFWDataContract
    {
        /// <summary>
        /// Gets scratched ratio.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(IsBrowsable = true, Category = "Scratch card", DisplayedName = "Scratched percentage",
            Description = "Indicates the percentage of scratched surface compared to the whole card surface")]
        int ScratchedRatio { get; }

        /// <summary>
        /// Occurs when the scratched ratio is reseted.
        /// </summary>
        event IFWTreeEventHandler ResetScratchedRatioAsked;
        
        /// <summary>
        /// Occurs when the scratched ratio changed.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Event being raised when the scratched percentage changed")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        event ScratchedRatioChangedTreeEventHandler ScratchedRatioChanged;

        /// <summary>
        /// Updates the scratched ratio.
        /// </summary>
        /// <param name="nScratchedRatio">The new scratched ratio.</param>
        void UpdateScratchedRatio(int nScratchedRatio);
        
        /// <summary>
        /// Re-initialize the scratched area.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Re-initialize the scratched area")]
        [IFWComposer(IsBrowsable = true, Family = " ", SubCategory = " ",Category = "Actions", DisplayedName = "ResetScratch", Description = "Re-initialize the scratched area")]
        void ResetScratch();
    }
}
