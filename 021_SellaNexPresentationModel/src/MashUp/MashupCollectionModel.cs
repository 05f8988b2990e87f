/*
 * Wraps a CollectionModel as a containable mashup visual, adding nothing beyond its base class.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Presentation.Model.MashUp
{
	public class MashupCollectionModel : MashupContainableVisualModel
	{
		public MashupCollectionModel()
			: base()
		{
		}

		/// <summary>
		/// The context must map the collection to its mashed clone, because the base constructor
		/// reads that clone's full path.
		/// </summary>
		public MashupCollectionModel(string strName, MashupBuilderProcessingContext refContext, CollectionModel refCollectionModel)
			: base(strName, refContext, refCollectionModel)
		{
		}
	}
}
