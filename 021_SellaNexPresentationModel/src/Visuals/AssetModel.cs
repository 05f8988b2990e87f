/*
 * An asset visual model holding an optional type string, an optional domain value and a URI value.
 * Each of the three setters runs the same order: validate, run a change hook, notify the property
 * change, then raise a typed event. The URI hook moves referencer registration and the
 * ObsoleteValueNotified and DataChanged subscriptions from the old value to the new one. As a
 * result, a URI value that reports itself obsolete clears the URI, and its data changes bubble up
 * the tree as UriValueChanged. Cloning shares type and domain but clones the URI, and mashup
 * finalization replaces the URI with what the context returns.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.ModelListeners;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Presentation.Model.Visuals
{
    public class AssetModel : ContainableVisualModel
    {
        /// <summary>
        /// Static and shared by every instance; with bubbling routing, a raised event travels from
        /// this model up through its ancestors.
        /// </summary>
        public static IFWTreeEvent UriValueChangedTreeEvent = new IFWTreeEvent("UriValueChanged", IFWRoutingMode.Bubbling);

        /// <summary>
        /// Facultatif.
        /// </summary>
        protected string m_strType;
        public string Type
        {
            get { return m_strType; }
            set
            {
                string oldValue = m_strType;
                // The default validation rejects an equal value, so assigning the current type
                // again runs no hook, notification or event; string != compares by value, so "a"
                // over "a" is skipped.
                if (ValidateTypeChange(oldValue, value))
                {
                    // Interning makes equal type strings share one instance; null stays null
                    // because String.Intern cannot take it.
                    m_strType = (null != value) ? String.Intern(value) : null;
                    HandleTypeChanged(oldValue, m_strType);

                    NotifyPropertyChanged("Type", oldValue, value);

                    RaiseTypeChanged(oldValue, m_strType);
                }
            }
        }
        /// <summary>
        /// Explicit backing delegate so RaiseTypeChanged can test for subscribers and invoke them
        /// directly.
        /// </summary>
        private IFWPropertyChangedEventHandler<string> m_typeChangedHandler;
        public event IFWPropertyChangedEventHandler<string> TypeChanged
        {
            add { m_typeChangedHandler += value; }
            remove { m_typeChangedHandler -= value; }
        }
        /// <summary>
        /// Called last in the setter, so handlers already see the new value in Type.
        /// </summary>
        protected void RaiseTypeChanged(string refOldValue, string refNewValue)
        {
            if (null != m_typeChangedHandler)
            {
                m_typeChangedHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Facultatif.
        /// </summary>
        protected PropertyValueModel m_strDomain;
        public PropertyValueModel Domain
        {
            get { return m_strDomain; }
            set
            {
                PropertyValueModel oldValue = m_strDomain;
                // Assigning the current domain again is rejected by the default validation, and
                // nothing after it runs.
                if (ValidateDomainChange(oldValue, value))
                {
                    m_strDomain = value;
                    HandleDomainChanged(oldValue, m_strDomain);

                    NotifyPropertyChanged("Domain", oldValue, m_strDomain);

                    RaiseDomainChanged(oldValue, m_strDomain);
                }
            }
        }
        private IFWPropertyChangedEventHandler<PropertyValueModel> m_domainChangedHandler;
        public event IFWPropertyChangedEventHandler<PropertyValueModel> DomainChanged
        {
            add { m_domainChangedHandler += value; }
            remove { m_domainChangedHandler -= value; }
        }
        protected void RaiseDomainChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (null != m_domainChangedHandler)
            {
                m_domainChangedHandler(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// URI
        /// </summary>
        protected PropertyValueModel m_refUri;
        [IFWRegisterChildAttribute]
        public PropertyValueModel Uri
        {
            get { return m_refUri; }
            set
            {
                PropertyValueModel oldValue = m_refUri;
                // Same-value assignments stop here, so the old value is never detached and
                // reattached for a no-op set.
                if (ValidateUriChange(oldValue, value))
                {
                    m_refUri = value;
                    // Subscriptions move before the notification and event, so listeners reacting
                    // to UriChanged already see the new value wired to this model.
                    HandleUriChanged(oldValue, m_refUri);

                    NotifyPropertyChanged("Uri", oldValue, value);

                    RaiseUriChanged(oldValue, m_refUri);
                }
            }
        }
        private IFWPropertyChangedEventHandler<PropertyValueModel> m_refUriChangedHandler;
        public event IFWPropertyChangedEventHandler<PropertyValueModel> UriChanged
        {
            add { m_refUriChangedHandler += value; }
            remove { m_refUriChangedHandler -= value; }
        }
        protected void RaiseUriChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (null != m_refUriChangedHandler)
            {
                m_refUriChangedHandler(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }
        public event IFWTreeEventHandler<IFWTreeEventArgs<object>> UriValueChanged
        {
            add { AddTreeEventHandler(UriValueChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(UriValueChangedTreeEvent, value); }
        }
        /// <summary>
        /// The payload is the current Uri, which may be null if it was just cleared.
        /// </summary>
        protected void RaiseUriValueChanged()
        {
            this.RaiseEvent(new IFWTreeEventArgs<object>(UriValueChangedTreeEvent, this, this.Uri));
        }
        /// <summary>
        /// Setting Uri to null goes through the setter, whose hook unsubscribes this handler and
        /// removes this model as a referencer.
        /// </summary>
        private void OnUriObsoleteValueNotified(IFWTreeViewModel refSource, IFWTreeEventArgs<PropertyValueModel> refArgs)
        {
            Uri = null;
        }
        /// <summary>
        /// Any data change inside the URI value is re-raised as this model's bubbling
        /// UriValueChanged tree event.
        /// </summary>
        protected void OnUriValueDataChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> refArgs)
        {
            RaiseUriValueChanged();
        }
        #region Validations
        /// <summary>
        /// Overridable: returning false makes the Type setter ignore the assignment entirely.
        /// </summary>
        protected virtual bool ValidateTypeChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual bool ValidateDomainChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual bool ValidateUriChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion
        #region Gestion des changements de valeurs
        protected virtual void HandleTypeChanged(string refOldValue, string refNewValue)
        {

        }
        protected virtual void HandleDomainChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // The domain change is forwarded only when a model listener is set, and that listener
            // is used through IAssetModelListener.
            if (null != ModelListener)
                (ModelListener as IAssetModelListener).NotifyDomainChanged(refOldValue, refNewValue);
        }
        protected virtual void HandleUriChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // Undo everything attached to the previous URI, so an old value no longer reports its
            // changes to this model.
            if (null != refOldValue)
            {
                refOldValue.RemoveReferencer(this);

                refOldValue.ObsoleteValueNotified -= OnUriObsoleteValueNotified;
                refOldValue.DataChanged -= OnUriValueDataChanged;
            }

            if (null != refNewValue)
            {
                // Register this model as a referencer of the new URI and listen for its
                // obsolescence and data changes.
                refNewValue.AddReferencer(this);

                refNewValue.ObsoleteValueNotified += OnUriObsoleteValueNotified;
                refNewValue.DataChanged += OnUriValueDataChanged;
            }
        }
        #endregion

        #region Nettoyage des références
        protected override void UnreferenceModel(AbstractModel refModel)
        {
            // When the model being released is the current URI, it is cleared through the setter
            // so its subscriptions are undone before the base cleanup runs.
            if (refModel == Uri)
            {
                Uri = null;
            }

            base.UnreferenceModel(refModel);
        }
        #endregion

        #region Clonage de l'objet
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is AssetModel)
            {
                AssetModel lRefModel = refObj as AssetModel;
                // Type and Domain are assigned from the source as they are, so Domain becomes the
                // same PropertyValueModel instance as the source's.
                Type = lRefModel.Type;
                Domain = lRefModel.Domain;

                // Clearing first detaches any existing URI; if the source has none, this model
                // ends with none.
                Uri = null;
                if (null != lRefModel.Uri)
                    Uri = lRefModel.Uri.Clone(refServicesLocator) as PropertyValueModel;
            }
        }
        #endregion

        #region Gestion du Mashup
        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);
            // The context's result replaces the URI; if it returns the same instance, the setter's
            // validation turns this into a no-op.
            Uri = refContext.ProcessPropertyValue(Uri);
        }

        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);
            Uri = refContext.ProcessPropertyValue(Uri);
        }
        #endregion

    }
}
