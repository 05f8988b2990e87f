using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Shapes.Contracts;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator;

namespace SellaNex.Assets.Shapes.DomainComponents
{
    /// <summary>
    /// View of Ellipse domain component model.
    /// </summary>
    [IFWComposerAttribute(DisplayedName = "Ellipse", IsBrowsable = true)]
    [IFWDomainComponentDefinition(Name = "Ellipse", DefaultContractType = typeof(IIFWEllipseContract))]
    public class IFWEllipseDCVM : IFWDomainComponentVM, IIFWEllipseContract
    {
        /// <summary>
        /// Initializes a new Instance of <see cref="IFWEllipseDCVM"/>.
        /// </summary>
        public IFWEllipseDCVM()
            : base()
        {
        }
    }
}
