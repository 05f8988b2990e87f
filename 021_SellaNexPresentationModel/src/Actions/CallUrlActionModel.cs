/*
 * Action model that carries a single Url property value, stored as a PropertyValueModel rather
 * than a plain string. The Url setter follows a fixed sequence: check against the current value,
 * store it, run the overridable change hook, send the generic property notification, then raise
 * the typed UrlChanged event. Copying from another instance and both mashup finalization passes
 * write through that same setter, so each accepted replacement produces the same notifications.
 */
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Actions
{
    public class CallUrlActionModel : ActionModel
    {
        #region Url Property


        /// <summary>
        /// Url of called Mashup
        /// </summary>
        public PropertyValueModel Url
        {
            get
            {
                return m_strUrl;
            }
            set
            {
                PropertyValueModel refOldValue = m_strUrl;
                // The field is written before HandleUrlChanged runs, so an override of the hook
                // already sees the new value in m_strUrl. A refused value leaves the field
                // untouched and raises nothing.
                if (ValidateUrlChange(refOldValue, value))
                {
                    m_strUrl = value;
                    HandleUrlChanged(refOldValue, m_strUrl);

                    NotifyPropertyChanged("Url", refOldValue, value);
                    RaiseUrlChanged(refOldValue, m_strUrl);
                }
            }
        }

        /// <summary>
        /// Url of called Mashup
        /// </summary>
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<PropertyValueModel> UrlChanged;
        protected void RaiseUrlChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (UrlChanged != null)
            {
                this.UrlChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateUrlChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            // By default a value that compares equal with != to the current one is refused, so
            // reassigning the same value fires no events; overrides can add further checks.
            return (refOldValue != refRequestedValue);
        }
        protected virtual void HandleUrlChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
        }

        #endregion Url Property

        protected PropertyValueModel m_strUrl;

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is CallUrlActionModel)
            {
                var givenCallUrlAction = refObj as CallUrlActionModel;
                if (givenCallUrlAction != null)
                {
                    // When the source's Url is null the current Url is kept rather than cleared.
                    // Otherwise a clone made with the given services locator is assigned, so this
                    // instance does not take the source's object.
                    if (givenCallUrlAction.Url != null)
                        Url = givenCallUrlAction.Url.Clone(refServicesLocator) as PropertyValueModel;
                }
            }
        }

        /// <summary>
        /// Both finalization passes run the base processing first, then replace Url with the
        /// context's processed value through the setter, so change events fire only when the result
        /// passes the check.
        /// </summary>
        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);

            Url = refContext.ProcessPropertyValue(Url);
        }

        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);

            Url = refContext.ProcessPropertyValue(Url);
        }
    }
}
