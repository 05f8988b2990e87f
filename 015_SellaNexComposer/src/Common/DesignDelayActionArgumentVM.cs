/*
 * Keeps the delay argument of a design action in step with the Delay parameter of the owning
 * action's model, in both directions. UpdateValueFromModel reads Delay, picks the design value
 * view model that matches the stored property value type, and assigns it to Value.
 * UpdateModelFromValue does the reverse, building a property value model from the current Value
 * and storing it in a new ValueParameterModel on Delay. Owner and definition changes trigger a
 * reload from the model, while Value changes are written back unless m_bIgnoreDesignValueChanged
 * is set. Loading raises that flag for its own duration, so a reload is not immediately written
 * back as a model change.
 */
namespace SellaNex.Composer.Common
{
    #region Using Directives

    using System;
    using System.Globalization;
    using System.Windows;

    using SellaNex.Composer.Contracts.Services;
    using SellaNex.Presentation.Model.Common;

    using ServicesLocator.Interfaces;
    using SellaNex.Composer.Common.Services;

    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.Presentation.Model.Actions;
    using SellaNex.Presentation.Model.Parameters;

    #endregion

    /// <summary>
    /// Design-time view model for an action's delay argument; its editor is an
    /// ActionDelayArgumentEditor.
    /// </summary>
    public class DesignDelayActionArgumentVM : DesignActionArgumentVM
    {
        #region Constructors

        public DesignDelayActionArgumentVM(IIFWServicesLocator refServicesLocator, DesignActionVM refOwner, DesignActionArgumentDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refDefinition)
        {
        }

        #endregion
        /// <summary>
        /// Set while UpdateValueFromModel assigns Value, so that HandleValueChanged skips the
        /// write-back and the model is not rebuilt from the value it was just read from.
        /// </summary>
        protected bool m_bIgnoreDesignValueChanged;
        /// <summary>
        /// Raised around model write-back and around SetValue, and cleared at the end of each.
        /// </summary>
        protected bool m_bIgnoreModelValueChanged;

        #region Handlers

        /// <summary>
        /// A new owner means a different action model, so Value is reloaded from that model's
        /// Delay.
        /// </summary>
        protected override void HandleOwnerChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            base.HandleOwnerChanged(refOldValue, refNewValue);

            // The flag is also set and cleared inside UpdateValueFromModel, so the reload never
            // reaches UpdateModelFromValue.
            m_bIgnoreDesignValueChanged = true;
            this.UpdateValueFromModel();
            m_bIgnoreDesignValueChanged = false;
        }

        /// <summary>
        /// A definition change also reloads Value, relying on UpdateValueFromModel's own guard to
        /// suppress the write-back.
        /// </summary>
        protected override void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
        {
            base.HandleDefinitionChanged(refOldValue, refNewValue);

            this.UpdateValueFromModel();
        }
        /// <summary>
        /// Propagates user edits of Value into the owner's Delay parameter, except while a reload
        /// is running.
        /// </summary>
        protected override void HandleValueChanged(DesignValueVM refOldValue, DesignValueVM refNewValue)
        {
            base.HandleValueChanged(refOldValue, refNewValue);

            if (!m_bIgnoreDesignValueChanged)
            {
                this.UpdateModelFromValue();
            }
        }

        #endregion

        #region Update Methods

