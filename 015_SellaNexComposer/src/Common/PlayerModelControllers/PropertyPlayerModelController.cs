/*
 * Mirrors one PropertyModel into the player model through the model controller. The constructor
 * subscribes to the model's property-modified, item-added and item-removed events, and each of
 * these triggers SynchronizePlayerModel. The first synchronisation creates the property under the
 * owning composite's id; every later one updates the instance using the stored id. Dispose
 * detaches the same three handlers before the base cleanup, and DeletePlayerModel removes the
 * player instance only if one was created.
 */
using SellaNex.Composer.Common.Perspective;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Composer.Common.PlayerModelControllers
{
    public class PropertyPlayerModelController : PlayerModelInstanceController
    {
        #region Public Static Members

        #endregion

        #region Protected Static Members

        #endregion

        #region Private Static Members

        #endregion

        #region Constructor

        public PropertyPlayerModelController(AbstractModelControllerVM refModelController, object refCompositeModelInstanceId, PropertyModel refPropertyModel)
            : base(refModelController, refPropertyModel)
        {
            // The parent composite's id is needed only for the creating call; updates and deletes
            // use this controller's own ModelInstanceId.
            m_refCompositeModelInstanceId = refCompositeModelInstanceId;
            refPropertyModel.ModelPropertyModified += OnPropertyModelPropertyModified;
            refPropertyModel.ModelCollectionItemAdded += OnPropertyModelCollectionItemAdded;
            refPropertyModel.ModelCollectionItemRemoved += OnPropertyModelCollectionItemRemoved;
        }

        #endregion

        #region Events Methods

        protected void OnPropertyModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
            SynchronizePlayerModel();
        }

        protected void OnPropertyModelCollectionItemRemoved(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs)
        {
            SynchronizePlayerModel();
        }
        protected void OnPropertyModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            SynchronizePlayerModel();
        }

        #endregion

        #region Variables

        protected object m_refCompositeModelInstanceId;

        #endregion

        #region Encapsulation

        #endregion

        #region Public Methods

        /// <summary>
        /// A null ModelInstanceId means nothing has been created yet, so the first call creates and
        /// stores the returned id, and later calls update. If creation returns null, the next
        /// change attempts creation again rather than an update.
        /// </summary>
        public override void SynchronizePlayerModel()
        {
            if (ModelInstanceId == null)
            {
                ModelInstanceId = m_refModelController.CreateCompositeProperty(m_refCompositeModelInstanceId, m_refModel as PropertyModel);
            }
            else
            {
                m_refModelController.UpdateCompositeProperty(ModelInstanceId, m_refModel as PropertyModel);
            }
        }

		/// <summary>
		/// A controller that never synchronised has no id, so no delete is sent.
		/// </summary>
		public override void DeletePlayerModel()
		{
			if (ModelInstanceId != null)
			{
				m_refModelController.DeletePropertyModel(ModelInstanceId);
			}
		}
        /// <summary>
        /// Detaches the three handlers attached in the constructor so the property model stops
        /// calling into a disposed controller. Any handler added to the constructor must also be
        /// removed here.
        /// </summary>
        public override void Dispose()
        {
            (m_refModel as PropertyModel).ModelPropertyModified -= OnPropertyModelPropertyModified;
            (m_refModel as PropertyModel).ModelCollectionItemAdded -= OnPropertyModelCollectionItemAdded;
            (m_refModel as PropertyModel).ModelCollectionItemRemoved -= OnPropertyModelCollectionItemRemoved;

            base.Dispose();
        }
        #endregion
    }
}
