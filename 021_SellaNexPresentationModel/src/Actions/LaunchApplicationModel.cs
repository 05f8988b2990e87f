/*
 * Models an action that launches an application, holding an application URI (a PropertyValueModel)
 * and a parameters string. Each property setter runs the same sequence: an overridable validation,
 * storing the field, an overridable handle hook, NotifyPropertyChanged with old and new values,
 * then a typed change event. FillPropertiesFrom copies both values from another instance, cloning
 * the URI through the services locator. The mashup builder and injector finalization steps pass
 * the URI through the context and assign the result back through the setter, so any replacement
 * raises the usual notifications.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Actions
{
    public class LaunchApplicationModel : ActionModel
    {
        #region Fields

        /// <summary>
        /// Holds a PropertyValueModel rather than text, and is null until something is assigned.
        /// </summary>
        protected PropertyValueModel m_strApplicationUri = null;

        protected string m_strParameters = null;
        #endregion

        #region Properties

        public PropertyValueModel ApplicationUri
        {
            get { return m_strApplicationUri; }

            set
            {
                // The old value is captured before the field changes so the hook and both
                // notifications can report the previous value.
                var refOldValue = m_strApplicationUri;

                // The field is assigned before the hook and notifications run, so handlers that
                // read ApplicationUri see the new value.
                if (this.ValidateApplicationUriChange(refOldValue, value))
                {
                    m_strApplicationUri = value;

                    this.HandleApplicationUriChanged(refOldValue, m_strApplicationUri);

                    this.NotifyPropertyChanged("ApplicationUri", refOldValue, value);

                    this.RaiseApplicationUriChanged(refOldValue, m_strApplicationUri);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PropertyValueModel> ApplicationUriChanged;

        protected void RaiseApplicationUriChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // With no subscribers the delegate is null, and the event is skipped.
            if (this.ApplicationUriChanged != null)
            {
                this.ApplicationUriChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }

        public string Parameters
        {
            get { return m_strParameters; }

            set
            {
                var refOldValue = m_strParameters;
                
                // With the default validation, assigning a string equal to the stored one,
                // including null over null, changes nothing and raises no events.
                if (this.ValidateParametersChange(refOldValue, value))
                {
                    m_strParameters = value;

                    this.HandleParametersChanged(refOldValue, m_strParameters);

                    this.NotifyPropertyChanged("Parameters", refOldValue, value);

                    this.RaiseParametersChanged(refOldValue, m_strParameters);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ParametersChanged;

        protected void RaiseParametersChanged(string refOldValue, string refNewValue)
        {
            if (this.ParametersChanged != null)
            {
                this.ParametersChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Methods

        protected virtual bool ValidateApplicationUriChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            // This compares references, so a different PropertyValueModel instance with identical
            // content still counts as a change.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        protected virtual void HandleApplicationUriChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
        }
    
        protected virtual bool ValidateParametersChange(string refOldValue, string refRequestedValue)
        {
            // The string operator == compares contents, so two distinct instances of the same text
            // count as no change.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleParametersChanged(string refOldValue, string refNewValue)
        {
        }

        protected override void FillPropertiesFrom(Object refObj, IIFWServicesLocator refServicesLocator)
        {
            // Base properties are filled first. The two properties below are copied only when the
            // source is a LaunchApplicationModel.
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is LaunchApplicationModel)
            {
                var refModel = refObj as LaunchApplicationModel;

                // A null source URI leaves the current URI as it is instead of clearing it.
                if (refModel.ApplicationUri != null)
                {
                    // Cloning gives this model its own URI instance. The `as` cast yields null if
                    // the clone is not a PropertyValueModel.
                    this.ApplicationUri = refModel.ApplicationUri.Clone(refServicesLocator) as PropertyValueModel;
                }

                this.Parameters = refModel.Parameters;
            }
        }

        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);

            // Assignment goes through the setter, so if the context returns the same instance, no
            // change events fire.
            this.ApplicationUri = refContext.ProcessPropertyValue(ApplicationUri);
        }

        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);

            this.ApplicationUri = refContext.ProcessPropertyValue(ApplicationUri);
        }
        #endregion
    }
}
