/*
 * Holds the four editable text labels of a default auto-confirm popup: the description, the time
 * unit, and the confirm and cancel buttons. Each label is a string property over a protected
 * field, and each setter follows the same order. It compares the new value with the stored one,
 * stores it, calls a virtual hook for subclasses, sends the base class's NotifyPropertyChanged
 * with the property name, and finally raises a typed event carrying the old and new values. If the
 * value is the same, none of these steps run.
 */
namespace SellaNex.Assets.Activities.AssetViews {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::SellaNex.Assets.Attributes;
    using global::SellaNex.Assets.AssetViews;
    using global::SellaNex.Assets.Activities.Contracts;
    using global::SellaNex.Attributes;
    using global::SellaNex.MVVM.ViewModel;
    using global::SellaNex.MVVM.ViewModel.Attributes;
    
    /// <summary>
    /// The first attribute ties this view model to the IIFWAutoConfirmActivity contract under the
    /// name "DefaultAutoConfirmPopup". The second exposes it as "Default" in the composer, with
    /// browsing enabled.
    /// </summary>
    [IFWAssetViewDefinition(Name = "DefaultAutoConfirmPopup", ContractType = typeof(global::SellaNex.Assets.Activities.Contracts.IIFWAutoConfirmActivity))]
    [IFWComposerAttribute(DisplayedName = "Default", IsBrowsable = true)]
    public class IFWAutoConfirmActivityViewVM : IFWAssetViewVM<global::SellaNex.Assets.Activities.Contracts.IIFWAutoConfirmActivity> {
        /// <summary>
        /// These are the defaults a fresh instance starts with. The description begins empty, while
        /// the other three labels begin with fixed English words until a setter replaces them.
        /// </summary>
        protected string m_refDescriptionLabel = "";
        protected string m_refTimeUnitLabel = "Seconds";
        protected string m_refConfirmButtonLabel = "Confirm";
        protected string m_refCancelButtonLabel = "Cancel";
        
        /// <summary>
        /// Event raised when the DescriptionLabel property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> DescriptionLabelChanged;
        
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Description Label", IsBrowsable = true)]
        public string DescriptionLabel {
            get {
                return m_refDescriptionLabel;
            }
            // The old value is captured before the comparison so that the hook and the event can
            // both report what the label was before the change.
            set {
                string refOldValue = m_refDescriptionLabel;
                // String inequality compares contents, so assigning an equal string, even a
                // different instance, does nothing. Assigning null when the field holds "" counts
                // as a change, and null is then stored.
                if ((m_refDescriptionLabel != value)) {
                    m_refDescriptionLabel = value;
                    // The hook runs after the field is updated but before any notification. An
                    // override therefore reads the new value through the property and can prepare
                    // dependent state before bound listeners react.
                    HandleDescriptionLabelChanged(refOldValue, m_refDescriptionLabel);
                    NotifyPropertyChanged("DescriptionLabel");
                    // The typed event fires last, after the name-based notification, and gives
                    // subscribers both values without them having to keep their own copy of the
                    // previous label.
                    RaiseDescriptionLabelChanged(refOldValue, m_refDescriptionLabel);
                }
            }
        }
        
        /// <summary>
        /// Raise the DescriptionLabelChanged event
        /// </summary>
        protected void RaiseDescriptionLabelChanged(string refOldValue, string refNewValue) {
            // Without subscribers the event field is null, so the check skips building the
            // argument object entirely.
            if ((this.DescriptionLabelChanged != null)) {
                this.DescriptionLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Handles changes for the DescriptionLabel property
        /// </summary>
        protected virtual void HandleDescriptionLabelChanged(string refOldValue, string refNewValue) {
        }
        
        /// <summary>
        /// Event raised when the TimeUnitLabel property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> TimeUnitLabelChanged;
        
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Time Unit Label", IsBrowsable = true)]
        public string TimeUnitLabel {
            get {
                return m_refTimeUnitLabel;
            }
            set {
                string refOldValue = m_refTimeUnitLabel;
                // The same compare, store, hook, notify and raise order as DescriptionLabel
                // applies here. The default "Seconds" stays until a different string is assigned.
                if ((m_refTimeUnitLabel != value)) {
                    m_refTimeUnitLabel = value;
                    HandleTimeUnitLabelChanged(refOldValue, m_refTimeUnitLabel);
                    NotifyPropertyChanged("TimeUnitLabel");
                    RaiseTimeUnitLabelChanged(refOldValue, m_refTimeUnitLabel);
                }
            }
        }
        
        /// <summary>
        /// Raise the TimeUnitLabelChanged event
        /// </summary>
        protected void RaiseTimeUnitLabelChanged(string refOldValue, string refNewValue) {
            if ((this.TimeUnitLabelChanged != null)) {
                this.TimeUnitLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Handles changes for the TimeUnitLabel property
        /// </summary>
        protected virtual void HandleTimeUnitLabelChanged(string refOldValue, string refNewValue) {
        }
        
        /// <summary>
        /// Event raised when the ConfirmButtonLabel property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> ConfirmButtonLabelChanged;
        
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Confirm Button Label", IsBrowsable = true)]
        public string ConfirmButtonLabel {
            get {
                return m_refConfirmButtonLabel;
            }
            set {
                string refOldValue = m_refConfirmButtonLabel;
                // Because the early comparison guards everything, assigning "Confirm" to a fresh
                // instance raises nothing, since it already equals the default.
                if ((m_refConfirmButtonLabel != value)) {
                    m_refConfirmButtonLabel = value;
                    HandleConfirmButtonLabelChanged(refOldValue, m_refConfirmButtonLabel);
                    NotifyPropertyChanged("ConfirmButtonLabel");
                    RaiseConfirmButtonLabelChanged(refOldValue, m_refConfirmButtonLabel);
                }
            }
        }
        
        /// <summary>
        /// Raise the ConfirmButtonLabelChanged event
        /// </summary>
        protected void RaiseConfirmButtonLabelChanged(string refOldValue, string refNewValue) {
            if ((this.ConfirmButtonLabelChanged != null)) {
                this.ConfirmButtonLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Handles changes for the ConfirmButtonLabel property
        /// </summary>
        protected virtual void HandleConfirmButtonLabelChanged(string refOldValue, string refNewValue) {
        }
        
        /// <summary>
        /// Event raised when the CancelButtonLabel property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> CancelButtonLabelChanged;
        
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Cancel Button Label", IsBrowsable = true)]
        public string CancelButtonLabel {
            get {
                return m_refCancelButtonLabel;
            }
            set {
                string refOldValue = m_refCancelButtonLabel;
                // The cancel label follows the same sequence. Each of the four labels has its own
                // event and hook, so a change to one never notifies listeners of another.
                if ((m_refCancelButtonLabel != value)) {
                    m_refCancelButtonLabel = value;
                    HandleCancelButtonLabelChanged(refOldValue, m_refCancelButtonLabel);
                    NotifyPropertyChanged("CancelButtonLabel");
                    RaiseCancelButtonLabelChanged(refOldValue, m_refCancelButtonLabel);
                }
            }
        }
        
        /// <summary>
        /// Raise the CancelButtonLabelChanged event
        /// </summary>
        protected void RaiseCancelButtonLabelChanged(string refOldValue, string refNewValue) {
            // Subscribers receive this view model as the sender, along with the previous and
            // current cancel text, in that order.
            if ((this.CancelButtonLabelChanged != null)) {
                this.CancelButtonLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Handles changes for the CancelButtonLabel property
        /// </summary>
        protected virtual void HandleCancelButtonLabelChanged(string refOldValue, string refNewValue) {
        }
    }
}
