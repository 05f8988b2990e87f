using SellaNex.Assets;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Shapes.Contracts;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator;

namespace SellaNex.Assets.Shapes.DomainComponents
{
    /// <summary>
    /// View of Rectangle domain component model.
    /// </summary>
    [IFWDomainComponentDefinitionAttribute(Name = "Rectangle", DefaultContractType = typeof(IIFWRectangleContract))]
    [IFWComposerAttribute(DisplayedName = "Rectangle", IsBrowsable = true)]
    public class IFWRectangleDCVM : IFWDomainComponentVM, IIFWRectangleContract
    {
        /// <summary>
        /// Initializes a new Instance of <see cref="IFWRectangleDCVM"/>.
        /// </summary>
        public IFWRectangleDCVM()
            : base()
        {
        }
    }
}
