/*
 * Serves as a base model for sequence items that can raise a direct-routed tree event reporting an
 * obsolete sequence item, and that records each clone with the presentation model service.
 * Handlers attach through the tree event registry rather than a delegate field, and cloning runs
 * the base copy before the original and clone are paired.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Sequences
{
    public class SequenceItemModel : AbstractModel
    {
        #region Events

        /// <summary>
        /// Shared by every instance; subscribing, unsubscribing and raising all key on this one
        /// static event object.
        /// </summary>
        public static IFWTreeEvent ObsoleteSequenceItemNotifiedTreeEvent = new IFWTreeEvent("ObsoleteSequenceItemNotified", IFWRoutingMode.Direct);

        public event IFWTreeEventHandler<IFWTreeEventArgs<SequenceItemModel>> ObsoleteSequenceItemNotified
        {
            add
            {
                AddTreeEventHandler(ObsoleteSequenceItemNotifiedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ObsoleteSequenceItemNotifiedTreeEvent, value);
            }
        }

        protected void RaiseObsoleteSequenceItemNotified(SequenceItemModel refObsoleteSequenceItemModel)
        {
            // The event args carry this model as the source and the reported obsolete item as the
            // payload.
            RaiseEvent(new IFWTreeEventArgs<SequenceItemModel>(ObsoleteSequenceItemNotifiedTreeEvent, this, refObsoleteSequenceItemModel));
        }
        #endregion

        #region Cloner

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
        }

        public override object Clone(IIFWServicesLocator refServicesLocator = null)
        {
            SequenceItemModel refClone = base.Clone(refServicesLocator) as SequenceItemModel;

            // Registration happens only when the clone has a services locator offering
            // IPresentationModelService; otherwise the clone is returned unregistered.
            if (refClone.ServicesLocator != null && refClone.ServicesLocator.HasService<IPresentationModelService>())
                refClone.ServicesLocator.Resolve<IPresentationModelService>().RegisterClonedModel(this, refClone);
            return refClone;
        }
        #endregion
    }
}
