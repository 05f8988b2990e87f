/*
 * Registers the inherited master view model, unchanged, as the asset view named Master for the
 * base contract type.
 */
using System;
using SellaNex.Assets;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Presentation.ViewModel.Master;

namespace SellaNex.Presentation.Extensions.AssetViews
{
    /// <summary>
    /// Priority is int.MinValue, so no other view definition can declare a lower priority.
    /// </summary>
    [Obsolete("Obsolete. Still used for masters being defined as Asset Templates")]
    [IFWAssetViewDefinition(Name = "Master", ContractType = typeof(IIFWContract), Priority = int.MinValue)]
    public class DeprecatedMasterViewVM : MasterViewVM
    {
    }
}
