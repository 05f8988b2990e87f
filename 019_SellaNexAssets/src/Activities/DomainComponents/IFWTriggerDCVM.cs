namespace SellaNex.Assets.Activities.DomainComponents
{
    using SellaNex.Assets.Activities.Contracts;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Contracts;
    using SellaNex.Assets.DomainComponents;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.Attributes;

    /// <summary>
    /// Plain button registered as "VisibleTrigger"; a tap raises the bubbling Triggered tree event
    /// only while enabled.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "VisibleTrigger", DefaultContractType = typeof(IIFWTriggerContract))]
    [SellaNex.Attributes.IFWComposer(DisplayedName = "Button", IsBrowsable = true, Description = "IFWTriggerDCVM")]
    public class IFWTriggerDCVM : IFWActivityVM, IIFWTriggerContract
    {
        #region variables

        /// <summary>
        /// Buttons start enabled.
        /// </summary>
        protected bool m_refEnabled = true;

        #endregion

        #region constructeurs

        /// <summary>
        /// Permet de construire un IFWActivityVM 
        /// </summary>
        public IFWTriggerDCVM()
        {
        }

        #endregion        

        #region properties
        /// <summary>
        /// Indicates if the trigger is enabled.
        /// </summary>
        [SellaNex.Attributes.IFWComposer(IsBrowsable = true, Description ="Indicates if the trigger is enabled or not", DisplayedName ="Enabled", Category="Initial view state")]
        [IFWViewModelInterfaceProperty]
        public bool Enabled
        {
            get
            {
                return this.m_refEnabled;
            }
            set
            {
                // get the old value
                bool refOldValue = this.m_refEnabled;

                // Equal values fail validation, so setting Enabled to its current value raises no
                // events.
                if (ValidateEnabledChange(refOldValue, value))
                {
                    this.m_refEnabled = value;

                    // appel du handler
                    HandleEnabledChanged(refOldValue, this.m_refEnabled);

                    // notifier la property
                    NotifyPropertyChanged("Enabled");

                    // invocation des observers
                    RaiseEnabledChanged(refOldValue, this.m_refEnabled);
                }
            }
        }

        /// <summary>
        /// Event raised when the trigger is enabled or not.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> EnabledChanged;

        protected void RaiseEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (this.EnabledChanged != null)
            {
                this.EnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Handler of the validation process of the change. This methods MUST be overriden by derived classes and allows to implement constraints rules.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns></returns>
        protected virtual bool ValidateEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            // Overrides must keep the inequality check or repeated sets will notify and raise
            // EnabledChanged again.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handle actions linked to the change. This methods CAN be overriden by derived classes and allows to to post processing when the property changes succefully.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleEnabledChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region methods

        /// <summary>
        /// Event raised when the trigger is triggered.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description ="Evenement raised when the trigger is triggered")]
        public event IFWTreeEventHandler Triggered
        {
            add
            {
                this.AddTreeEventHandler(TriggeredTreeEvent, value);
            }
            remove
            {
                this.RemoveTreeEventHandler(TriggeredTreeEvent, value);
            }
        }
        protected void RaiseTriggered()
        {
            this.RaiseEvent(new IFWTreeEventArgs(TriggeredTreeEvent, this));
        }

        /// <summary>
        /// Method to call an action of the trigger of the form element.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Simulate a single tap on the button.")]
        [SellaNex.Attributes.IFWComposerAttribute(DisplayedName = "Simulate a tap", Description = "Simulate a single tap on the button.", IsBrowsable = true, Category = "Button", SubCategory =" ", Family =" ")]
        public virtual void Trigger()
        {
            // When disabled a tap is dropped entirely; nothing is queued or raised later.
            if (Enabled)
            {
                this.RaiseTriggered();
            }
        }

        [SellaNex.Attributes.IFWComposerAttribute(DisplayedName = "Enable", Description = "Enable the button.", IsBrowsable = true, Category = "Button", SubCategory = " ", Family = " ")]
        [IFWViewModelInterfaceMethod(Description = "Enable the button.")]
        public void Enable()
        {
            Enabled = true;
        }

        [IFWViewModelInterfaceMethod(Description = "Disable the button.")]
        [SellaNex.Attributes.IFWComposerAttribute(DisplayedName = "Disable", Description = "Disable the button.", IsBrowsable = true, Category = "Button", SubCategory = " ", Family = " ")]
        public void Disable()
        {
            Enabled = false;
        }
        #endregion

        #region #1 Events

        #region Trigger

        /// <summary>
        /// Reference to Triggered tree event.
        /// </summary>
        static public IFWTreeEvent TriggeredTreeEvent =
            new IFWTreeEvent("Triggered", IFWRoutingMode.Bubbling);


        #endregion


        #endregion
    }
}
