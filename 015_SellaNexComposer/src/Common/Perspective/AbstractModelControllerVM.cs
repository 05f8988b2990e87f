/*
 * Defines the abstract contract that player model controllers use to push the composer's model
 * edits into a player-side model. Player-side items are identified by plain object ids: the Create
 * methods return an id, and later setters, updates and deletes take that id back. The services
 * locator passed to the constructor is kept for subclasses. For example,
 * PropertyPlayerModelController calls CreateCompositeProperty once, stores the returned id, and
 * then passes that id to UpdateCompositeProperty on every later change.
 */
#region Usings

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;

#endregion

namespace SellaNex.Composer.Common.Perspective
{
    public abstract class AbstractModelControllerVM : IFWViewModel
    {
        #region Constructor

        public AbstractModelControllerVM(IIFWServicesLocator refServicesLocator)
        {
            m_refServicesLocator = refServicesLocator;
        }

		#endregion

		#region Protected Variables

		/// <summary>
		/// Set once by the constructor and not reassigned here; subclasses resolve their services
		/// through it.
		/// </summary>
		protected IIFWServicesLocator m_refServicesLocator;

		#endregion

		#region Encapsulation

		#endregion

		#region Abstract Methods

		public abstract void SetCompositeName(object refModelInstanceId, string strName);

		public abstract void DeleteCompositeModel(object refModelInstanceId);

		/// <summary>
		/// The first argument is the id of the parent composite. The returned id is what
		/// PropertyPlayerModelController stores and passes to UpdateCompositeProperty and
		/// DeletePropertyModel, so implementations must return a stable non-null id for the
		/// property to be updated later.
		/// </summary>
		public abstract object CreateCompositeProperty(object refCompositeInstanceId, PropertyModel refPropertyModel);

		public abstract void UpdateCompositeProperty(object objModelInstanceId, PropertyModel refPropertyModel);

		public abstract void DeletePropertyModel(object objModelInstanceId);

        public abstract void SetVisualName(object refModelInstanceId, string strVisualName);

        public abstract void SetStyleName(object refModelInstanceId, string strStyleName);

        /// <summary>
        /// nIndex gives the position inside the target collection. AddToSpace below takes its index
        /// the same way.
        /// </summary>
        public abstract void AddToCollection(object refModelInstanceId, object refCollectionModelInstanceId, int nIndex);

        public abstract void SetContainerName(object refModelInstanceId, string strContainerName);

        public abstract void SetContainerStyleName(object refModelInstanceId, string strContainerStyleName);

        public abstract object CreateAsset();

        public abstract void SetAssetDomainComponent(object refModelInstanceId, PropertyValueModel refDomainComponent);

        public abstract object CreateCollection();

        public abstract void AddToSpace(object refModelInstanceId, object refSpaceModelInstanceId, int nIndex);

        public abstract object CreateSpace(int nSpacePosition);

        public abstract object CreatePresentation();

        public abstract void SetPresentationWidth(object refModelInstanceId, double dWidth);

        public abstract void SetPresentationHeight(object refModelInstanceId, double dHeight);

        public abstract void SetPresentationLoadingIndicator(object refModelInstanceId, string strLoadingIndicatorName);

        public abstract void SetPresentationPlatform(object refModelInstanceId, Platform platform);
        
        /// <summary>
        /// The returned id is the one ResourcePlayerModelController passes to UpdateResourceModel
        /// and DeleteResourceModel; a null return makes its next synchronisation try to create the
        /// resource again.
        /// </summary>
        public abstract object CreateResourceModel(ResourceModel refResourceModel);

        public abstract void UpdateResourceModel(object objModelInstanceId, ResourceModel refResourceModel);

        public abstract void DeleteResourceModel(object objModelInstanceId);
        
        #endregion
    }
}
