/*
 * Maps one named parameter of an InvokeServiceModel action onto a design value that the editor
 * shows and edits. The parameter is the first entry in the action's Parameters whose ParamName
 * equals the argument definition's Name. UpdateValueFromModel turns that parameter's stored
 * PropertyValueModel, or the trigger argument it names, into the matching design value VM.
 * UpdateModelFromValue does the reverse, replacing the parameter's Parameter with a newly built
 * model. Owner and definition changes re-read the parameter, while edits to Value are written back
 * unless m_bIgnoreDesignValueChanged shows they came from the model.
 */
using System;
using System.Linq;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Model.Properties;

namespace SellaNex.Composer.Common
{
    public class DesignSendAnalyticsActionArgumentVM : DesignActionArgumentVM
    {
        #region Members

        /// <summary>
        /// Raised while UpdateValueFromModel assigns Value, so HandleValueChanged does not write
        /// that value back into the parameter.
        /// </summary>
        protected bool m_bIgnoreDesignValueChanged;

        #endregion

        public DesignSendAnalyticsActionArgumentVM(IIFWServicesLocator refServicesLocator, DesignActionVM refOwner, DesignActionArgumentDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refDefinition)
        {
        }

        #region Handle

        /// <summary>
        /// A new owner may carry a different InvokeServiceModel, so the value is re-read from its
        /// parameters.
        /// </summary>
        protected override void HandleOwnerChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            base.HandleOwnerChanged(refOldValue, refNewValue);
            UpdateValueFromModel();
        }

        /// <summary>
        /// The definition supplies the parameter name, so a new definition can select a different
        /// parameter.
        /// </summary>
        protected override void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
        {
            base.HandleDefinitionChanged(refOldValue, refNewValue);
            UpdateValueFromModel();
        }

        protected override void HandleValueChanged(DesignValueVM refOldValue, DesignValueVM refNewValue)
        {
            base.HandleValueChanged(refOldValue, refNewValue);

            if (!m_bIgnoreDesignValueChanged)
            {
                UpdateModelFromValue();
            }
        }

        #endregion

        #region Methods

        protected void UpdateValueFromModel()
        {
            m_bIgnoreDesignValueChanged = true;

            // Reads from the model only when the owner's model is an InvokeServiceModel with a
            // parameter list and the definition is a DesignSendAnalyticsActionArgumentDefinitionVM
            // with a non-empty Name; otherwise Value is reset to a default value VM.
            if (Owner != null && Owner.Model is Presentation.Model.Actions.InvokeServiceModel && (Owner.Model as Presentation.Model.Actions.InvokeServiceModel).Parameters != null && Definition != null && Definition is DesignSendAnalyticsActionArgumentDefinitionVM && !string.IsNullOrEmpty((Definition as DesignSendAnalyticsActionArgumentDefinitionVM).Name))
            {
                String strParameterName = (Definition as DesignSendAnalyticsActionArgumentDefinitionVM).Name;
                // Names are compared with the invariant culture; when several parameters share the
                // name FirstOrDefault takes the first, and when none matches the final default
                // branch is used.
                ServiceParameterModel parameter = ((from parameterTmp in (Owner.Model as Presentation.Model.Actions.InvokeServiceModel).Parameters where strParameterName.Equals(parameterTmp.ParamName, StringComparison.InvariantCulture) select parameterTmp).FirstOrDefault());
                if (parameter != null && parameter.Parameter != null && parameter.Parameter is ValueParameterModel)
                {
                    PropertyValueModel value = (parameter.Parameter as ValueParameterModel).Value;

                    // Each PropertyValueModel subtype maps to its own design VM, tested in this
                    // order; unrecognised subtypes and a missing value both become
                    // DesignDefaultValueVM.
                    if (value != null)
                    {
                        if (value is ValuePropertyValueModel)
                        {
                            String inValue = (value as ValuePropertyValueModel).ExplicitValue;
                            Value = new DesignExplicityValueVM(ConvertValue(inValue));
                        }
                        else if (value is ResourcePropertyValueModel)
                        {
                            ResourceModel valModel = (value as ResourcePropertyValueModel).Resource;
                            Value = new DesignResourceValueVM(valModel);
                        }
                        else if (value is CMSResourcePropertyValueModel)
                        {
                            CMSResourceModel valModel = (value as CMSResourcePropertyValueModel).CMSResource;
                            Value = new DesignCmsResourceValueVM(valModel);
                        }
                        else if (value is DataUriValueModel)
                        {
                            Value = new DesignDataUriValueVM(value as DataUriValueModel);
                        }
                        else if (value is LocalUriValueModel)
                        {
                            Value = new DesignLocalUriValueVM(value as LocalUriValueModel);
                        }
                        else if (value is ConvertedPropertyValueModel)
                        {
                            ConvertedPropertyValueModel convertedValue = value as ConvertedPropertyValueModel;
                            // The converter definition is looked up in the presentation definition
                            // from IPresentationService; if none is found, Value is left
                            // unchanged.
                            DesignConverterDefinitionVM converter = ServicesLocator.Resolve<IPresentationService>().PresentationDefinition.GetConverterDefinitionFromConvertedPropertyValueModel(convertedValue);
                            if (converter != null)
                            {
                                Value = new DesignConverterBindingValueVM(converter, convertedValue);
                            }
                        }
                        else if (value is VisualPropertyValueModel)
                        {
                            // Visual bindings keep the composite and its property path as stored.
                            VisualModel model = (value as VisualPropertyValueModel).Composite;
                            String visualPath = (value as VisualPropertyValueModel).PropertyPath;
                            Value = new DesignCompositeBindingValueVM(model, visualPath);
                        }
                        else if (value is ExternalAssetPropertyValueModel)
                        {
                            ExternalAssetModel model = (value as ExternalAssetPropertyValueModel).Composite;
                            String propertyPath = (value as ExternalAssetPropertyValueModel).PropertyPath;
                            // The path is prefixed with "DomainComponent/", which
                            // UpdateModelFromValue strips again, e.g. "Title" is shown as
                            // "DomainComponent/Title" and saved back as "Title".
                            Value = new DesignCompositeBindingValueVM(model, "DomainComponent/" + propertyPath);
                        }
                        else if (value is BindingPropertyValueModel)
                        {
                            String vmPropertyPath = (value as BindingPropertyValueModel).PropertyPath;
                            Value = new DesignContextPropertyFetchingValueVM(vmPropertyPath);
                        }
                        else
                        {
                            Value = new DesignDefaultValueVM();
                        }
                    }
                    else
                    {
                        Value = new DesignDefaultValueVM();
                    }
                }
                else if (parameter != null && parameter.Parameter != null && parameter.Parameter is ArgumentParameterModel)
                {
                    // A parameter that forwards a trigger argument is shown as a trigger property
                    // fetch on that argument name.
                    String triggerPropertyPath = (parameter.Parameter as ArgumentParameterModel).ArgumentName;
                    Value = new DesignTriggerPropertyFetchingValueVM(triggerPropertyPath);
                }
                else
                {
                    Value = new DesignDefaultValueVM();
                }
            }
            else
            {
                Value = new DesignDefaultValueVM();
            }

            // The flag is cleared before the binding summary update, so only the Value assignments
            // above are shielded.
            m_bIgnoreDesignValueChanged = false;

            UpdateBindingSummaryProvider();
        }

