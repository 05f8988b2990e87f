/*
 * Serves as the root of a remote presentation: it holds an optional targeting model and an
 * observable collection of remote composite models, and keeps each member linked back to itself.
 * Replacing the RemoteReferences collection moves the event subscriptions from the old collection
 * to the new one, so adding or removing an item sets or clears its RemotePresentation
 * back-reference and its ServicesLocator, and forwards add and remove notifications with
 * positions. FillPropertiesFrom deep-copies targeting and references through Clone with a given
 * services locator. Lookup methods search the references by type and by name, space and layer, and
 * removal asks the item to unreference itself before dropping it.
 */
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.SystemCore;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Presentation.Model.Remoting
{
    public class RemotePresentationModel : RemoteCompositeModel
    {
        #region Model

        protected RemotePresentationTargetingModel m_refRemotePresentationTargeting;
        public event IFWPropertyChangedEventHandler<RemotePresentationTargetingModel> RemotePresentationTargetingChanged;
        protected void RaiseRemotePresentationTargetingChanged(RemotePresentationTargetingModel refOldValue, RemotePresentationTargetingModel refNewValue) { if (RemotePresentationTargetingChanged != null) { RemotePresentationTargetingChanged(this, new IFWPropertyChangedEventArgs<RemotePresentationTargetingModel>(refOldValue, refNewValue)); } }

        /// <summary>
        /// Compared by reference: assigning the same instance raises nothing, and the handler hook
        /// runs before the notification and the typed event.
        /// </summary>
        public RemotePresentationTargetingModel RemotePresentationTargeting
        {
            get
            {
                return m_refRemotePresentationTargeting;
            }
            set
            {
                var refOldValue = m_refRemotePresentationTargeting;
                if (m_refRemotePresentationTargeting != value)
                {
                    m_refRemotePresentationTargeting = value;
                    HandleRemotePresentationTargetingChanged(refOldValue, m_refRemotePresentationTargeting); NotifyPropertyChanged("RemotePresentationTargeting", refOldValue, m_refRemotePresentationTargeting); RaiseRemotePresentationTargetingChanged(refOldValue, m_refRemotePresentationTargeting);
                }
            }
        }
        protected IFWObservableCollectionEx<RemoteCompositeModel> m_refRemoteReferences;
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<RemoteCompositeModel>> RemoteReferencesChanged;
        protected void RaiseRemoteReferencesChanged(IFWObservableCollectionEx<RemoteCompositeModel> refOldValue, IFWObservableCollectionEx<RemoteCompositeModel> refNewValue) { if (RemoteReferencesChanged != null) { RemoteReferencesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<RemoteCompositeModel>>(refOldValue, refNewValue)); } }

        /// <summary>
        /// The attribute registers this as a children collection; the setter calls
        /// HandleRemoteReferencesChanged first, so subscriptions move to the new collection before
        /// listeners learn of the change.
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<RemoteCompositeModel> RemoteReferences
        {
            get
            {
                return m_refRemoteReferences;
            }
            set
            {
                var refOldValue = m_refRemoteReferences;
                if (m_refRemoteReferences != value)
                {
                    m_refRemoteReferences = value;
                    HandleRemoteReferencesChanged(refOldValue, m_refRemoteReferences); NotifyPropertyChanged("RemoteReferences", refOldValue, m_refRemoteReferences); RaiseRemoteReferencesChanged(refOldValue, m_refRemoteReferences);
                }
            }
        }
        #endregion
        #region Controler
        /// <summary>
        /// Sets itself as its own RemotePresentation, then assigns a fresh collection; because the
        /// field starts null, the setter runs and subscribes the four item handlers, without which
        /// no added item would get its back-reference or locator.
        /// </summary>
        public RemotePresentationModel()
        {
            RemotePresentation = this;
            RemoteReferences = new IFWObservableCollectionEx<RemoteCompositeModel>();
        }

        /// <summary>
        /// Reports the removal with its former position first, then clears the item's
        /// back-reference; an item that is not a RemoteCompositeModel is only reported.
        /// </summary>
        protected void OnRemoteReferencesItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            NotifyItemRemovedFromCollection("RemoteReferences", e.Item, e.Position);

            var refCompositeModel = e.Item as RemoteCompositeModel;
            if (refCompositeModel != null)
                refCompositeModel.RemotePresentation = null;
        }

        /// <summary>
        /// The reverse of removal: the back-reference is set before listeners hear of the addition,
        /// so they see an item already linked to this root.
        /// </summary>
        protected void OnRemoteReferencesItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            var refCompositeModel = e.Item as RemoteCompositeModel;
            if (refCompositeModel != null)
                refCompositeModel.RemotePresentation = this;

            NotifyItemAddedInCollection("RemoteReferences", e.Item, e.Position);
        }

        /// <summary>
        /// Raised by the plain ItemRemoved event next to the extended one; detaches the item's
        /// services locator, and ignores anything that is not an AbstractModel.
        /// </summary>
        private void OnCollectionModelItemRemoved(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            var refAbstractModel = e.Param as AbstractModel;
            if (refAbstractModel != null)
            {
                refAbstractModel.ServicesLocator = null;
            }
        }

        /// <summary>
        /// Hands the new item this model's locator as it is at add time; if this model has none
        /// yet, the item gets null.
        /// </summary>
        private void OnCollectionModelItemAdded(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            var refAbstractModel = e.Param as AbstractModel;
            if (refAbstractModel != null)
            {
                refAbstractModel.ServicesLocator = this.ServicesLocator;
            }
        }

        protected virtual void HandleRemotePresentationTargetingChanged(RemotePresentationTargetingModel refOldValue, RemotePresentationTargetingModel refNewValue)
        {

        }

        /// <summary>
        /// The old collection is unsubscribed first so it no longer drives this model's items; a
        /// null on either side is skipped, so setting RemoteReferences to null only detaches.
        /// </summary>
        protected virtual void HandleRemoteReferencesChanged(IFWObservableCollectionEx<RemoteCompositeModel> refOldValue, IFWObservableCollectionEx<RemoteCompositeModel> refNewValue)
        {

            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnCollectionModelItemAdded;
                refOldValue.ItemRemoved -= OnCollectionModelItemRemoved;
                refOldValue.ItemRemovedWithExtendedInfos -= OnRemoteReferencesItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnRemoteReferencesItemAdded;

            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnCollectionModelItemAdded;
                refNewValue.ItemRemoved += OnCollectionModelItemRemoved;
                refNewValue.ItemRemovedWithExtendedInfos += OnRemoteReferencesItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnRemoteReferencesItemAdded;
            }

        }

        #endregion

        /// <summary>
        /// Runs the base copy, then makes this the root again and deep-copies the source's
        /// targeting and references with the given locator.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is RemotePresentationModel)
            {
                RemotePresentationModel refM = refObj as RemotePresentationModel;

                RemotePresentation = this;
                // A source without targeting leaves the copy without targeting.
                RemotePresentationTargeting = refM.RemotePresentationTargeting != null ? refM.RemotePresentationTargeting.Clone(refServicesLocator) as RemotePresentationTargetingModel : null;

                // A fresh collection is assigned before filling so the new subscriptions exist;
                // each Add then sets the item's back-reference and locator through the handlers.
                // Example: a source with three references gives three clones here, fewer if a
                // Clone result is not a RemoteCompositeModel.
                RemoteReferences = new IFWObservableCollectionEx<RemoteCompositeModel>();
                if (refM.RemoteReferences != null)
                {
                    foreach (RemoteCompositeModel refRemoteCompositeModel in refM.RemoteReferences)
                    {
                        RemoteCompositeModel runtimeObject = refRemoteCompositeModel.Clone(refServicesLocator) as RemoteCompositeModel;
                        if (runtimeObject != null)
                        {
                            // Set here as well, though the add handler assigns the same
                            // back-reference.
                            runtimeObject.RemotePresentation = this;
                            RemoteReferences.Add(runtimeObject);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first RemoteAssetModel whose Name, Space and Layer all equal the arguments,
        /// or null if none match; string == is ordinal, so case matters and a null argument matches
        /// only a null property.
        /// </summary>
        public RemoteAssetModel GetRemoteAsset(string strName, string strSpace, string strLayer)
        {
            return RemoteReferences.Select(item => new { item, remoteAssetModel = item as RemoteAssetModel }).Where(c => c.remoteAssetModel != null && c.item is RemoteAssetModel && c.remoteAssetModel.Name == strName && c.remoteAssetModel.Space == strSpace && c.remoteAssetModel.Layer == strLayer).Select(c => c.item as RemoteAssetModel).FirstOrDefault();
        }

        public RemoteCollectionModel GetRemoteCollection(string strName, string strSpace, string strLayer)
        {
            return RemoteReferences.Select(item => new { item, remoteCollectionModel = item as RemoteCollectionModel }).Where(c => c.remoteCollectionModel != null && c.item is RemoteCollectionModel && c.remoteCollectionModel.Name == strName && c.remoteCollectionModel.Space == strSpace && c.remoteCollectionModel.Layer == strLayer).Select(c => c.item as RemoteCollectionModel).FirstOrDefault();
        }

        /// <summary>
        /// Same search for layers, matched on Name and Space only.
        /// </summary>
        public RemoteLayerModel GetRemoteLayer(string strName, string strSpace)
        {
            return RemoteReferences.Select(item => new { item, remoteLayerModel = item as RemoteLayerModel }).Where(c => c.remoteLayerModel != null && c.item is RemoteLayerModel && c.remoteLayerModel.Name == strName && c.remoteLayerModel.Space == strSpace).Select(c => c.item as RemoteLayerModel).FirstOrDefault();
        }
        /// <summary>
        /// Matches spaces by Name alone; if names repeat, the first in collection order wins.
        /// </summary>
        public RemoteSpaceModel GetRemoteSpace(string strName)
        {
            return RemoteReferences.Select(item => new { item, remoteSpaceModel = item as RemoteSpaceModel }).Where(c => c.remoteSpaceModel != null && c.item is RemoteSpaceModel && c.remoteSpaceModel.Name == strName).Select(c => c.item as RemoteSpaceModel).FirstOrDefault();
        }

        /// <summary>
        /// The item is asked to unreference itself while it still holds its back-reference; Remove
        /// then fires the handlers that clear the back-reference and the locator. A null argument
        /// throws on the first call.
        /// </summary>
        public void RemoveRemoteReference(RemoteCompositeModel refRemoteCompositeModel)
        {                       
            refRemoteCompositeModel.RequestUnreferenceModel(null);
            RemoteReferences.Remove(refRemoteCompositeModel);
        }
    }
}
