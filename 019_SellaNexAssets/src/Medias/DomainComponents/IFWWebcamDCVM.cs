/*
 * Declares the browsable Webcam domain component for IIFWWebcamContract, adding no members beyond
 * those inherited from IFWDomainComponentVM.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Attributes;

namespace SellaNex.Assets.Medias.DomainComponents
{
    [IFWComposer(DisplayedName = "Webcam", IsBrowsable = true)]
    [IFWDomainComponentDefinition(Name = "Webcam", DefaultContractType = typeof(IIFWWebcamContract))]
    public class IFWWebcamDCVM : IFWDomainComponentVM, IIFWWebcamContract
    {
    }
}