        protected void UpdateModelFromValue()
        {
            // Built from the current Value. It stays null for a trigger fetch, which is written as
            // an ArgumentParameterModel further down, and for any unlisted Value type, including
            // null.
            PropertyValueModel inValue = null;

            if (Value is DesignExplicityValueVM)
            {
                // Explicit values are stored as invariant-culture strings, e.g. 2.5 becomes "2.5".
                inValue = new ValuePropertyValueModel()
                {
                    ExplicitValue = Convert.ToString((Value as DesignExplicityValueVM).ExplicitValue, System.Globalization.CultureInfo.InvariantCulture)
                };
            }
            else if (Value is DesignResourceValueVM)
            {
                inValue = new ResourcePropertyValueModel()
                {
                    Resource = (Value as DesignResourceValueVM).Resource
                };
            }
            else if (Value is DesignCmsResourceValueVM)
            {
                inValue = new CMSResourcePropertyValueModel()
                {
                    CMSResource = (Value as DesignCmsResourceValueVM).Resource
                };
            }
            else if (Value is DesignDataUriValueVM)
            {
                // Data and local URI models are taken from the VM as they are rather than built
                // anew.
                inValue = (Value as DesignDataUriValueVM).DataUri;
            }
            else if (Value is DesignLocalUriValueVM)
            {
                inValue = (Value as DesignLocalUriValueVM).LocalUri;
            }
            else if (Value is DesignConverterBindingValueVM)
            {
                // The VM's own ConvertedPropertyValueModel instance becomes the stored value; its
                // ConverterInstance is set back before the method goes on, so the stored model
                // keeps it.
                ConvertedPropertyValueModel convertedValue = (Value as DesignConverterBindingValueVM).Model;
                PropertyValueModel converter = convertedValue.ConverterInstance;
                convertedValue.ConverterInstance = null;
                inValue = convertedValue;
                convertedValue.ConverterInstance = converter;
            }
            else if (Value is DesignCompositeBindingValueVM)
            {
                // The binding source decides the model type; a source that is neither a
                // VisualModel nor an ExternalAssetModel throws.
                if ((Value as DesignCompositeBindingValueVM).Source is VisualModel)
                {
                    VisualPropertyValueModel visualProperty = new VisualPropertyValueModel();
                    visualProperty.PropertyPath = (Value as DesignCompositeBindingValueVM).PropertyPath;
                    visualProperty.Composite = (object)(Value as DesignCompositeBindingValueVM).Source as VisualModel;
                    inValue = visualProperty;
                }
                else if ((Value as DesignCompositeBindingValueVM).Source is ExternalAssetModel)
                {
                    String DCQualifiedPropertyPath = (Value as DesignCompositeBindingValueVM).PropertyPath;

                    // Removes the prefix added in UpdateValueFromModel; a path without it is
                    // stored as is.
                    if (DCQualifiedPropertyPath.StartsWith("DomainComponent/"))
                        DCQualifiedPropertyPath = DCQualifiedPropertyPath.Substring("DomainComponent/".Length);

                    ExternalAssetPropertyValueModel propertyModel = new ExternalAssetPropertyValueModel();
                    propertyModel.PropertyPath = DCQualifiedPropertyPath;
                    propertyModel.Composite = (object)(Value as DesignCompositeBindingValueVM).Source as ExternalAssetModel;
                    inValue = propertyModel;
                }
                else
                    throw new Exception("Invalid binding source");
            }
            else if (Value is DesignContextPropertyFetchingValueVM)
            {
                String bindingValue = (Value as DesignContextPropertyFetchingValueVM).PropertyPath;
                BindingPropertyValueModel model = new BindingPropertyValueModel();
                model.PropertyPath = bindingValue;
                model.BindingOriginalString = "current://" + bindingValue;
                inValue = model;
            }
            else if (Value is DesignTriggerPropertyFetchingValueVM)
            {
            }
            else if (Value is DesignDefaultValueVM)
            {
                // The default value is stored as an explicit empty string.
                inValue = new ValuePropertyValueModel()
                {
                    ExplicitValue = ""
                };

            }

            // Same guard and name lookup as UpdateValueFromModel; when no parameter has the name,
            // nothing is written and no parameter is added.
            if (Owner != null && Owner.Model is Presentation.Model.Actions.InvokeServiceModel && (Owner.Model as Presentation.Model.Actions.InvokeServiceModel).Parameters != null && Definition != null && Definition is DesignSendAnalyticsActionArgumentDefinitionVM && !string.IsNullOrEmpty((Definition as DesignSendAnalyticsActionArgumentDefinitionVM).Name))
            {
                String strParameterName = (Definition as DesignSendAnalyticsActionArgumentDefinitionVM).Name;
                ServiceParameterModel parameter = ((from parameterTmp in (Owner.Model as Presentation.Model.Actions.InvokeServiceModel).Parameters where strParameterName.Equals(parameterTmp.ParamName, StringComparison.InvariantCulture) select parameterTmp).FirstOrDefault());
                if (parameter != null)
                {
                    // The whole Parameter is replaced, so a parameter can switch between
                    // forwarding a trigger argument and holding a value; a null inValue gives a
                    // ValueParameterModel with a null Value.
                    if (Value is DesignTriggerPropertyFetchingValueVM)
                    {
                        parameter.Parameter = new ArgumentParameterModel() { ArgumentName = (Value as DesignTriggerPropertyFetchingValueVM).PropertyPath };
                    }
                    else
                    {
                        parameter.Parameter = new ValueParameterModel()
                        {
                            Value = inValue
                        };
                    }
                }
            }

            UpdateBindingSummaryProvider();
        }

