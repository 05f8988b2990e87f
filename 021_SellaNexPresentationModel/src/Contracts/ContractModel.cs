/*
 * Represents a contract node in the presentation model tree with a type string, a domain string
 * and a Uri value model. Each is set through the same pipeline: validate, store, handle, notify,
 * then raise a typed event. The Uri child is wired so that its data changes are re-raised as a
 * UriValueChanged tree event and its obsolescence clears the reference. Copying from another
 * contract clones the Uri through the services locator, and mashup builder and injector passes
 * replace the Uri with the processed value.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Presentation.Model.Contracts
{
    public class ContractModel : CompositeModel
    {
        public string Type
        {
            get
            {
                return m_strType;
            }
            set
            {
                var refOldValue = m_strType;
                // Nothing happens unless validation passes; the default validator rejects an
                // unchanged value, so assigning the same string fires no events. The field is
                // stored before HandleTypeChanged, so overrides already read the new value through
                // the property.
                if (ValidateTypeChange(refOldValue, value))
                {
                    m_strType = value;
                    HandleTypeChanged(refOldValue, m_strType);
                    NotifyPropertyChanged("Type", refOldValue, value);
                    RaiseTypeChanged(refOldValue, m_strType);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> TypeChanged;

        protected void RaiseTypeChanged(string refOldValue, string refNewValue)
        {
            if(TypeChanged != null)
            {
                TypeChanged(this, new IFWPropertyChangedEventArgs<string> (refOldValue, refNewValue));
            }
        }

        public string Domain
        {
            get
            {
                return m_strDomain;
            }
            set
            {
                var refOldValue = m_strDomain;
                if (ValidateDomainChange(refOldValue, value))
                {
                    m_strDomain = value;
                    HandleDomainChanged(refOldValue, m_strDomain);
                    NotifyPropertyChanged("Domain", refOldValue, value);
                    RaiseDomainChanged(refOldValue, m_strDomain);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> DomainChanged;

        protected void RaiseDomainChanged(string refOldValue, string refNewValue)
        {
            if(DomainChanged != null)
            {
                DomainChanged(this, new IFWPropertyChangedEventArgs<string> (refOldValue, refNewValue));
            }
        }

        [IFWRegisterChild]
        public PropertyValueModel Uri
        {
            get
            {
                return m_refUri;
            }
            set
            {
                var refOldValue = m_refUri;
                if (ValidateUriChange(refOldValue, value))
                {
                    m_refUri = value;
                    // The handler runs before any notification, so event subscriptions have moved
                    // from the old model to the new one before listeners react.
                    HandleUriChanged(refOldValue, m_refUri);
                    NotifyPropertyChanged("Uri", refOldValue, value);
                    RaiseUriChanged(refOldValue, m_refUri);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<PropertyValueModel> UriChanged;

        protected void RaiseUriChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if(UriChanged != null)
            {
                UriChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel> (refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The static field gives one tree event identity shared by every instance, created with
        /// bubbling routing.
        /// </summary>
        public static IFWTreeEvent UriValueChangedTreeEvent = new IFWTreeEvent("UriValueChanged", IFWRoutingMode.Bubbling);
        public event IFWTreeEventHandler<IFWTreeEventArgs<object>> UriValueChanged
        {
            add { AddTreeEventHandler(UriValueChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(UriValueChangedTreeEvent, value); }
        }
        protected void RaiseUriValueChanged()
        {
            // The payload is the Uri held at the moment of raising, not the one that changed data.
            RaiseEvent(new IFWTreeEventArgs<object> (UriValueChangedTreeEvent, this, this.Uri));
        }

        private void OnUriObsoleteValueNotified(IFWTreeViewModel refSource, IFWTreeEventArgs<PropertyValueModel> refArgs)
        {
            // Clearing through the setter makes HandleUriChanged unsubscribe both handlers from
            // the obsolete model and raises UriChanged with the old value and null.
            Uri = null;
        }
        protected void OnUriValueDataChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> refArgs)
        {
            RaiseUriValueChanged();
        }

        protected virtual bool ValidateTypeChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual bool ValidateDomainChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual bool ValidateUriChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            // Any value that the != operator reports as different replaces the current Uri,
            // including null.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleTypeChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleDomainChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleUriChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // Either side may be null: the first assignment from null only subscribes, and
            // clearing to null only unsubscribes.
            if(refOldValue != null)
            {
                refOldValue.ObsoleteValueNotified -= this.OnUriObsoleteValueNotified;
                refOldValue.DataChanged -= this.OnUriValueDataChanged;
            }
            if(refNewValue != null)
            {
                refNewValue.ObsoleteValueNotified += this.OnUriObsoleteValueNotified;
                refNewValue.DataChanged += this.OnUriValueDataChanged;
            }
        }

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            ContractModel c = refObj as ContractModel;

            if (c != null)
            {
                // Assigning through the properties means validation, handlers and change events
                // all run for the copied values.
                Domain = c.Domain;
                Type = c.Type;
                // The Uri is cleared first so a source without a Uri does not leave this contract
                // with its previous one. The clone gives this contract its own instance instead of
                // sharing the source's child. If the clone is not a PropertyValueModel, the cast
                // yields null.
                Uri = null;
                if (c.Uri != null)
                {
                    Uri = c.Uri.Clone(refServicesLocator) as PropertyValueModel;
                }
            }
        }

        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);
            // Base processing runs first. The context's result is then assigned through the
            // setter, so a different returned instance is rewired and announced.
            this.Uri = refContext.ProcessPropertyValue(this.Uri);
        }

        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);
            this.Uri = refContext.ProcessPropertyValue(this.Uri);
        }

        public override string GetFullPath()
        {
            if (this.Parent is MashupSharedContractModel)
            {
                return "mashup://sharedcontracts/" + this.Name;
            } 
            else
            {
                return "player://contracts/" + this.Name;
            }
        }

        /// <summary>
        /// Writing these protected fields directly from a subclass bypasses validation, Uri event
        /// wiring and change notifications.
        /// </summary>
        protected string m_strType;
        protected string m_strDomain;
        protected PropertyValueModel m_refUri;
    }
}
