/*
 * Refers to a collection without adding any state; both constructors pass straight to
 * ContainableVisualReferenceModel, so everything, including copying, comes from that base class.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using CollectionModel = SellaNex.Presentation.Model.Visuals.CollectionModel;

namespace SellaNex.Presentation.Model.Dependencies
{
    /// <summary>
    /// Reference to an exterior collection
    /// </summary>
    public class CollectionReferenceModel : ContainableVisualReferenceModel
    {
        #region Constructor

        public CollectionReferenceModel()
        {
        }

        public CollectionReferenceModel(CollectionModel refCollectionModel) : base(refCollectionModel)
        {
        }

        #endregion Constructor
    }
}