        public override void SetValue(DesignValueVM refValue)
        {
            // A null value is replaced by the base default; any other value is taken as is, with
            // no ignore flag raised, so HandleValueChanged may write it to the parameter.
            if (refValue != null)
            {
                Value = refValue;
            }
            else
            {
                Value = GetDefaultValue();
            }
        }

        #endregion

        #region ActionArgumentEditor Members

        public override ActionArgumentEditor CreateActionArgumentEditor()
        {
            return new DefaultActionArgumentEditor(ServicesLocator, this);
        }

        public override AbstractModel GetContextModel()
        {
            // Returns the ServiceParameterModel this argument edits, found by the same guard and
            // name lookup, or null when there is none.
            if (Owner != null && Owner.Model is Presentation.Model.Actions.InvokeServiceModel && (Owner.Model as Presentation.Model.Actions.InvokeServiceModel).Parameters != null && Definition != null && Definition is DesignSendAnalyticsActionArgumentDefinitionVM && !string.IsNullOrEmpty((Definition as DesignSendAnalyticsActionArgumentDefinitionVM).Name))
            {
                String strParameterName = (Definition as DesignSendAnalyticsActionArgumentDefinitionVM).Name;
                ServiceParameterModel parameter = ((from parameterTmp in (Owner.Model as Presentation.Model.Actions.InvokeServiceModel).Parameters where strParameterName.Equals(parameterTmp.ParamName, StringComparison.InvariantCulture) select parameterTmp).FirstOrDefault());
                if (parameter != null)
                {
                    return parameter;
                }
            }

            return null;
        }

        #endregion

        #region Disposable Members

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
