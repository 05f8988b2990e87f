/*
 * Ghost view models get a view control built on the abstract asset view control, with every
 * template-part hook it overrides left empty, so it resolves, binds and clears no parts of its
 * own.
 */
using SellaNex.Assets.Shapes.AssetViews;
using SellaNex.Assets.ViewControls;
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.Assets.Shapes.Contracts;

namespace SellaNex.Assets.Shapes.AssetViewControls
{
	[IFWComposer(DisplayedName = "Ghost", IsBrowsable = false)]
	[IFWViewControlDefinition(InterfaceType = typeof(IFWGhostViewVM))]
	public class IFWGhostViewControl : IFWAbstractAssetViewControl<IFWGhostViewVM, IIFWGhostContract>
	{
		protected override void UnbindFromTemplateParts()
		{
		}

		protected override void ClearTemplateParts()
		{
		}

		protected override void GetTemplateParts()
		{
		}

		protected override void BindToTemplateParts()
		{
		}

		/// <summary>
		/// The passed view model is not read here.
		/// </summary>
		protected override void InitializeTemplatePartsFromAssetViewVM(IFWGhostViewVM refAssetViewVM)
		{
		}
	}
}
