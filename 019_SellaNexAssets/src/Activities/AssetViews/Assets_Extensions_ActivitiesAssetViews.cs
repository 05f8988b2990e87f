/*
 * Defines the view models for a confirm popup and a message-box popup. Each registers as a named
 * asset view for its activity contract and exposes bindable labels, plus a message-box type. Every
 * property setter follows one pattern: it skips values equal to the stored one, stores the new
 * value, and calls a protected virtual Handle hook. It then calls the base NotifyPropertyChanged
 * with the property name and raises a typed event carrying the old and new values.
 */
using System;
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.Assets.Activities.Contracts;
using SellaNex.Assets.AssetViews;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Activities.AssetViews
{
    /// <summary>
    /// Registered under the name "DefaultConfirmPopup" for IIFWConfirmActivity, and shown in the
    /// composer as "Default". It holds three texts: a description and the labels of the two
    /// buttons.
    /// </summary>
    [IFWAssetViewDefinition(Name = "DefaultConfirmPopup", ContractType = typeof(IIFWConfirmActivity))]
    [IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    public class IFWConfirmActivityViewVM : IFWAssetViewVM<IIFWConfirmActivity>
    {
        /// <summary>
        /// Starts empty, so a popup with no description set shows an empty string rather than null.
        /// </summary>
        protected string m_refDescriptionLabel = "";
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Description Label", IsBrowsable = true)]
        public string DescriptionLabel
        {
            get { return m_refDescriptionLabel; }
            // The old value is captured before the compare so that the hook, the notification and
            // the event all get the pair. The compare uses string value equality: setting
            // "Confirm" again on a fresh instance does nothing, while "Confirm" to "Yes" notifies
            // with ("Confirm", "Yes"). Null is accepted and counts as a change from any non-null
            // text.
            set
            {
                string refOldValue = m_refDescriptionLabel;

                if (m_refDescriptionLabel != value)
                {
                    m_refDescriptionLabel = value;

                    // The field is already updated when the hook runs, so an override sees the new
                    // state. Handlers of the typed event run last, after the name-based
                    // notification.
                    this.HandleDescriptionLabelChanged(refOldValue, m_refDescriptionLabel);
                    NotifyPropertyChanged("DescriptionLabel");
                    this.RaiseDescriptionLabelChanged(refOldValue, m_refDescriptionLabel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> DescriptionLabelChanged;

        /// <summary>
        /// With no subscribers the delegate is null and nothing is raised. The sender passed is
        /// always this view model.
        /// </summary>
        protected void RaiseDescriptionLabelChanged(string refOldValue, string refNewValue)
        {
            if (DescriptionLabelChanged != null)
            {
                DescriptionLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty by default. Subclasses override it to react to a new description before any
        /// listener is told.
        /// </summary>
        protected virtual void HandleDescriptionLabelChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Default text for the confirm button until a caller sets another label.
        /// </summary>
        protected string m_refConfirmButtonLabel = "Confirm";
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Confirm Button Label", IsBrowsable = true)]
        public string ConfirmButtonLabel
        {
            get { return m_refConfirmButtonLabel; }
            set
            {
                string refOldValue = m_refConfirmButtonLabel;

                if (m_refConfirmButtonLabel != value)
                {
                    m_refConfirmButtonLabel = value;

                    this.HandleConfirmButtonLabelChanged(refOldValue, m_refConfirmButtonLabel);
                    NotifyPropertyChanged("ConfirmButtonLabel");
                    this.RaiseConfirmButtonLabelChanged(refOldValue, m_refConfirmButtonLabel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ConfirmButtonLabelChanged;

        protected void RaiseConfirmButtonLabelChanged(string refOldValue, string refNewValue)
        {
            if (ConfirmButtonLabelChanged != null)
            {
                ConfirmButtonLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleConfirmButtonLabelChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Default text for the cancel button; it follows the same setter, hook and event pattern
        /// as the confirm label.
        /// </summary>
        protected string m_refCancelButtonLabel = "Cancel";
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Cancel Button Label", IsBrowsable = true)]
        public string CancelButtonLabel
        {
            get { return m_refCancelButtonLabel; }
            set
            {
                string refOldValue = m_refCancelButtonLabel;

                if (m_refCancelButtonLabel != value)
                {
                    m_refCancelButtonLabel = value;

                    this.HandleCancelButtonLabelChanged(refOldValue, m_refCancelButtonLabel);
                    NotifyPropertyChanged("CancelButtonLabel");
                    this.RaiseCancelButtonLabelChanged(refOldValue, m_refCancelButtonLabel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> CancelButtonLabelChanged;

        protected void RaiseCancelButtonLabelChanged(string refOldValue, string refNewValue)
        {
            if (CancelButtonLabelChanged != null)
            {
                CancelButtonLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleCancelButtonLabelChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Holds no logic. Every starting value comes from the field initializers above, which run
        /// before this body.
        /// </summary>
        public IFWConfirmActivityViewVM()
        {
        }
    }

    /// <summary>
    /// Registered as "DefaultMessageBoxPopup" for IIFWMessageBoxActivity. It carries a message, a
    /// box type and a single close-button label, using the same setter pattern as the confirm view
    /// model.
    /// </summary>
    [IFWAssetViewDefinition(Name = "DefaultMessageBoxPopup", ContractType = typeof(IIFWMessageBoxActivity))]
    public class IFWMessageBoxActivityViewVM : IFWAssetViewVM<IIFWMessageBoxActivity>
    {
        protected string m_refMessageLabel = "";
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Message Label", IsBrowsable = true)]
        public string MessageLabel
        {
            get { return m_refMessageLabel; }
            set
            {
                string refOldValue = m_refMessageLabel;

                if (m_refMessageLabel != value)
                {
                    m_refMessageLabel = value;

                    this.HandleMessageLabelChanged(refOldValue, m_refMessageLabel);
                    NotifyPropertyChanged("MessageLabel");
                    this.RaiseMessageLabelChanged(refOldValue, m_refMessageLabel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> MessageLabelChanged;

        protected void RaiseMessageLabelChanged(string refOldValue, string refNewValue)
        {
            if (MessageLabelChanged != null)
            {
                MessageLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleMessageLabelChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Has no initializer, so it starts at the default value of MessageBoxType, the member
        /// equal to zero. Assigning that same value on a fresh instance therefore raises nothing.
        /// </summary>
        protected MessageBoxType m_refType;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Message Box Type", IsBrowsable = true)]
        public MessageBoxType Type
        {
            get { return m_refType; }
            set
            {
                MessageBoxType refOldValue = m_refType;

                // Enum values are compared by their underlying value, so only a real switch of
                // type reaches the hook and events.
                if (m_refType != value)
                {
                    m_refType = value;

                    this.HandleTypeChanged(refOldValue, m_refType);
                    NotifyPropertyChanged("Type");
                    this.RaiseTypeChanged(refOldValue, m_refType);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<MessageBoxType> TypeChanged;

        protected void RaiseTypeChanged(MessageBoxType refOldValue, MessageBoxType refNewValue)
        {
            if (TypeChanged != null)
            {
                TypeChanged(this, new IFWPropertyChangedEventArgs<MessageBoxType>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleTypeChanged(MessageBoxType refOldValue, MessageBoxType refNewValue)
        {
        }

        /// <summary>
        /// Defaults to "OK"; it is the only button label this popup exposes.
        /// </summary>
        protected string m_refCloseButtonLabel = "OK";
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Close Button Label", IsBrowsable = true)]
        public string CloseButtonLabel
        {
            get { return m_refCloseButtonLabel; }
            set
            {
                string refOldValue = m_refCloseButtonLabel;

                if (m_refCloseButtonLabel != value)
                {
                    m_refCloseButtonLabel = value;

                    this.HandleCloseButtonLabelChanged(refOldValue, m_refCloseButtonLabel);
                    NotifyPropertyChanged("CloseButtonLabel");
                    this.RaiseCloseButtonLabelChanged(refOldValue, m_refCloseButtonLabel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> CloseButtonLabelChanged;

        protected void RaiseCloseButtonLabelChanged(string refOldValue, string refNewValue)
        {
            if (CloseButtonLabelChanged != null)
            {
                CloseButtonLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleCloseButtonLabelChanged(string refOldValue, string refNewValue)
        {
        }

        public IFWMessageBoxActivityViewVM()
        {
        }
    }
}
