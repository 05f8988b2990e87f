/*
 * Mirrors one ResourceModel into the player model through the model controller. The constructor
 * subscribes to the model's property-modified, item-added and item-removed events, and each of
 * these triggers SynchronizePlayerModel. The first synchronisation creates the resource and stores
 * its id; later ones update it by that id. Dispose detaches the same handlers before base cleanup,
 * and DeletePlayerModel removes the player resource only if one was created.
 */
using SellaNex.Composer.Common.Perspective;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.ModelListeners;
using SellaNex.Presentation.Model.Resources;

namespace SellaNex.Composer.Common.PlayerModelControllers
{
    public class ResourcePlayerModelController : PlayerModelInstanceController, IResourceModelListener
    {
        #region Public Static Members

        #endregion

        #region Protected Static Members

        #endregion

        #region Private Static Members

        #endregion

        #region Constructor

        /// <summary>
        /// Unlike the property controller, no parent id is taken: the resource is created on its
        /// own through CreateResourceModel.
        /// </summary>
        public ResourcePlayerModelController(AbstractModelControllerVM refModelController, ResourceModel refResourceModel)
            : base(refModelController, refResourceModel)
        {
            refResourceModel.ModelPropertyModified += OnResourceModelPropertyModified;
            refResourceModel.ModelCollectionItemAdded += OnResourceModelCollectionItemAdded;
            refResourceModel.ModelCollectionItemRemoved += OnResourceModelCollectionItemRemoved;
        }

        #endregion

        #region Events Methods

        protected void OnResourceModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
            SynchronizePlayerModel();
        }

        protected void OnResourceModelCollectionItemRemoved(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs)
        {
            SynchronizePlayerModel();
        }
        protected void OnResourceModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            SynchronizePlayerModel();
        }

        #endregion

        #region Variables

        #endregion

        #region Encapsulation

        #endregion

        #region Public Methods

        /// <summary>
        /// ModelInstanceId stays null until the first call stores the id returned by
        /// CreateResourceModel; after that every change goes to UpdateResourceModel with that id. A
        /// null return leaves it null, so the next change tries to create again.
        /// </summary>
        public override void SynchronizePlayerModel()
        {
            if (ModelInstanceId == null)
            {
                ModelInstanceId = m_refModelController.CreateResourceModel(m_refModel as ResourceModel);
            }
            else
            {
                m_refModelController.UpdateResourceModel(ModelInstanceId, m_refModel as ResourceModel);
            }
        }

        /// <summary>
        /// Without a stored id there is no player resource, so no delete is issued.
        /// </summary>
        public override void DeletePlayerModel()
        {
            if (ModelInstanceId != null)
            {
                m_refModelController.DeleteResourceModel(ModelInstanceId);
            }
        }

        /// <summary>
        /// Removes exactly the handlers added in the constructor so the resource model no longer
        /// calls this controller, then lets the base class finish disposal.
        /// </summary>
        public override void Dispose()
        {
            (m_refModel as ResourceModel).ModelPropertyModified -= OnResourceModelPropertyModified;
            (m_refModel as ResourceModel).ModelCollectionItemAdded -= OnResourceModelCollectionItemAdded;
            (m_refModel as ResourceModel).ModelCollectionItemRemoved -= OnResourceModelCollectionItemRemoved;

            base.Dispose();           
        }

        #endregion
    }
}
