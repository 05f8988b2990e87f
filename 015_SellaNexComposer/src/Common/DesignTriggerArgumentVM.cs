/*
 * An abstract base for trigger arguments that adds an owning DesignTriggerVM on top of
 * DesignNamedValueVM and leaves the argument editor to subclasses. Setting Owner to a different
 * reference stores it, runs the overridable HandleOwnerChanged hook, sends the "Owner"
 * notification and then raises OwnerChanged with the old and new values, in that order. Dispose
 * clears Owner before the base dispose, so the same hook and event run with null as the new value.
 */
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Model.Common;
using SellaNex.MVVM.ViewModel;

using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Composer.Common
{
    public abstract class DesignTriggerArgumentVM : DesignNamedValueVM
    {
        #region Members

        protected DesignTriggerVM   m_refOwner  = null;

        #endregion // Members

        #region Events

        public event IFWPropertyChangedEventHandler<DesignTriggerVM> OwnerChanged;

        #endregion // Events

        #region Properties

        public DesignTriggerVM Owner
        {
            get { return m_refOwner; }
            set
            {
                DesignTriggerVM refOldValue = m_refOwner;
                if (m_refOwner != value)
                {
                    m_refOwner = value;

                    // Manage the changes
                    HandleOwnerChanged(refOldValue, m_refOwner);

                    // Send the notifications
                    NotifyPropertyChanged("Owner");

                    RaiseOwnerChanged(refOldValue, m_refOwner);
                }
            }
        }

        #endregion // Properties

        #region Constructor & Destructor

        public DesignTriggerArgumentVM(IIFWServicesLocator refServicesLocator, DesignTriggerVM refTrigger, DesignTriggerArgumentDefinitionVM refDefinition) : 
            base(refServicesLocator, refDefinition)
        {
            // Going through the setter runs the virtual HandleOwnerChanged before any derived
            // constructor body has run. A null trigger changes nothing, since the field already
            // starts as null. No handler can be attached to OwnerChanged yet.
            Owner = refTrigger;
        }

        #endregion // Constructor & Destructor

        #region Facilities

        protected virtual void HandleOwnerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
        }

        #endregion // Facilities

        #region Dispose methods

        public override void Dispose()
        {
            Owner = null;

            base.Dispose();
        }
        #endregion // Dispose methods

        #region Editor

        public abstract TriggerArgumentEditor CreateTriggerArgumentEditor();

        #endregion // Editor

        #region Events raisers

        protected void RaiseOwnerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (OwnerChanged != null)
            {
                OwnerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
            }
        }

        #endregion // Events raisers
    }
}
