using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    /// <summary>
    /// Trigger Property reference node view-model class
    /// </summary>
    public class DesignTriggerPropertyReferenceNodeVM : DesignReferenceNodeVM<TriggerPropertyReferenceContext>, IPropertyReferenceNode
    {
        #region Datamembers 

        #region DesignComposite property

        /// <summary>
        /// Resolution runs down a chain: ReferenceContext gives DesignComposite, which gives
        /// DesignTrigger, which gives DesignProperty. Each link holds a tagged reference on its
        /// target, and clearing a link clears every link below it first.
        /// </summary>
        protected DesignLocalCompositeVM m_refDesignComposite = null;
        /// <summary>
        /// Gets or sets the design composite in which the referenced trigger is defined
        /// </summary>
        public DesignLocalCompositeVM DesignComposite
        {
            get
            {
                return m_refDesignComposite;
            }
            set
            {
                var refOldValue = m_refDesignComposite;
                // The field is written before the handler runs because the handler's UpdateTrigger
                // reads DesignComposite and must see the new value. DesignCompositeChanged is
                // raised last, so its subscribers already see DesignTrigger resolved or cleared.
                if (DesignComposite != value)
                {
                    m_refDesignComposite = value;
                    //## Call the handler
                    HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);
                    //## Notify property change
                    NotifyPropertyChanged("DesignComposite");
                    //## Raise event
                    RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
                }
            }
        }

        /// <summary>
        /// Event raised when DesignComposite property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;
        /// <summary>
        /// Method used to raise the DesignCompositeChanged event
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            //## Call the event handler
            if (DesignCompositeChanged != null)
            {
                DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region DesignTrigger property

        protected DesignTriggerVM m_refDesignTrigger = null;
        /// <summary>
        /// Gets or sets the Trigger interface element
        /// </summary>
        public DesignTriggerVM DesignTrigger
        {
            get
            {
                return m_refDesignTrigger;
            }
            set
            {
                var refOldValue = m_refDesignTrigger;
                // As with DesignComposite, the field is set first so UpdateTriggerProperty in the
                // handler works on the new trigger.
                if (DesignTrigger != value)
                {
                    m_refDesignTrigger = value;
                    //## Call the handler
                    HandleDesignTriggerChanged(refOldValue, m_refDesignTrigger);
                    //## Notify property change
                    NotifyPropertyChanged("DesignTrigger");
                    //## Raise event
                    RaiseTriggerChanged(refOldValue, m_refDesignTrigger);
                }
            }
        }

        /// <summary>
        /// Event raised when DesignTrigger property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignTriggerVM> DesignTriggerChanged;
        /// <summary>
        /// Method used to raise the DesignTriggerChanged event
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            //## Call the event handler
            if (DesignTriggerChanged != null)
            {
                DesignTriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region DesignProperty property

        protected DesignPropertyVM m_refDesignProperty = null;
        /// <summary>
        /// Gets or sets the trigger design parameter that is referenced node refers to
        /// </summary>
        public DesignPropertyVM DesignProperty
        {
            get
            {
                return m_refDesignProperty;
            }
            set
            {
                DesignPropertyVM refOldValue = m_refDesignProperty;
                if (DesignProperty != value)
                {
                    m_refDesignProperty = value;
                    //## Call the handler
                    HandleDesignPropertyChanged(refOldValue, m_refDesignProperty);
                    //## Notify property change
                    NotifyPropertyChanged("DesignProperty");
                    //## Raise event
                    RaiseDesignPropertyChanged(refOldValue, m_refDesignProperty);
                }
            }
        }

        /// <summary>
        /// Event raised when DesignProperty property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignPropertyVM> DesignPropertyChanged;
        /// <summary>
        /// Method used to raise the DesignPropertyChanged event
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseDesignPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            //## Call the event handler
            if (DesignPropertyChanged != null)
            {
                DesignPropertyChanged(this, new IFWPropertyChangedEventArgs<DesignPropertyVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">The services locator used to query services</param>
        /// <param name="refReferenceContext">The trigger property reference context</param>
        public DesignTriggerPropertyReferenceNodeVM(IIFWServicesLocator refServicesLocator, TriggerPropertyReferenceContext refReferenceContext)
            : base(refServicesLocator, refReferenceContext)
        { }

        #endregion

        #region Event handlers

        /// <summary>
        /// Called when the DesignComposite is initialized
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        protected void OnDesignCompositeIsInitializedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // A composite that becomes initialized can now resolve the trigger. One that stops
            // being initialized drops it, which also clears DesignProperty.
            if (args.NewValue)
            {
                UpdateTrigger();
            }
            else
            {
                DesignTrigger = null;
            }
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Handles the DesignComposite property changed action
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Clearing the trigger first cascades to DesignProperty, so the property and
                // trigger references are released before the composite's own DTPRN_HDCC reference.
                DesignTrigger = null;
                //## Unregister handlers 
                refOldValue.IsInitializedChanged -= OnDesignCompositeIsInitializedChanged;
                refOldValue.RemoveReference("DTPRN_HDCC");
            }
            if (refNewValue != null)
            {
                // Every AddReference tag here is paired with a RemoveReference of the same tag on
                // the value being replaced. Changing one tag without the other leaves the counts
                // unbalanced.
                refNewValue.AddReference("DTPRN_HDCC");
                //## Register events handler
                refNewValue.IsInitializedChanged += OnDesignCompositeIsInitializedChanged;
                //## Update trigger design data
                UpdateTrigger();
            }
        }

        /// <summary>
        /// Handles the DesignTrigger property changed action
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Releasing the property before the trigger keeps the release order child first,
                // matching HandleDesignCompositeChanged.
                DesignProperty = null;
                //## Unregister handlers 
                refOldValue.RemoveReference("DTPRN_HDTC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DTPRN_HDTC");
                UpdateTriggerProperty();
            }
        }

        /// <summary>
        /// Handles the DesignProperty property changed action
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleDesignPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            if (refOldValue != null)
            {
                //## Unregister handlers 
                refOldValue.RemoveReference("DTPRN_HDPC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DTPRN_HDPC");
            }
        }
        #endregion

        /// <summary>
        /// Handles the ReferenceContext property changed action
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected override void HandleReferenceContextChanged(TriggerPropertyReferenceContext refOldValue, TriggerPropertyReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                // When a previous context existed, clearing first means the lookup below never
                // compares equal to the current composite. The setter's handler therefore runs and
                // takes its DTPRN_HDCC reference before the lookup's tag is removed.
                DesignComposite = null;
            }
            if (refNewValue != null)
            {
                DesignComposite = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue.Composite, "DCRN_HRCC");
                // By this point the setter has added this node's DTPRN_HDCC reference, so the
                // DCRN_HRCC tag passed to the lookup is dropped. The composite is left held under
                // this node's own tag.
                DesignComposite.RemoveReference("DCRN_HRCC");
            }
        }

        /// <summary>
        /// Updates current values in this object from reference and design composite contxt
        /// </summary>
        protected void UpdateTrigger()
        {
            bool bResult = false;
            // A composite that is not yet initialized cannot resolve the trigger.
            // OnDesignCompositeIsInitializedChanged calls this again once it is.
            if (ReferenceContext != null && DesignComposite != null && DesignComposite.IsInitialized)
            {
                DesignTrigger = DesignComposite.GetTriggerFromModel(ReferenceContext.Trigger);
                bResult = true;
            }
            // Any missing precondition clears the trigger, and with it DesignProperty.
            if (!bResult)
            {
                DesignTrigger = null;
            }
        }

        /// <summary>
        /// Updates current values in this object from reference and design trigger contxt
        /// </summary>
        protected void UpdateTriggerProperty()
        {
            if (DesignTrigger != null && ReferenceContext != null)
            {
                // The lookup may find no property, so the DTPRN_UTP tag is removed only when one
                // was returned. If the property changed, the setter has already taken DTPRN_HDPC
                // on it. If the same property comes back, the setter does nothing and only the
                // lookup tag is released.
                DesignProperty = DesignTrigger.GetPropertyFromBindingName(ReferenceContext.PropertyPath, "DTPRN_UTP");
                if (DesignProperty != null)
                {
                    DesignProperty.RemoveReference("DTPRN_UTP");
                }
            }
            else
            {
                DesignProperty = null;
            }
        }
    }
}
