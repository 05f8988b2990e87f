/*
 * Wraps an AssetModel as a containable mashup visual, adding nothing beyond its base class.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Presentation.Model.MashUp
{
	public class MashupAssetModel : MashupContainableVisualModel
	{
		public MashupAssetModel()
			: base()
		{
		}

		/// <summary>
		/// The name, context and asset all go to the base chain, which reads the cloned asset's
		/// full path from the context.
		/// </summary>
		public MashupAssetModel(string strName, MashupBuilderProcessingContext refContext, AssetModel refAssetModel)
			: base(strName, refContext, refAssetModel)
		{
		}
	}
}
