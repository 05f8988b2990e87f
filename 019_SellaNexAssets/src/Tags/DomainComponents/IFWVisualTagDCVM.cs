/*
 * Registers the VisualTag domain component with IIFWVisualTagContract as its default contract.
 * Composer browsing is off, and all behaviour comes from IFWDomainComponentVM.
 */
namespace SellaNex.Assets.Tags.DomainComponents
{
    using System.Windows;
    using SellaNex.Assets.Contracts;
    using SellaNex.Assets.DomainComponents;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Tags.Contracts;
    using SellaNex.MVVM.ViewModel.Attributes;

    [IFWDomainComponentDefinition(Name = "VisualTag", DefaultContractType = typeof(IIFWVisualTagContract))]
    [SellaNex.Attributes.IFWComposer(DisplayedName = "VisualTag", IsBrowsable = false)]
    public class IFWVisualTagDCVM : IFWDomainComponentVM, IIFWVisualTagContract
    {
    }
}
