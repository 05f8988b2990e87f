using System.Linq;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Dependencies;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Templates.Asset;

namespace SellaNex.Presentation.Model.Dependencies
{
	/// <summary>
	/// Reference to an Model
	/// An Model can have a dependency to several models 
	/// </summary>
	public class ReferenceModel : AbstractModel
	{
		#region Constructors

		public ReferenceModel()
		{

		}

		/// <summary>
		/// Build a new instance of the <see cref="ReferenceModel"/> class.
		/// </summary>
		public ReferenceModel(AbstractModel refModel)
		{

		}

		#endregion

		#region Searchs
		/// <summary>
		/// Create a dependency from a model.
		/// </summary>
		/// <param name="refModel">The model.</param>
		public static ReferenceModel CreateDependencyFromModel(AbstractModel refModel)
		{
			if (refModel is AssetModel)
				return new AssetReferenceModel(refModel as AssetModel);

			if (refModel is CollectionModel)
				return new CollectionReferenceModel(refModel as CollectionModel);

			if (refModel is SpaceModel)
				return new SpaceReferenceModel(refModel as SpaceModel);

			if (refModel is ExternalAssetModel)
				return new ExternalAssetReferenceModel(refModel as ExternalAssetModel);

			if (refModel is ContractModel)
				return new SharedContractReferenceModel(refModel as ContractModel);


			if (refModel is ResourceModel)
				return new ResourceReferenceModel(refModel as ResourceModel);

			// Any other model type, and a null model, yields null, so callers must check the
			// result.
			return null;
		}
		#endregion
	}
}
