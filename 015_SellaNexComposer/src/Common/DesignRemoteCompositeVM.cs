/*
 * Wraps a RemoteCompositeModel for the composer, taking its composite definition and display name
 * from the model and following the model's renames. Assigning Model runs HandleModelChanged first,
 * then the property notification and the ModelChanged event, so listeners already see the new
 * definition and name. Delete removes the model from its remote presentation inside one undo
 * action and hands selection back to the current trigger. Dispose clears Model, which drops the
 * name subscription.
 */
using SellaNex.Helpers;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;

namespace SellaNex.Composer.Common
{
    public class DesignRemoteCompositeVM : AbstractDesignCompositeVM
    {
        protected RemoteCompositeModel m_refModel;

        public RemoteCompositeModel Model
        {
            get { return m_refModel; }
            set
            {
                RemoteCompositeModel refOldValue = m_refModel;

                // Compares references, so assigning the same instance does nothing even if its
                // content has changed.
                if (!ReferenceEquals(m_refModel, value))
                {
                    m_refModel = value;
                    HandleModelChanged(refOldValue, m_refModel);

                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<RemoteCompositeModel> ModelChanged;

        protected void RaiseModelChanged(RemoteCompositeModel refOldValue, RemoteCompositeModel refNewValue)
        {
            RemoteCompositeModel refTempOldValue = refOldValue;
            RemoteCompositeModel refTempNewValue = refNewValue;

            if (ModelChanged != null)
            {
                ModelChanged(this,
                    new IFWPropertyChangedEventArgs<RemoteCompositeModel>(refTempOldValue, refTempNewValue));
            }
        }

        public DesignRemoteCompositeVM(IIFWServicesLocator refServicesLocator, RemoteCompositeModel refModel)
            : base(refServicesLocator)
        {
            Model = refModel;
        }

        protected void OnNameChanged(Object sender, IFWPropertyChangedEventArgs<String> args)
        {
            UpdateName();
        }

        /// <summary>
        /// The old model's definition is cleared and its NameChanged handler detached before the
        /// new model is hooked. The new definition is fetched under the tag passed here, and that
        /// tag's reference is removed straight after.
        /// </summary>
        protected virtual void HandleModelChanged(RemoteCompositeModel refOldValue, RemoteCompositeModel refNewValue)
        {
            if (refOldValue != null)
            {
                Definition = null;

                refOldValue.NameChanged -= OnNameChanged;
            }

            if (refNewValue != null)
            {
                Definition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refNewValue, "DRC_HaMoCh");
                Definition.RemoveReference("DRC_HaMoCh");
                refNewValue.NameChanged += OnNameChanged;
            }

            UpdateName();
        }

        protected void UpdateName()
        {
            if (Model != null)
            {
                Name = Model.Name;
            }
            else
            {
                Name = null;
            }
        }

        /// <summary>
        /// Returns the current trigger, which may be null, as the object to select next; the given
        /// tag is added to its references after the removal's undo action closes.
        /// </summary>
        public ISelectableObject Delete(String strNewSelectionReferenceTag, bool isPopupAllowed = true)
        {
            DesignTriggerVM refTrigger = ServicesLocator.Resolve<ITriggerActionWindowService>().Trigger;

            Composer.Extensibility.Helpers.UndoHelper.TryStartActionRecording(ServicesLocator, "Delete remote target");
            
            RemotePresentationModel remotePresentationModel = Model.RemotePresentation;
            remotePresentationModel.RemoveRemoteReference(Model);

            Composer.Extensibility.Helpers.UndoHelper.TryStopActionRecording(ServicesLocator);

            if (refTrigger != null)
            {
                refTrigger.AddReference(strNewSelectionReferenceTag);
            }

            return refTrigger;
        }

        public override void Dispose()
        {
            Model = null;

            base.Dispose();
        }
    }
}