        /// <summary>
        /// Maps the stored delay onto a design value; Delay that is null, not a
        /// ValueParameterModel, or without an owner or model yields a DesignDefaultValueVM.
        /// </summary>
        protected void UpdateValueFromModel()
        {
            m_bIgnoreDesignValueChanged = true;
            // Only a ValueParameterModel carries a PropertyValueModel in its Value, so other
            // parameter kinds fall to the default branch.
            if (this.Owner != null && this.Owner.Model != null && this.Owner.Model.Delay != null && this.Owner.Model.Delay is ValueParameterModel && this.Owner.Model.Delay is ValueParameterModel)
            {
                PropertyValueModel modelValue = (this.Owner.Model.Delay as ValueParameterModel).Value;
                // Each branch matches one PropertyValueModel subtype; if none matches, Value keeps
                // whatever it held before.
                if (modelValue is SellaNex.Presentation.Model.Properties.ValuePropertyValueModel)
                {
                    String strValue = (modelValue as SellaNex.Presentation.Model.Properties.ValuePropertyValueModel).ExplicitValue;
                    this.Value = new DesignExplicityValueVM(this.ConvertValue(strValue));
                }
                else if (modelValue is SellaNex.Presentation.Model.Properties.ResourcePropertyValueModel)
                {
                    SellaNex.Presentation.Model.Resources.ResourceModel resValue = (modelValue as SellaNex.Presentation.Model.Properties.ResourcePropertyValueModel).Resource;
                    this.Value = new DesignResourceValueVM(resValue);
                }
                else if (modelValue is SellaNex.Presentation.Model.Model.Properties.CMSResourcePropertyValueModel)
                {
                    SellaNex.Presentation.Model.CMS.CMSResourceModel cmsResValue = (modelValue as SellaNex.Presentation.Model.Model.Properties.CMSResourcePropertyValueModel).CMSResource;
                    this.Value = new DesignCmsResourceValueVM(cmsResValue);
                }
                else if (modelValue is SellaNex.Presentation.Model.Uris.DataUriValueModel)
                {
                    this.Value = new DesignDataUriValueVM(modelValue as SellaNex.Presentation.Model.Uris.DataUriValueModel);
                }
                else if (modelValue is SellaNex.Presentation.Model.Uris.LocalUriValueModel)
                {
                    this.Value = new DesignLocalUriValueVM(modelValue as SellaNex.Presentation.Model.Uris.LocalUriValueModel);
                }
                else if (modelValue is SellaNex.Presentation.Model.Properties.ConvertedPropertyValueModel)
                {
                    SellaNex.Presentation.Model.Properties.ConvertedPropertyValueModel convBindingValue = modelValue as SellaNex.Presentation.Model.Properties.ConvertedPropertyValueModel;
                    // The converter definition is looked up through the presentation service; when
                    // no definition matches, Value is left unchanged.
                    DesignConverterDefinitionVM design_conv_def = this.ServicesLocator.Resolve<IPresentationService>().PresentationDefinition.GetConverterDefinitionFromConvertedPropertyValueModel(convBindingValue);
                    if (design_conv_def != null)
                    {
                        this.Value = new DesignConverterBindingValueVM(design_conv_def, convBindingValue);
                    }
                }
                else if (modelValue is SellaNex.Presentation.Model.Properties.VisualPropertyValueModel)
                {
                    SellaNex.Presentation.Model.Visuals.VisualModel visual = (modelValue as SellaNex.Presentation.Model.Properties.VisualPropertyValueModel).Composite;
                    string propertyPath = (modelValue as SellaNex.Presentation.Model.Properties.VisualPropertyValueModel).PropertyPath;
                    this.Value = new DesignCompositeBindingValueVM(visual, propertyPath);
                }
                else if(modelValue is SellaNex.Presentation.Model.Properties.ExternalAssetPropertyValueModel)
                {
                    // External asset paths gain a "DomainComponent/" prefix here, so "Price" is
                    // shown as "DomainComponent/Price"; UpdateModelFromValue strips it again on
                    // write-back.
                    SellaNex.Presentation.Model.Contracts.ExternalAssetModel asset = (modelValue as SellaNex.Presentation.Model.Properties.ExternalAssetPropertyValueModel).Composite;
                    string propertyPath = (modelValue as SellaNex.Presentation.Model.Properties.ExternalAssetPropertyValueModel).PropertyPath;
                    this.Value = new DesignCompositeBindingValueVM(asset, "DomainComponent/"+propertyPath);
                }else if (modelValue is SellaNex.Presentation.Model.Properties.BindingPropertyValueModel)
                {
                    string propertyPath = (modelValue as SellaNex.Presentation.Model.Properties.BindingPropertyValueModel).PropertyPath;
                    this.Value = new DesignContextPropertyFetchingValueVM(propertyPath);
                }
            }
            else
            {
                this.Value = new DesignDefaultValueVM();
            }
            // Cleared before the summary refresh, so later user edits are written back as usual.
            m_bIgnoreDesignValueChanged = false;
            this.UpdateBindingSummaryProvider();
        }
        /// <summary>
        /// Builds a PropertyValueModel from the current Value and stores it as the owner's Delay; a
        /// null Value, or a type not listed below, leaves modelValue null.
        /// </summary>
        protected void UpdateModelFromValue()
        {
            m_bIgnoreModelValueChanged = true;

            SellaNex.Presentation.Model.Properties.PropertyValueModel modelValue = null;

            if (this.Value is DesignExplicityValueVM)
            {
                // Invariant culture keeps the stored text culture-independent, so a double 1.5 is
                // written as "1.5" even under a culture that uses a comma.
                modelValue = new SellaNex.Presentation.Model.Properties.ValuePropertyValueModel
                {
                    ExplicitValue = Convert.ToString((this.Value as DesignExplicityValueVM).ExplicitValue, CultureInfo.InvariantCulture),
                };
            }
            else if (this.Value is DesignResourceValueVM)
            {
                modelValue = new SellaNex.Presentation.Model.Properties.ResourcePropertyValueModel
                {
                    Resource = (this.Value as DesignResourceValueVM).Resource
                };
            }
            else if (this.Value is DesignCmsResourceValueVM)
            {
                modelValue = new SellaNex.Presentation.Model.Model.Properties.CMSResourcePropertyValueModel
                {
                    CMSResource = (this.Value as DesignCmsResourceValueVM).Resource
                };
            }
            else if (this.Value is DesignDataUriValueVM)
            {
                // Data and local URI values already hold model objects, which are stored directly
                // rather than copied.
                modelValue = ((DesignDataUriValueVM)this.Value).DataUri;
            }

            else if (this.Value is DesignLocalUriValueVM)
            {
                modelValue = ((DesignLocalUriValueVM)this.Value).LocalUri;
            }
            else if (this.Value is DesignConverterBindingValueVM)
            {
                SellaNex.Presentation.Model.Properties.ConvertedPropertyValueModel convertedBinding =
                        ((DesignConverterBindingValueVM)this.Value).Model;
                var backupConverter = convertedBinding.ConverterInstance;
                convertedBinding.ConverterInstance = null;
                modelValue = convertedBinding;
                convertedBinding.ConverterInstance = backupConverter;


            }

            else if (this.Value is DesignCompositeBindingValueVM)
            {
                // The binding source decides which model to build: visuals and external assets are
                // the only supported sources, and any other source throws.
                if ((this.Value as DesignCompositeBindingValueVM).Source is SellaNex.Presentation.Model.Visuals.VisualModel)
                {
                    modelValue = new SellaNex.Presentation.Model.Properties.VisualPropertyValueModel
                    {
                        PropertyPath = (this.Value as DesignCompositeBindingValueVM).PropertyPath,
                        Composite = (this.Value as DesignCompositeBindingValueVM).Source as SellaNex.Presentation.Model.Visuals.VisualModel
                    };
                }
                else if ((this.Value as DesignCompositeBindingValueVM).Source is SellaNex.Presentation.Model.Contracts.ExternalAssetModel)
                {
                    string propertyPath = (this.Value as DesignCompositeBindingValueVM).PropertyPath;
                    // Removes the prefix added when loading, so "DomainComponent/Price" is stored
                    // as "Price"; a path without the prefix is stored unchanged.
                    if (propertyPath.StartsWith("DomainComponent/"))
                    {
                        propertyPath = propertyPath.Substring("DomainComponent/".Length);
                    }
                    modelValue = new SellaNex.Presentation.Model.Properties.ExternalAssetPropertyValueModel
                    {
                        PropertyPath = propertyPath,
                        Composite = (this.Value as DesignCompositeBindingValueVM).Source as SellaNex.Presentation.Model.Contracts.ExternalAssetModel
                    };
                }
                else
                {
                    throw new Exception("Invalid binding source");
                }
            }

            else if (this.Value is DesignContextPropertyFetchingValueVM)
            {
                String propertyPath = (this.Value as DesignContextPropertyFetchingValueVM).PropertyPath;
                modelValue = new SellaNex.Presentation.Model.Properties.BindingPropertyValueModel
                {
                    PropertyPath = propertyPath,
                    BindingOriginalString = "current://" + propertyPath,
                };
            }
            else if (this.Value is DesignTriggerPropertyFetchingValueVM)
            {
                // A trigger property fetch has no stored form for a delay, so it is written as the
                // explicit value "0", the same as the default.
                modelValue = new SellaNex.Presentation.Model.Properties.ValuePropertyValueModel
                {
                    ExplicitValue = "0",
                };
            }


            else if (this.Value is DesignDefaultValueVM)
            {
                modelValue = new SellaNex.Presentation.Model.Properties.ValuePropertyValueModel
                {
                    ExplicitValue = "0",
                };
            }
            m_bIgnoreModelValueChanged = false;
          

            // Delay is replaced with a fresh ValueParameterModel on every write-back rather than
            // updated in place; without an owner or model nothing is stored.
            if (this.Owner != null && this.Owner.Model != null) this.Owner.Model.Delay = new ValueParameterModel()
            {
                Value = modelValue
            };

            m_bIgnoreModelValueChanged = false;
            this.UpdateBindingSummaryProvider();
        }

