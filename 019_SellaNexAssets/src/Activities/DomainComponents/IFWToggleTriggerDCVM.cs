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
    /// Toggle button whose checked state can only change while enabled; each real change raises a
    /// bubbling Checked or Unchecked tree event.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "ToggleButton", DefaultContractType = typeof(IIFWToggleTriggerContract))]
    [SellaNex.Attributes.IFWComposer(DisplayedName = "Toggle button", IsBrowsable = true, Description = "IFWToggleTriggerDCVM")]
    public class IFWToggleTriggerDCVM : IFWActivityVM, IIFWToggleTriggerContract
    {
        #region variables

        /// <summary>
        /// Is the trigger true/checked.
        /// </summary>
        protected bool m_refIsChecked;

        /// <summary>
        /// Is the trigger enabled
        /// </summary>
        protected bool m_refEnabled = true;

        #endregion

        #region constructeurs

        /// <summary>
        /// Permet de construire un IFWActivityVM 
        /// </summary>
        public IFWToggleTriggerDCVM()
        {
        }

        #endregion

        #region properties

        /// <summary>
        /// Indicates if the trigger is enabled.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [SellaNex.Attributes.IFWComposer(IsBrowsable = true, Description = "Indicates if the trigger is enabled or not", DisplayedName = "Enabled", Category = "Initial view state")]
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

                // The default validation rejects a set to the current value, so handlers,
                // notification and EnabledChanged only fire on an actual change.
                if (ValidateEnabledChange(refOldValue, value))
                {
                    // The field is assigned before the handler, notification and observers run, so
                    // all of them read the new value through Enabled.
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

        /// <summary>
        /// Plain observers of EnabledChanged get old and new values; this is separate from the
        /// bubbling tree events.
        /// </summary>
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
            // Returning false for equal values is what stops repeated sets from re-raising events;
            // an override must keep that check or duplicates will fire.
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

        /// <summary>
        /// Indicates if the trigger is checked.
        /// </summary>
        [SellaNex.Attributes.IFWComposer(IsBrowsable = true, Description = "Indicates if the trigger is enabled or not", DisplayedName = "Checked", Category = "Initial view state")]
        [IFWViewModelInterfaceProperty]
        public bool IsChecked
        {
            get
            {
                return this.m_refIsChecked;
            }
            set
            {
                // get the old value
                bool refOldValue = this.m_refIsChecked;

                // Validation fails while disabled, so assigning IsChecked on a disabled toggle is
                // silently ignored and the value stays as it was.
                if (ValidateIsCheckedChange(refOldValue, value))
                {
                    // Stored before HandleIsCheckedChanged, which raises the Checked or Unchecked
                    // tree event, so tree handlers see the updated IsChecked.
                    this.m_refIsChecked = value;

                    // appel du handler
                    HandleIsCheckedChanged(refOldValue, this.m_refIsChecked);

                    // notifier la property
                    NotifyPropertyChanged("IsChecked");

                    // invocation des observers
                    RaiseIsCheckedChanged(refOldValue, this.m_refIsChecked);
                }
            }
        }

        /// <summary>
        /// Event raised when the checked status changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsCheckedChanged;

        protected void RaiseIsCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsCheckedChanged != null)
            {
                this.IsCheckedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Handler of the validation process of the change. This methods MUST be overriden by derived classes and allows to implement constraints rules.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns></returns>
        protected virtual bool ValidateIsCheckedChange(bool refOldValue, bool refRequestedValue)
        {
            // Both conditions are required: a real change and Enabled true. Disabling therefore
            // freezes the checked state until re-enabled.
            return ((refOldValue != refRequestedValue) && Enabled);
        }

        /// <summary>
        /// Handle actions linked to the change. This methods CAN be overriden by derived classes and allows to to post processing when the property changes succefully.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleIsCheckedChanged(bool refOldValue, bool refNewValue)
        {
            // The tree event is raised from the handler, before NotifyPropertyChanged and
            // IsCheckedChanged; an override that skips the base call loses Checked and Unchecked.
            if (refNewValue)
            {
                this.RaiseChecked();
            }
            else
            {
                this.RaiseUnchecked();
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Allume le composant.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Simulate a check of the button.")]
        [SellaNex.Attributes.IFWComposerAttribute(DisplayedName = "Check", Description = "Simulate a check of the button.", IsBrowsable = true, Category = "Toggle Button", SubCategory = " ", Family = " ")]
        public virtual void Check()
        {
            // Redundant with ValidateIsCheckedChange but keeps Check a no-op when disabled even if
            // a derived class relaxes validation.
            if (Enabled)
            {
                IsChecked = true;
            }
        }

        /// <summary>
        /// Eteint le composant.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Simulate an uncheck of the button.")]
        [SellaNex.Attributes.IFWComposerAttribute(DisplayedName = "Uncheck", Description = "Simulate an uncheck of the button.", IsBrowsable = true, Category = "Toggle Button", SubCategory = " ", Family = " ")]
        public virtual void Uncheck()
        {
            // Same guard as Check: a disabled toggle keeps its current state.
            if (Enabled)
            {
                IsChecked = false;
            }
        }

        [IFWViewModelInterfaceMethod(Description = "Enable the button.")]
        [SellaNex.Attributes.IFWComposerAttribute(DisplayedName = "Enable", Description = "Enable the button.", IsBrowsable = true, Category = "Toggle Button", SubCategory = " ", Family = " ")]
        public void Enable()
        {
            // Goes through the Enabled setter, so calling Enable when already enabled raises
            // nothing.
            Enabled = true;
        }

        [SellaNex.Attributes.IFWComposerAttribute(DisplayedName = "Disable", Description = "Disable the button.", IsBrowsable = true, Category = "Toggle Button", SubCategory = " ", Family = " ")]
        [IFWViewModelInterfaceMethod(Description = "Disable the button.")]
        public void Disable()
        {
            Enabled = false;
        }
        #endregion

        #region #1 Events
        /// <summary>
        /// Reference to Check tree event.
        /// </summary>
        static public IFWTreeEvent CheckedTreeEvent =
            new IFWTreeEvent("Checked", IFWRoutingMode.Bubbling);


        /// <summary>
        /// Allows to observe checked event.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the button is checked.")]
        [SellaNex.Attributes.IFWComposerAttribute(DisplayedName = "Is checked", Description = "Raised when the button is checked.", IsBrowsable = true, Category = "Toggle Button", SubCategory = " ", Family =" ")]
        public event SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler Checked
        {
            // Handlers are stored in the tree event system keyed by CheckedTreeEvent, not in a
            // delegate field.
            add
            {
                AddTreeEventHandler(CheckedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(CheckedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raise the event.
        /// </summary>
        protected void RaiseChecked()
        {
            RaiseEvent(new IFWTreeEventArgs(CheckedTreeEvent, this));
        }

        /// <summary>
        /// Reference to Unchecked tree event.
        /// </summary>
        static public IFWTreeEvent UncheckedTreeEvent =
            new IFWTreeEvent("Unchecked", IFWRoutingMode.Bubbling);


        /// <summary>
        /// Allows to observe UnChecked event.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the button is unchecked.")]
        [SellaNex.Attributes.IFWComposerAttribute(DisplayedName = "Is unchecked", Description = "Raised when the button is unchecked.", IsBrowsable = true, Category = "Toggle Button", SubCategory = " ", Family = " ")]
        public event SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler Unchecked
        {
            add
            {
                AddTreeEventHandler(UncheckedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(UncheckedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raise the event.
        /// </summary>
        protected void RaiseUnchecked()
        {
            RaiseEvent(new IFWTreeEventArgs(UncheckedTreeEvent, this));
        }


        #endregion
    }
}
