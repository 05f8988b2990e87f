/*
 * Registers the inherited contracts collection view model as a named domain component without
 * adding any behaviour of its own.
 */
using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Collections.DomainComponents
{
    /// <summary>
    /// The attribute alone sets the component name and its default contract type.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "DefaultContractsCollection", DefaultContractType = typeof(SellaNex.Assets.Contracts.IIFWContractsCollection))]
    public class IFWDefaultContractsCollectionDCVM : SellaNex.Assets.DomainComponents.IFWContractsCollectionVM
    {
    }
}
