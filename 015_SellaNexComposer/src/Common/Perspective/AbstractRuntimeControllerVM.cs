/*
 * The runtime controller defines the abstract runtime-side operations: temporary instances,
 * property get/set/listen, synchronisation pause, action previews and export interfaces. It
 * implements the shared parts itself. Public CreateTemporaryRuntimeInstance overloads check each
 * model's required fields, then dispatch to a type-specific protected overload. A per-composite
 * registry keeps delegates that are told the new runtime id when a subclass raises the added
 * notification, and null when it raises the removed one. RuntimeActionPreviewWatcher is the
 * settings object handed to RegisterActionPreviewWatcher and UnregisterActionPreviewWatcher.
 */
#region Usings

using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using SellaNex.Composer.Wrapper;

#endregion

namespace SellaNex.Composer.Common.Perspective
{
	/// <summary>
	/// A plain holder of preview settings and callbacks. What is done with each field is decided by
	/// the controller implementation it is registered with.
	/// </summary>
	public class RuntimeActionPreviewWatcher
	{
        #region Encapsulation

        public long StartTime { get; set; }
		public bool AutoDelete { get; set; }
        public ActionPreviewWatcherProgressNotifierDelegate ProgressNotificationDelegate { get; set; }
        public ActionPreviewWatcherCompletedNotifierDelegate CompletedNotificationDelegate { get; set; }

        #endregion
		public RuntimeActionPreviewWatcher()
		{
            // AutoDelete starts as true, so a caller must set it to false explicitly to opt out.
            this.AutoDelete = true;
		}
    }

	public abstract class AbstractRuntimeControllerVM : IFWViewModel
    {
        #region Constructor

        /// <summary>
        /// AbstractRuntimeControllerVM constructor.
        /// </summary>
        /// <param name="refServicesLocator">ServicesLocator to resolve needed services.</param>
        public AbstractRuntimeControllerVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }

		#endregion

		#region Protected Variables

		/// <summary>
		/// The dictionary is keyed by composite model instance. An entry is created on the first
		/// bind and removed when its last delegate is unbound, so any key that is present maps to a
		/// non-empty list.
		/// </summary>
		protected Dictionary<CompositeModel, List<CompositRuntimeInstanceIdChangedDelegate>> m_mapCompositeToRuntimeInstanceIdChangedListeners = new Dictionary<CompositeModel, List<CompositRuntimeInstanceIdChangedDelegate>>();

		#endregion

		#region Encapsulation
        
