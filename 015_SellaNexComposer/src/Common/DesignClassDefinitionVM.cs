/*
 * Holds the editable collections of property, trigger and action definitions for a design class
 * and keeps a reference count on every item they contain. Each collection setter replaces the
 * backing field, runs its Handle...Changed method, notifies bindings by name, and then raises its
 * typed change event with the old and new values. The Handle methods move the ItemAdded and
 * ItemRemoved subscriptions from the old collection to the new one and tag the items already
 * present with AddReference("DCD_CI"). Items added or removed later are then counted through
 * OnCollectionItemAdded and OnCollectionItemRemoved. The constructor installs three empty
 * collections, and Dispose clears and detaches them.
 */
using System;
using SellaNex.Collections;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    public abstract class DesignClassDefinitionVM : IFWViewModel
    {
       

        #region Properties

        /// <summary>
        /// Backing field for Properties; derived classes can assign it directly, but doing so
        /// bypasses the setter and so skips subscription, reference tagging and both notifications.
        /// </summary>
        protected IFWObservableCollection<DesignPropertyDefinitionVM> m_refProperties;
        public IFWObservableCollection<DesignPropertyDefinitionVM> Properties
        {
            get { return m_refProperties; }
            // Reference comparison: assigning the instance already held does nothing, so items are
            // not tagged twice and no event fires. The old value is captured first because the
            // Handle and Raise calls still need it after the field is overwritten.
            protected set
            {
                IFWObservableCollection<DesignPropertyDefinitionVM> refOldValue = m_refProperties;
                if (m_refProperties != value)
                {
                    m_refProperties = value;
                    HandlePropertiesChanged(refOldValue, m_refProperties);  // Update internal information before notifying 
                    NotifyPropertyChanged("Properties");
                    RaisePropertiesChanged(refOldValue, m_refProperties);
                }
            }
        }
        
        
        #endregion

        #region Events
        
        /**
         * Event triggered when \ref Properties has been modified.
         */
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyDefinitionVM>> PropertiesChanged;
        /// <summary>
        /// Raised last in the setter, after the name-based notification, so subscribers see a
        /// collection that is already wired; the null check skips the call when nobody has
        /// subscribed.
        /// </summary>
        protected void RaisePropertiesChanged(IFWObservableCollection<DesignPropertyDefinitionVM> refOldValue, IFWObservableCollection<DesignPropertyDefinitionVM> refNewValue)
        {
            if (PropertiesChanged != null)
                PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyDefinitionVM>>(refOldValue, refNewValue));
        }
        
        
        #endregion
        
        #region Handling of model changes

        /// <summary>
        /// Shared by the setter and by Dispose, which assigns null. Example: replacing collection A
        /// holding two items with an empty collection B clears A, detaches both handlers from A,
        /// attaches them to B and tags nothing.
        /// </summary>
        protected virtual void HandlePropertiesChanged(IFWObservableCollection<DesignPropertyDefinitionVM> refOldValue, IFWObservableCollection<DesignPropertyDefinitionVM> refNewValue)
        {
            // The old collection is cleared while its handlers are still attached, so any
            // ItemRemoved that Clear raises reaches OnCollectionItemRemoved and releases each
            // item's tag before the handlers are detached.
            if (refOldValue != null)
            {
                refOldValue.Clear();

                // Stop watching items
                refOldValue.ItemAdded -= OnCollectionItemAdded;
                refOldValue.ItemRemoved -= OnCollectionItemRemoved;
            }

            if (refNewValue != null)
            {
                // Watch items
                refNewValue.ItemAdded += OnCollectionItemAdded;
                refNewValue.ItemRemoved += OnCollectionItemRemoved;

                // Ensure that items cannot be removed twice (in case they are shared with another node...)
                foreach(var refProperty in refNewValue)
                    refProperty.AddReference("DCD_CI");
            }
        }

        /// <summary>
        /// Same steps as HandlePropertiesChanged, applied to trigger definitions; an override that
        /// skips the base call leaves the new collection unsubscribed and its items untagged.
        /// </summary>
        protected virtual void HandleTriggersChanged(IFWObservableCollection<DesignTriggerDefinitionVM> refOldValue, IFWObservableCollection<DesignTriggerDefinitionVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Clear();

                // Stop watching items
                refOldValue.ItemAdded -= OnCollectionItemAdded;
                refOldValue.ItemRemoved -= OnCollectionItemRemoved;
            }

            if (refNewValue != null)
            {
                // Watch items
                refNewValue.ItemAdded += OnCollectionItemAdded;
                refNewValue.ItemRemoved += OnCollectionItemRemoved;

                // Ensure that items cannot be removed twice (in case they are shared with another node...)
                foreach (var refTrigger in refNewValue)
                    refTrigger.AddReference("DCD_CI");
            }
        }

        /// <summary>
        /// Actions counterpart of the same routine; the loop names the element type explicitly but
        /// behaves like the other two.
        /// </summary>
        protected virtual void HandleActionsChanged(IFWObservableCollection<DesignActionDefinitionVM> refOldValue, IFWObservableCollection<DesignActionDefinitionVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Clear();

                // Stop watching items
                refOldValue.ItemAdded -= OnCollectionItemAdded;
                refOldValue.ItemRemoved -= OnCollectionItemRemoved;
            }

            if (refNewValue != null)
            {
                // Watch items
                refNewValue.ItemAdded += OnCollectionItemAdded;
                refNewValue.ItemRemoved += OnCollectionItemRemoved;

                // Ensure that items cannot be removed twice (in case they are shared with another node...)
                foreach (DesignActionDefinitionVM refAction in refNewValue)
                    refAction.AddReference("DCD_CI");
            }
        }

        /// <summary>
        /// Shared by all three collections, so the parameter arrives as object; it must be an
        /// IFWViewModel, otherwise the as-cast yields null and calling AddReference throws
        /// NullReferenceException.
        /// </summary>
        protected void OnCollectionItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as IFWViewModel).AddReference("DCD_CI");
        }

        /// <summary>
        /// Mirror of OnCollectionItemAdded: it releases the same "DCD_CI" tag and has the same
        /// requirement on the parameter type.
        /// </summary>
        protected void OnCollectionItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as IFWViewModel).RemoveReference("DCD_CI");
        }

        #endregion

        #region Copy

        /// <summary>
        /// Each assignment goes through its setter, so every new empty collection gets its handlers
        /// attached, while the tagging loops find nothing to tag. The typed events are raised here
        /// too, but no one can have subscribed yet.
        /// </summary>
        public DesignClassDefinitionVM()
            : base()
        {
            // The services locator stays null here; only derived classes can assign it, through
            // the protected setter.
            ServicesLocator = null;

            #region Properties
            Properties = new IFWObservableCollection<DesignPropertyDefinitionVM>();
            #endregion

            Triggers = new IFWObservableCollection<DesignTriggerDefinitionVM>();
            Actions = new IFWObservableCollection<DesignActionDefinitionVM>();
        }
        #endregion

        #region IFWDisposable

        /// <summary>
        /// Clears each collection first. Setting it to null then makes the setter run
        /// Handle...Changed with a null new value, which detaches the item handlers; base.Dispose
        /// runs only after all of this.
        /// </summary>
        public override void Dispose()
        {
            if (this.Properties != null)
                this.Properties.Clear();

            if (this.Triggers != null)
                this.Triggers.Clear(); 
            
            if (this.Actions != null)
                this.Actions.Clear();

            // Each null assignment also fires NotifyPropertyChanged and the typed change event, so
            // listeners learn that the collection is gone.
            this.Properties = null;
            this.Triggers = null;
            this.Actions = null;

            base.Dispose();
        }

        #endregion

        #region Triggers

        protected IFWObservableCollection<DesignTriggerDefinitionVM> m_refTriggers;
        public IFWObservableCollection<DesignTriggerDefinitionVM> Triggers
        {
            get { return m_refTriggers; }
            // Same setter pattern as Properties: reference comparison, capture of the old value,
            // wiring through HandleTriggersChanged, name notification, then TriggersChanged.
            protected set
            {
                IFWObservableCollection<DesignTriggerDefinitionVM> refOldValue = m_refTriggers;
                if (m_refTriggers != value)
                {
                    m_refTriggers = value;
                    HandleTriggersChanged(refOldValue, m_refTriggers);  // Update internal information before notifying 
                    NotifyPropertyChanged("Triggers");
                    RaiseTriggersChanged(refOldValue, m_refTriggers);
                }
            }
        }

        /**
        * Event triggered when \ref Triggers has been modified.
        */
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignTriggerDefinitionVM>> TriggersChanged;
        protected void RaiseTriggersChanged(IFWObservableCollection<DesignTriggerDefinitionVM> refOldValue, IFWObservableCollection<DesignTriggerDefinitionVM> refNewValue)
        {
            if (TriggersChanged != null)
                TriggersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignTriggerDefinitionVM>>(refOldValue, refNewValue));
        }

        #endregion

        #region Action

        protected IFWObservableCollection<DesignActionDefinitionVM> m_refActions;
        public IFWObservableCollection<DesignActionDefinitionVM> Actions
        {
            get { return m_refActions; }
            // Same setter pattern as Properties and Triggers, for action definitions.
            protected set
            {
                IFWObservableCollection<DesignActionDefinitionVM> refOldValue = m_refActions;
                if (m_refActions != value)
                {
                    m_refActions = value;
                    HandleActionsChanged(refOldValue, m_refActions);  // Update internal information before notifying 
                    NotifyPropertyChanged("Actions");
                    RaiseActionsChanged(refOldValue, m_refActions);
                }
            }
        }

        /**
        * Event triggered when \ref Actions has been modified.
        */
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignActionDefinitionVM>> ActionsChanged;
        protected void RaiseActionsChanged(IFWObservableCollection<DesignActionDefinitionVM> refOldValue, IFWObservableCollection<DesignActionDefinitionVM> refNewValue)
        {
            if (ActionsChanged != null)
                ActionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignActionDefinitionVM>>(refOldValue, refNewValue));
        }

        #endregion

        #region ServicesLocator

        /// <summary>
        /// Public read, protected write; this class's constructor sets it to null.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        #endregion
    }

}
