/*
 * Declares the Ghost shape domain component, which adds nothing to its base view model and
 * contract; its composer attribute sets IsBrowsable to false, whereas the Ellipse and Rectangle
 * components set it to true.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Shapes.Contracts;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator;

namespace SellaNex.Assets.Shapes.DomainComponents
{
    [IFWComposerAttribute(DisplayedName = "Ghost", IsBrowsable = false)]
    [IFWDomainComponentDefinitionAttribute(Name = "Ghost", DefaultContractType = typeof(IIFWGhostContract))]
    public class IFWGhostDCVM : IFWDomainComponentVM, IIFWGhostContract
    {
        /// <summary>
        /// Initializes a new Instance of <see cref="IFWGhostDCVM"/>.
        /// </summary>
        public IFWGhostDCVM()
            : base()
        {
        }
    }
}
