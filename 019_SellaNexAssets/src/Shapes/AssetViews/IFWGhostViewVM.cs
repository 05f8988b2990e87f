/*
 * Registers a shape view model named "Ghost" for IIFWGhostContract, hidden from the composer, that
 * adds nothing to its abstract shape base.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Shapes.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Assets.Shapes.AssetViews
{
    [IFWAssetViewDefinition(Name = "Ghost", ContractType = typeof(IIFWGhostContract))]
    [IFWComposer(DisplayedName = "Ghost", IsBrowsable = false)]
    public class IFWGhostViewVM : IFWAbstractShapeViewVM<IIFWGhostContract>
    {
        #region Constructors

        /// <summary>
        /// @ctor
        /// </summary>
        public IFWGhostViewVM()
        {
        }

        #endregion
    }
}
