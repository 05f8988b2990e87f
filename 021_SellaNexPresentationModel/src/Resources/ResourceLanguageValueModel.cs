/*
 * Models one named value of a resource for a language: a name, a child property value model and a
 * flag for whether the resource lies outside the project folder. Name and Value changes pass
 * through virtual validation, a virtual hook, a generic change notification and a typed event in
 * that order, while IsExternal only notifies. Cloning copies the name and deep-copies the value
 * with the caller's services locator, and the mashup builder and injector passes each replace the
 * value with what their context's processing returns.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Resources
{
    public class ResourceLanguageValueModel : AbstractModel
    {
        #region Attributes

        protected string m_strName;

        protected PropertyValueModel m_refValue;

        /// <summary>
        /// Backing field of IsExternal; it stays false until set.
        /// </summary>
        protected bool m_refIsExternal;
        #endregion

        #region Properties

        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                string refOldValue = m_strName;

                if (ValidateNameChange(refOldValue, value))
                {
                    m_strName = value;

                    HandleNameChanged(refOldValue, m_strName);
                    NotifyPropertyChanged("Name", refOldValue, value);
                    RaiseNameChanged(refOldValue, m_strName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> NameChanged;
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null) NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        [IFWRegisterChild]
        public PropertyValueModel Value
        {
            get
            {
                return m_refValue;
            }
            set
            {
                PropertyValueModel refOldValue = m_refValue;

                // Accepts the assignment only if the default or overriding check reports a change;
                // null is allowed and clears the child value.
                if (ValidateValueChange(refOldValue, value))
                {
                    m_refValue = value;

                    HandleValueChanged(refOldValue, m_refValue);
                    NotifyPropertyChanged("Value", refOldValue, value);
                    RaiseValueChanged(refOldValue, m_refValue);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PropertyValueModel> ValueChanged;

        /// <summary>
        /// Indicates if the resource is external to the project (whether it is inside the project folder or not)
        /// </summary>
        public bool IsExternal
        {
            get
            {
                return m_refIsExternal;
            }
            set
            {
                // Unlike Name and Value, this has no validation hook or typed event; only the
                // generic notification fires, and only on a real change.
                if (m_refIsExternal != value)
                {
                    m_refIsExternal = value;
                    NotifyPropertyChanged("IsExternal");
                }
            }
        }

        protected void RaiseValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (ValueChanged != null) ValueChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
        }
        #endregion

        #region Validations

        protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual bool ValidateValueChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            // Uses the != operator on the two models, so reassigning the value already held is
            // ignored and raises nothing.
            return refOldValue != refRequestedValue;
        }
        #endregion

        #region Handlings

        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
        }
        #endregion

        #region Cloner
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is ResourceLanguageValueModel)
            {
                ResourceLanguageValueModel refItemToClone = refObj as ResourceLanguageValueModel;

                this.Name = refItemToClone.Name;
                // Clearing first makes the target end with no value when the source has none,
                // instead of keeping its previous one; this step fires change events if the target
                // held a value.
                this.Value = null;
                // The source's value is cloned with the same services locator, so the two models
                // do not share that instance; if the clone is not a PropertyValueModel, the as
                // cast yields null and Value stays cleared.
                if (null != refItemToClone.Value)
                    this.Value = (refItemToClone.Value.Clone(refServicesLocator) as PropertyValueModel);
            }
        }
        #endregion
        #region -- Private method
        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);

            // Assigned through the setter, so when processing returns a different model the usual
            // value notification and event fire.
            this.Value = refContext.ProcessPropertyValue(this.Value);
        }

        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);

            // Same replacement as in the builder pass, driven by the injector's context.
            this.Value = refContext.ProcessPropertyValue(this.Value);
        }
        #endregion
    }
}
