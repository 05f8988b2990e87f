/*
 * Action model that wraps another ActionModel and points at a RemotePresentationModel as its
 * target. The Target setter keeps the target's referencer registration in step: the old target
 * drops this action and the new one gains it. When that target is unreferenced, the action clears
 * Target and announces itself as obsolete. Copies clone the wrapped Action but share the same
 * Target instance, and UpdateLinks later swaps the target for the instance the presentation model
 * resolves by name.
 */
using System;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Actions
{
    public class RemoteActionModel : ActionModel
    {
        #region Action Property


        public ActionModel Action
        {
            get
            {
                return m_refAction;
            }
            set
            {
                ActionModel refOldValue = m_refAction;
                if (ValidateActionChange(refOldValue, value))
                {
                    m_refAction = value;
                    HandleActionChanged(refOldValue, m_refAction);

                    NotifyPropertyChanged("Action", refOldValue, value);
                    RaiseActionChanged(refOldValue, m_refAction);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<ActionModel> ActionChanged;
        protected void RaiseActionChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            if (ActionChanged != null)
            {
                this.ActionChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<ActionModel>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateActionChange(ActionModel refOldValue, ActionModel refRequestedValue)
        {
            // A requested action that compares equal with != to the current one is refused, so no
            // notifications fire.
            return (refOldValue != refRequestedValue);
        }
        protected virtual void HandleActionChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
        }


        #endregion Action Property

        #region Target Property


        public RemotePresentationModel Target
        {
            get
            {
                return m_refTarget;
            }
            set
            {
                RemotePresentationModel refOldValue = m_refTarget;
                if (ValidateTargetChange(refOldValue, value))
                {
                    m_refTarget = value;
                    HandleTargetChanged(refOldValue, m_refTarget);

                    NotifyPropertyChanged("Target", refOldValue, value);
                    RaiseTargetChanged(refOldValue, m_refTarget);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<RemotePresentationModel> TargetChanged;
        protected void RaiseTargetChanged(RemotePresentationModel refOldValue, RemotePresentationModel refNewValue)
        {
            if (TargetChanged != null)
            {
                this.TargetChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<RemotePresentationModel>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateTargetChange(RemotePresentationModel refOldValue, RemotePresentationModel refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Runs after m_refTarget is updated and before the notifications. A null on either side
        /// skips that half, so clearing the target only unregisters and a first assignment only
        /// registers.
        /// </summary>
        protected virtual void HandleTargetChanged(RemotePresentationModel refOldValue, RemotePresentationModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReferencer(this);
            }
            if (refNewValue != null)
            {
                refNewValue.AddReferencer(this);
            }
        }

        /// <summary>
        /// Reacts only when the model being unreferenced is the current Target. Any other model, or
        /// null, goes straight to the base handling, which runs in every case after the target has
        /// been cleared.
        /// </summary>
        protected override void UnreferenceModel(AbstractModel refModel)
        {
            if (refModel != null)
            {
                if (refModel == this.Target)
                {
                    UnreferenceTarget();
                }
            }

            base.UnreferenceModel(refModel);
        }

        /// <summary>
        /// Setting Target to null goes through the setter, so HandleTargetChanged removes this
        /// action from the old target's referencers before the obsolete notification is raised with
        /// this action as its argument.
        /// </summary>
        protected virtual void UnreferenceTarget()
        {
            this.Target = null;
            this.RaiseObsoleteActionNotified(this);
        }

        #endregion Target Property


        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is RemoteActionModel)
            {
                RemoteActionModel givenRemoteAction = refObj as RemoteActionModel;
                if (givenRemoteAction != null)
                {
                    
                    // Assigned without cloning: the copy points at the same remote presentation
                    // and, through the setter, registers as one more referencer of it.
                    Target = givenRemoteAction.Target;

                    if (givenRemoteAction.Action != null)
                    {
                        // The wrapped action is cloned with the services locator. A null source
                        // action leaves the current one in place.
                        Action = givenRemoteAction.Action.Clone(refServicesLocator)as ActionModel;
                    }
                }
            }
        }

        /// <summary>
        /// Wrapped action; null until assigned.
        /// </summary>
        protected ActionModel m_refAction;

        /// <summary>
        /// Current remote target. Change it only through Target so the referencer registration
        /// stays in step.
        /// </summary>
        protected RemotePresentationModel m_refTarget;

        /// <summary>
        /// Re-resolves the target against the given presentation model, using the targeting data of
        /// the current target. Strict targeting looks up by device name and presentation name, and
        /// ambiguous targeting by a single name that may be either. Any other targeting kind, or a
        /// null target, leaves Target unchanged.
        /// </summary>
        internal override void UpdateLinks(Visuals.PresentationModel refPresentationModel)
        {
            base.UpdateLinks(refPresentationModel);

            var targetPresentation = this.Target;
            if (targetPresentation != null)
            {
                if (targetPresentation.RemotePresentationTargeting is RemotePresentationStrictTargetingModel)
                {
                    var deviceName = (targetPresentation.RemotePresentationTargeting as RemotePresentationStrictTargetingModel).DeviceName;
                    var presentationName =
                        (targetPresentation.RemotePresentationTargeting as
                            RemotePresentationStrictTargetingModel).PresentationName;

                    // The result replaces Target through the setter, so the referencer
                    // registration moves from the old instance to the resolved one. If the lookup
                    // returns the same instance, the setter refuses it and nothing is raised.
                    this.Target = refPresentationModel.GetRemoteStrictPresentation(deviceName, presentationName);
                }
                else if (targetPresentation.RemotePresentationTargeting is RemotePresentationAmbiguousTargetingModel)
                {
                    var deviceOrPresentationName =
                        (targetPresentation.RemotePresentationTargeting as
                            RemotePresentationAmbiguousTargetingModel).PresentationOrDeviceName;

                    this.Target = refPresentationModel.GetRemoteAmbiguousPresentation(deviceOrPresentationName);
                }
            }
        }
    }
}
