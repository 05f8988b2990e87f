/*
 * Holds the design-time view model of one argument of an action, tied to the action that owns it
 * and to the action model read from that owner. Setting Owner drives the rest: HandleOwnerChanged
 * derives ActionModel from the new owner, so ActionModel notifications fire before Owner's own
 * notification and OwnerChanged event. Disposal detaches the owner, which clears ActionModel
 * before the base class is disposed.
 */
using System;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model;
using SellaNex.MVVM.ViewModel;
using SellaNex.Base;
using SellaNex.Presentation.Model.Actions;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public abstract class DesignActionArgumentVM : DesignNamedValueVM
    {
        protected DesignActionVM m_refOwner;
        protected ActionModel m_refActionModel;

        #region Properties

        public DesignActionVM Owner
        {
            get
            {
                return m_refOwner;
            }
            set
            {
                // The old value is captured before assignment so the handler and the OwnerChanged
                // event receive both ends of the change.
                DesignActionVM refOldValue = m_refOwner;

                if (m_refOwner != value)
                {
                    m_refOwner = value;

                    // Runs before the notifications, so listeners of Owner already see the
                    // matching ActionModel.
                    HandleOwnerChanged(refOldValue, m_refOwner);

                    NotifyPropertyChanged("Owner");
                    RaiseOwnerChanged(refOldValue, m_refOwner);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignActionVM> OwnerChanged;

        protected void RaiseOwnerChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (OwnerChanged != null)
            {
                OwnerChanged(this, new IFWPropertyChangedEventArgs<DesignActionVM>(refOldValue, refNewValue));
            }
        }


        public ActionModel ActionModel
        {
            get
            {
                return m_refActionModel;
            }
            set
            {
                ActionModel refOldValue = m_refActionModel;

                if (m_refActionModel != value)
                {
                    m_refActionModel = value;

                    HandleActionModelChanged(refOldValue, m_refActionModel);

                    NotifyPropertyChanged("ActionModel");
                    RaiseActionModelChanged(refOldValue, m_refActionModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ActionModel> ActionModelChanged;

        protected void RaiseActionModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            if (ActionModelChanged != null)
            {
                ActionModelChanged(this, new IFWPropertyChangedEventArgs<ActionModel>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleActionModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
        }

        #endregion
        #region Constructor

        public DesignActionArgumentVM(IIFWServicesLocator refServicesLocator, DesignActionVM refAction, DesignActionArgumentDefinitionVM refDefinition)
            : base(refServicesLocator, refDefinition)
        {
            // The field starts null, so a non-null action takes the setter's change path and sets
            // ActionModel here; overrides of HandleOwnerChanged therefore run before any derived
            // constructor body.
            Owner = refAction;
        }

        #endregion

        protected virtual void HandleOwnerChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            // Detaching clears ActionModel first and a new owner sets it right after, so
            // ActionModel listeners see two changes on a swap.
            if (refOldValue != null)
            {
                ActionModel = null;
            }

            if (refNewValue != null)
            {
                // A remote action model is unwrapped to the action it carries; any other model is
                // used as is.
                if (refNewValue.Model is RemoteActionModel)
                {
                    ActionModel = (refNewValue.Model as RemoteActionModel).Action;
                }
                else
                {
                    ActionModel = refNewValue.Model;
                }
            }
        }


        public override DesignValueVM GetDefaultValue()
        {
            DesignActionArgumentDefinitionVM refDefinition = Definition as DesignActionArgumentDefinitionVM;

            // Only an argument definition with a non-null DefaultValue yields an explicit value;
            // otherwise the base default applies.
            if (refDefinition != null && refDefinition.DefaultValue != null)
            {
                return new DesignExplicityValueVM(refDefinition.DefaultValue);
            }

            return base.GetDefaultValue();
        }


        public abstract ActionArgumentEditor CreateActionArgumentEditor();

        #region IDisposable

        public override void Dispose()
        {
            // Setting null runs HandleOwnerChanged, which clears ActionModel and raises its events
            // before the base disposal.
            Owner = null;

            base.Dispose();
        }

        #endregion
    }
}
