/*
 * Refers to a space without adding state; unlike the collection and asset references it derives
 * from VisualReferenceModel directly, and both constructors only pass through to it.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using VisualModel = SellaNex.Presentation.Model.Visuals.VisualModel;

namespace SellaNex.Presentation.Model.Dependencies
{
    /// <summary>
    /// Reference to an exterior space
    /// </summary>
    public class SpaceReferenceModel : VisualReferenceModel
    {
        #region Constructor

        public SpaceReferenceModel()
        {
        }

        public SpaceReferenceModel(SpaceModel refSpaceModel) : base(refSpaceModel)
        {
        }

        #endregion Constructor
    }
}
