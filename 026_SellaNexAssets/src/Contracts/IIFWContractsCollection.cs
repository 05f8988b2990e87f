/*
 * A contract whose content is an observable collection of other contracts.
 */
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Contracts
{
    [IFWViewModelInterface(Description = "IIFWContractsCollection", Version = 1)]
    public interface IIFWContractsCollection : IIFWContract
    {
        /// <summary>
        /// Items can themselves be collections, since they are contracts too.
        /// </summary>
        IFWObservableCollection<IIFWContract> Items { get; }
    }
}