        /// <summary>
        /// Gets the <see cref="IIFWServicesLocator"/> object used to resolve services.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get; protected set;
        }

		#endregion

		#region Abstract Methods

		/// <summary>
		/// These overloads are protected. Outside callers go through the public dispatch methods
		/// further down, which reject models missing required fields before any of these run.
		/// </summary>
		protected abstract object CreateTemporaryRuntimeInstance(RemoteAssetModel refModel);

        protected abstract object CreateTemporaryRuntimeInstance(AssetModel refModel);

        protected abstract object CreateTemporaryRuntimeInstance(RemoteCollectionModel refModel);

        protected abstract object CreateTemporaryRuntimeInstance(RemoteLayerModel refModel);

        protected abstract object CreateTemporaryRuntimeInstance(RemoteSpaceModel refModel);

        protected abstract object CreateTemporaryRuntimeInstance(RemotePresentationModel refModel);

        public abstract object GetRuntimeInstanceId(CompositeModel refModel);

        public abstract void ReleaseTemporaryRuntimeInstance(object objInstance);

        public abstract object GetRuntimeInstanceId(ActionModel refModel);

        public abstract bool GetCompositeProperty(object objInstanceId, PartEnumType ePartEnumType, string strPropertyName, out object objValue);

        public abstract bool SetCompositeProperty(object objInstanceId, PartEnumType ePartEnumType, string strPropertyName, object objValue);

        public abstract bool EvaluateCompositeBinding(object objInstanceId, string strBindingPath, out object objValue);

		/// <summary>
		/// The returned long is the handle that must later be passed to
		/// UnlistenCompositePropertyChanges.
		/// </summary>
		public abstract long ListenCompositePropertyChanges(object objInstanceId, PartEnumType ePartEnumType, string strPropertyName, PropertyChangedEventHandler refHandler);

		public abstract void UnlistenCompositePropertyChanges(long nListenerId);

        public abstract void PauseSynchronisation(object objInstanceId);

        public abstract void RestartSynchronisation(object objInstanceId);

        public abstract void StopAllActionPreviews();

        public abstract void StartBatchActionPreviewsRegistration();

        public abstract void StartActionPreview(object objInstance);

        public abstract void StopBatchActionPreviewsRegistrations();

        public abstract bool HasPendingActionPreviews(); 

        public abstract void RegisterActionPreviewWatcher(RuntimeActionPreviewWatcher refWatcher);

		public abstract void UnregisterActionPreviewWatcher(RuntimeActionPreviewWatcher refTasksWatcher);

        public abstract List<ExternalAssetModel> GetAvailableExportInterfaces();

        #endregion

		#region Events Methods

        public event EventHandler<IFWGenericEventArgs<CompositeModel, object>> CompositeRuntimeInstanceAdded;

        /// <summary>
        /// Fires the public event first, then the delegates bound to this specific model, each
        /// receiving the new runtime id. The null check lets the method run when nobody subscribed
        /// to the event.
        /// </summary>
        protected void RaiseCompositeRuntimeInstanceAdded(CompositeModel refCompositeModel, object objRuntimeInstanceId)
        {
            if (CompositeRuntimeInstanceAdded != null)
            {
                CompositeRuntimeInstanceAdded(this, new IFWGenericEventArgs<CompositeModel, Object>(refCompositeModel, objRuntimeInstanceId));
            }

            // Listeners are called from a copy of the list, so a listener may bind or unbind for
            // this same model during the callback.
            if (m_mapCompositeToRuntimeInstanceIdChangedListeners.ContainsKey(refCompositeModel))
            {
                foreach (var listener in m_mapCompositeToRuntimeInstanceIdChangedListeners[refCompositeModel].ToList())
                {
                    listener(refCompositeModel, objRuntimeInstanceId);
                }
            }
        }

        public event EventHandler<IFWGenericEventArgs<CompositeModel, object>> CompositeRuntimeInstanceRemoved;

        /// <summary>
        /// Mirrors the added path, but bound delegates receive null as the id. That null is how a
        /// listener learns the model no longer has a runtime instance.
        /// </summary>
        protected void RaiseCompositeRuntimeInstanceRemoved(CompositeModel refCompositeModel, object objRuntimeInstanceId)
        {
            if (CompositeRuntimeInstanceRemoved != null)
            {
                CompositeRuntimeInstanceRemoved(this, new IFWGenericEventArgs<CompositeModel, Object>(refCompositeModel, objRuntimeInstanceId));
            }

            if (m_mapCompositeToRuntimeInstanceIdChangedListeners.ContainsKey(refCompositeModel))
            {
                foreach (var listener in m_mapCompositeToRuntimeInstanceIdChangedListeners[refCompositeModel].ToList())
                {
                    listener(refCompositeModel, null);
                }
            }
        }

        #endregion   

        #region Public Methods

		/// <summary>
		/// The first matching type branch wins. Each branch calls the protected overload for its
		/// exact type, which overload resolution prefers over this method, so there is no
		/// recursion. A remote asset needs four non-blank expectations, a collection three, and a
		/// layer or space only ExpectedVisual; a presentation is always forwarded. For example, a
		/// collection with ExpectedVisual "v" and a blank ExpectedParentCollection returns null. A
		/// null model matches no branch and also returns null.
		/// </summary>
		public virtual object CreateTemporaryRuntimeInstance(RemoteCompositeModel refModel)
        {
            if (refModel is RemoteAssetModel)
            {
                RemoteAssetModel refAssetModel = refModel as RemoteAssetModel;
                
                if (!String.IsNullOrWhiteSpace(refAssetModel.ExpectedDomain) &&
                    !String.IsNullOrWhiteSpace(refAssetModel.ExpectedVisual) &&
                    !String.IsNullOrWhiteSpace(refAssetModel.ExpectedParentCollection) &&
                    !String.IsNullOrWhiteSpace(refAssetModel.ExpectedContainer))
                    return CreateTemporaryRuntimeInstance(refModel as RemoteAssetModel);
            }

            else if (refModel is RemoteCollectionModel)
            {
                RemoteCollectionModel refCollectionModel = refModel as RemoteCollectionModel;

                if (!String.IsNullOrWhiteSpace(refCollectionModel.ExpectedVisual) &&
                    !String.IsNullOrWhiteSpace(refCollectionModel.ExpectedParentCollection) &&
                    !String.IsNullOrWhiteSpace(refCollectionModel.ExpectedContainer))
                    return CreateTemporaryRuntimeInstance(refModel as RemoteCollectionModel);
            }

            else if (refModel is RemoteLayerModel)
            {
                RemoteLayerModel refLayerModel = refModel as RemoteLayerModel;

                if (!String.IsNullOrWhiteSpace(refLayerModel.ExpectedVisual))
                    return CreateTemporaryRuntimeInstance(refModel as RemoteLayerModel);
            }

            else if (refModel is RemoteSpaceModel)
            {
                RemoteSpaceModel refSpaceModel = refModel as RemoteSpaceModel;

                if (!String.IsNullOrWhiteSpace(refSpaceModel.ExpectedVisual))
                    return CreateTemporaryRuntimeInstance(refModel as RemoteSpaceModel);
            }

            else if (refModel is RemotePresentationModel)
            {
                return CreateTemporaryRuntimeInstance(refModel as RemotePresentationModel);
            }

            return null;
        }

		/// <summary>
		/// Only AssetModel is handled: Domain must be non-null, and Visual and Container must be
		/// non-blank. Any other composite type, or an incomplete asset, yields null without
		/// reaching a subclass.
		/// </summary>
		public virtual object CreateTemporaryRuntimeInstance(CompositeModel refModel)
        {
            if (refModel is AssetModel)
            {
                AssetModel refAssetModel = refModel as AssetModel;

                if (refAssetModel.Domain != null &&
                    !String.IsNullOrWhiteSpace(refAssetModel.Visual) &&
                    !String.IsNullOrWhiteSpace(refAssetModel.Container))
                    return CreateTemporaryRuntimeInstance(refAssetModel);
            }

            return null;
        }          

		/// <summary>
		/// Duplicates are not filtered, so binding the same delegate twice makes it run twice per
		/// notification.
		/// </summary>
		public virtual void BindToRuntimeInstanceIdChanged(CompositeModel refModel, CompositRuntimeInstanceIdChangedDelegate dlgDelegate)
		{
			if (!m_mapCompositeToRuntimeInstanceIdChangedListeners.ContainsKey(refModel))
			{
				m_mapCompositeToRuntimeInstanceIdChangedListeners[refModel] = new List<CompositRuntimeInstanceIdChangedDelegate>();
			}

			m_mapCompositeToRuntimeInstanceIdChangedListeners[refModel].Add(dlgDelegate);
		}

		/// <summary>
		/// List.Remove drops only one occurrence, so a delegate bound twice needs two unbinds.
		/// Unbinding something never bound does nothing. Removing the emptied key keeps the
		/// invariant that present keys have listeners.
		/// </summary>
		public virtual void UnbindFromRuntimeInstanceIdChanged(CompositeModel refModel, CompositRuntimeInstanceIdChangedDelegate dlgDelegate)
		{
			if (m_mapCompositeToRuntimeInstanceIdChangedListeners.ContainsKey(refModel))
			{
				List<CompositRuntimeInstanceIdChangedDelegate> lstListenerQueue = m_mapCompositeToRuntimeInstanceIdChangedListeners[refModel];

				lstListenerQueue.Remove(dlgDelegate);

				if (lstListenerQueue.Count() == 00)
				{
					m_mapCompositeToRuntimeInstanceIdChangedListeners.Remove(refModel);
				}
			}
		}

		#endregion
	}
}