        /// <summary>
        /// Null values and trigger property fetches are not accepted for a delay and are replaced
        /// with GetDefaultValue().
        /// </summary>
        public override void SetValue(DesignValueVM refValue)
        {
            m_bIgnoreModelValueChanged = true;
            // Because m_bIgnoreDesignValueChanged stays clear here, an accepted value is subject
            // to write-back through HandleValueChanged like any other edit.
            if (refValue != null && !(refValue is DesignTriggerPropertyFetchingValueVM))
            {
                this.Value = refValue;

            }
            else
            {
                this.Value = this.GetDefaultValue();
            }
            m_bIgnoreModelValueChanged = false;
        }
        #endregion
        /// <summary>
        /// Each call creates a new delay-specific editor bound to this argument and the shared
        /// services locator.
        /// </summary>
        public override ActionArgumentEditor CreateActionArgumentEditor()
        {
            return new ActionDelayArgumentEditor(this.ServicesLocator, this);
        }

        /// <summary>
        /// The context model is the owner's current Delay parameter, or null when there is no owner
        /// or model.
        /// </summary>
        public override AbstractModel GetContextModel()
        {
            if (this.Owner != null && this.Owner.Model != null) return this.Owner.Model.Delay;
            return null;
        }

        #region IDisposable

        public override void Dispose()
        {
            

            base.Dispose();
        }

        #endregion

    }
}
