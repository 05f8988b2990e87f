/*
 * Wraps an ExternalAssetModel as a mashup composite. Unlike the visual mashup types, it takes no
 * name or processing context.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Interfaces;

namespace SellaNex.Presentation.Model.MashUp
{
	public class MashupExternalAssetModel : MashupCompositeModel
	{
		public MashupExternalAssetModel()
		{
		}

		public MashupExternalAssetModel(ExternalAssetModel refExternalAssetModel)
			: base(refExternalAssetModel)
		{
		}
	}
}
