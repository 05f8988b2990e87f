/*
 * Keeps trigger view models in step with the "Attachments" collection of a CompositeModel. Setting
 * Model disposes the previous synchronized collection and builds a new one for the new model. That
 * collection calls CreateAttachmentVMItem for each attachment model and FinalizeRemoveAttachmentVM
 * for each view model it drops. Only four trigger model kinds produce a view model, and only while
 * an attached object exists. Dispose clears Model first, so the collection is released before base
 * disposal runs.
 */
using System.Windows;
using System.Xml.Linq;
using SellaNex.Assets;
using SellaNex.Assets.Attachments;
using SellaNex.Assets.Composites;
using SellaNex.Attributes;
using SellaNex.Events;
using SellaNex.Exceptions;
using SellaNex.Settings;
using SellaNex.SystemCore;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Triggers;
using SellaNex.Presentation.Triggers.EventTriggers;

namespace SellaNex.Presentation.ViewModel.Visuals.Attachments
{
    public class IPAttachments : IFWAttachments, IModelConsumer<CompositeModel>
    {
        /// <summary>
        /// Built in HandleModelChanged for each new non-null model; null while no model is set.
        /// </summary>
        protected IFWSynchronizedCollection<AttachmentModel, IFWAttachmentVM> m_refSyncAttachmentsCollection;

        protected CompositeModel m_refModel;

        [IstarSync(skip=true)]
        public CompositeModel Model
        {
            get
            {
                return this.m_refModel;
            }

            set
            {
                CompositeModel old = m_refModel;

                // Assigning the same instance does nothing, so the collection is not rebuilt. The
                // old value is captured first so HandleModelChanged receives both models.
                if (this.m_refModel != value)
                {
                    this.m_refModel = value;
                    this.HandleModelChanged(old, this.m_refModel);
                }
            }
        }

        protected virtual void HandleModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            #region remove old value
            if (refOldValue != null)
            {
                if (this.m_refSyncAttachmentsCollection != null)
                {
                    // Disposing and nulling before the new collection is built stops two
                    // collections from mirroring different models at once.
                    this.m_refSyncAttachmentsCollection.Dispose();
                    this.m_refSyncAttachmentsCollection = null;
                }
            }
            #endregion

            #region set new value
            if (refNewValue != null)
            {
                // "Attachments" names the model property being mirrored. The delegates turn each
                // attachment model into a view model and remove each view model the collection
                // drops.
                this.m_refSyncAttachmentsCollection = new IFWSynchronizedCollection<AttachmentModel, IFWAttachmentVM>
                    (refNewValue, "Attachments",
                    this.CreateAttachmentVMItem, FinalizeRemoveAttachmentVM);
            }
            #endregion
        }

        protected IFWAttachmentVM CreateAttachmentVMItem(AttachmentModel refAttachmentModel)
        {
            return this.AddAttachmentVM(refAttachmentModel);
        }

        protected void FinalizeRemoveAttachmentVM(IFWAttachmentVM refAttachmentVM)
        {
            this.Remove(refAttachmentVM);
        }

        protected IFWAttachmentVM AddAttachmentVM(AttachmentModel refAttachmentModel)
        {
            IFWAttachmentVM refAttachmentVM = null;
            // Attachment models that are not TriggerModel return null and get no view model.
            if (refAttachmentModel is TriggerModel)
            {
                refAttachmentVM = this.AddTriggerVM(refAttachmentModel as TriggerModel);
            }
            return refAttachmentVM;
        }

        protected IFWAttachmentVM AddTriggerVM(TriggerModel refTriggerModel)
        {
            // Without an attached object there is no owner or services locator to give the trigger
            // view model, so none is created.
            if (this.AttachedObject == null)
            {
                return null;
            }

            #region create VM
            AbstractTriggerVM refTriggerVM = null;
            // The "is" checks run in order, so a model matching several types takes the first
            // matching branch.
            if (refTriggerModel is EventTriggerModel)
            {
                refTriggerVM = new EventTriggerVM(this.AttachedObject.ServicesLocator, this.AttachedObject, refTriggerModel as EventTriggerModel);
            }
            else if (refTriggerModel is TimerTriggerModel)
            {
                refTriggerVM = new TimerTriggerVM(this.AttachedObject.ServicesLocator, this.AttachedObject, refTriggerModel as TimerTriggerModel);
            }
            else if (refTriggerModel is InactivityTriggerModel)
            {
                refTriggerVM = new InactivityTriggerVM(this.AttachedObject.ServicesLocator, this.AttachedObject, refTriggerModel as InactivityTriggerModel);
            }
            else if (refTriggerModel is UserActivityTriggerModel)
            {
                refTriggerVM = new UserActivityTriggerVM(this.AttachedObject.ServicesLocator, this.AttachedObject, refTriggerModel as UserActivityTriggerModel);
            }
            // An unrecognised trigger model leaves refTriggerVM null, so nothing is added and null
            // is returned.
            if (refTriggerVM != null)
            {
                this.Add(refTriggerVM);
            }
            #endregion

            return refTriggerVM;
        }

        public IPAttachments(IFWCompositeVM refAttachedObject, CompositeModel refModel)
            :
            base(refAttachedObject)
        {
            // Goes through the Model setter so the synchronized collection is built during
            // construction.
            this.Model = refModel;
        }

        /// <summary>
        /// Leaves Model null, so no collection exists until Model is assigned.
        /// </summary>
        public IPAttachments()
        {
        }

        #region IModelConsumer implementation

        public object GetModel()
        {
            return this.Model;
        }

        public bool PauseSynchronization
        {
            get;
            set;
        }

        public bool InitialazingPropertiesFromModel
        {
            get;
            set;
        }

        public void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {

        }

        #endregion

        #region IFWDisposable implementation

        public override void Dispose()
        {
            // Nulling Model disposes the synchronized collection through HandleModelChanged before
            // base.Dispose runs.
            this.Model = null;

            base.Dispose();
        }

        #endregion
    }
}
