using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Requestors;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Collections.Contracts
{
    /// <summary>
    /// The assets found in a folder (the Source), kept in step with the files of the folder.
    /// </summary>
    [IFWContractDefinition(Name = "Directory")]
    [IFWComposer(DisplayedName = "Directory", IsBrowsable = true)]
    [IFWViewModelInterface(Description = "Contract for directories", Version = 1.0)]
    public interface IIFWDirectoryContract : IIFWDataContract, IIFWContractsCollection, IIFWRequestor
    {
        bool DirectoryExists { get; set; }

        event IFWPropertyChangedEventHandler<bool> DirectoryExistsChanged;
    }
}
