/*
 * Keeps one argument of a service-invocation action in step between its design-time value and the
 * parameter list of the InvokeServiceModel. The argument is matched to a ServiceParameterModel by
 * the definition's parameter name. UpdateValueFromModel turns the stored parameter kind into a
 * design value view model. UpdateModelFromValue removes the existing entry and adds a newly built
 * one for the current design value. ItemAdded and ItemRemoved on the model's Parameters drive the
 * model-to-design direction, value changes drive the design-to-model direction, and two guard
 * flags stop each direction from re-triggering the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Composer.Contracts.Services;
using SellaNex.SystemCore;
using SellaNex.Events;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Resources;
using Ifw = SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// T is the editor type this argument uses; CreateActionArgumentEditor instantiates it by
    /// reflection unless T is DefaultActionArgumentEditor.
    /// </summary>
    public class DesignMethodActionArgumentVM<T> : DesignActionArgumentVM where T : ActionArgumentEditor 
    {
        /// <summary>
        /// While true, HandleValueChanged does not write the value back to the model; it is set
        /// around every value assignment that comes from the model.
        /// </summary>
        protected bool m_bIgnoreDesignValueChanged = false;
        /// <summary>
        /// While true, the Parameters add/remove handlers ignore events, so this object's own edits
        /// to the model do not reload the design value.
        /// </summary>
        protected bool m_bIgnoreModelValueChanged = false;

        /// <summary>
        /// The ActionModel check runs after the base constructor, so an argument attached to any
        /// other action kind fails at construction.
        /// </summary>
        public DesignMethodActionArgumentVM(IIFWServicesLocator refServicesLocator, DesignActionVM refOwner, DesignActionArgumentDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refDefinition)
        {
            if (!(ActionModel is InvokeServiceModel))
            {
                throw new Exception("Method arguments are only attachable to invoke service !");
            }            
        }

        /// <summary>
        /// Only an added entry whose ParamName equals this argument's parameter name affects this
        /// argument; entries for other arguments are ignored.
        /// </summary>
        protected void OnModelParametersItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            string strParamName = (Definition as DesignMethodActionArgumentDefinitionVM<T>).ParameterInfo.Name;
            // e.Param is expected to be a ServiceParameterModel, because the collection only holds
            // those.
            if ((e.Param as ServiceParameterModel).ParamName == strParamName)
            {
                // Skipped while UpdateModelFromValue is adding its own entry, which would
                // otherwise immediately rebuild Value from the entry just written.
                if (!m_bIgnoreModelValueChanged)
                {
                    // The value has chnaged from Model
                    m_bIgnoreDesignValueChanged = true;
                    UpdateValueFromModel();
                    m_bIgnoreDesignValueChanged = false;
                }
            }
        }

        /// <summary>
        /// Same matching and guarding as the add handler; if the entry is gone, the reload falls
        /// back to DesignDefaultValueVM.
        /// </summary>
        protected void OnModelParametersItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            string strParamName = (Definition as DesignMethodActionArgumentDefinitionVM<T>).ParameterInfo.Name;
            if ((e.Param as ServiceParameterModel).ParamName == strParamName)
            {
                if (!m_bIgnoreModelValueChanged)
                {
                    // The value has chnaged from Model
                    m_bIgnoreDesignValueChanged = true;
                    UpdateValueFromModel();
                    m_bIgnoreDesignValueChanged = false;
                }
            }
        }
        
        /// <summary>
        /// After the base class has handled the new owner, the value is reloaded from the model.
        /// </summary>
        protected override void HandleOwnerChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            // Do stuff only necessary for DefaultActionArgumentVM in the arguments hierarchy
            // The real update must be done only in the update of the related argument VM
            base.HandleOwnerChanged(refOldValue, refNewValue);
            // Suppressing design changes keeps the reload from rewriting the same entry back into
            // the model.
            m_bIgnoreDesignValueChanged = true;
            UpdateValueFromModel();
            m_bIgnoreDesignValueChanged = false;
        }

        /// <summary>
        /// The old model is unsubscribed before the base switches models and the new one is
        /// subscribed after, so the handlers only ever listen to the current model's Parameters.
        /// </summary>
        protected override void HandleActionModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
         // Remove from old model
            if (refOldValue != null)
            {
                (refOldValue as InvokeServiceModel).Parameters.ItemAdded -= OnModelParametersItemAdded;
                (refOldValue as InvokeServiceModel).Parameters.ItemRemoved -= OnModelParametersItemRemoved;
            }
            // Both values are cast to InvokeServiceModel, matching the constructor's requirement
            // on ActionModel.
            base.HandleActionModelChanged(refOldValue, refNewValue);
         // Add to new model
            if (refNewValue != null)
            {
                (refNewValue as InvokeServiceModel).Parameters.ItemAdded += OnModelParametersItemAdded;
                (refNewValue as InvokeServiceModel).Parameters.ItemRemoved += OnModelParametersItemRemoved;
            }
        }

        /// <summary>
        /// The base handling always runs; only the write-back to the model is conditional.
        /// </summary>
        protected override void HandleValueChanged(DesignValueVM refOldValue, DesignValueVM refNewValue)
        {
            base.HandleValueChanged(refOldValue, refNewValue);
            // True while the value is being loaded from the model, so a model-driven change does
            // not round-trip into a remove-and-add on Parameters.
            if (!m_bIgnoreDesignValueChanged)
           {
                UpdateModelFromValue();
            }
        }

        /// <summary>
        /// Needs both Owner and ActionModel; without them Value is left as is, but the binding
        /// summary is still refreshed.
        /// </summary>
        protected void UpdateValueFromModel()
        {
            if ((Owner != null) && (ActionModel != null))
            {
                // Set here as well as by callers, because this method assigns Value in many
                // branches; it is cleared again at the end.
                m_bIgnoreDesignValueChanged = true;

                InvokeServiceModel ism = ActionModel as InvokeServiceModel;

                string strParamName = (Definition as DesignMethodActionArgumentDefinitionVM<T>).ParameterInfo.Name;
                
                // FirstOrDefault means that when several entries share the name, only the first is
                // read.
                ServiceParameterModel service_param_model = ism.Parameters.Where(refArgument => (refArgument.ParamName == strParamName)).FirstOrDefault();

                if (service_param_model != null)
                {
                    AbstractParameterModel param_model = service_param_model.Parameter;

                 // ##############    Add here specific methods    #################### //

                    if (param_model is ValueParameterModel && (param_model as ValueParameterModel).Value is ValuePropertyValueModel)
                    {
                        // The stored explicit value goes through ConvertValue before being wrapped
                        // as an explicit design value.
                        object refValue = ConvertValue(((param_model as ValueParameterModel).Value as ValuePropertyValueModel).ExplicitValue);
                        Value = new DesignExplicityValueVM(ConvertValue(refValue));
                    }
                    else if (param_model is ValueParameterModel && (param_model as ValueParameterModel).Value is ResourcePropertyValueModel)
                    {
                        ResourceModel ri = ((param_model as ValueParameterModel).Value as ResourcePropertyValueModel).Resource;
                        Value = new DesignResourceValueVM(ri);
                    }
                    else if (param_model is ValueParameterModel && (param_model as ValueParameterModel).Value is CMSResourcePropertyValueModel)
                    {
                        CMSResourceModel ri = ((param_model as ValueParameterModel).Value as CMSResourcePropertyValueModel).CMSResource;
                        Value = new DesignCmsResourceValueVM(ri);
                    }
                    else if (param_model is ValueParameterModel && (param_model as ValueParameterModel).Value is DataUriValueModel)
                    {
                        Value = new DesignDataUriValueVM((param_model as ValueParameterModel).Value as DataUriValueModel);
                    }
                    else if (param_model is ValueParameterModel && (param_model as ValueParameterModel).Value is LocalUriValueModel)
                    {
                        Value = new DesignLocalUriValueVM((param_model as ValueParameterModel).Value as LocalUriValueModel);

                    }
                   // Binding value with converter
                    else if (param_model is ValueParameterModel && (param_model as ValueParameterModel).Value is ConvertedPropertyValueModel)
                    {
                        // If there is a converter and it is in the library, then use it, else nothing 
                        ConvertedPropertyValueModel cpvm = ((param_model as ValueParameterModel).Value as ConvertedPropertyValueModel);
                        // A converter binding becomes a design value only if the presentation
                        // definition has a matching converter definition; otherwise Value keeps
                        // its previous content.
                        DesignConverterDefinitionVM converter = ServicesLocator.Resolve<IPresentationService>().PresentationDefinition.GetConverterDefinitionFromConvertedPropertyValueModel(cpvm);
                        if (converter != null)
                        {
                            Value = new DesignConverterBindingValueVM(converter, (param_model as ValueParameterModel).Value as ConvertedPropertyValueModel);
                        }
                    }
                   // Binding value comming from visual's and model's parameters
                    else if (param_model is ValueParameterModel && (param_model as ValueParameterModel).Value is VisualPropertyValueModel)
                    {
                        VisualModel v = ((param_model as ValueParameterModel).Value as VisualPropertyValueModel).Composite;
                        string str_path = ((param_model as ValueParameterModel).Value as VisualPropertyValueModel).PropertyPath;
                        Value = new DesignCompositeBindingValueVM(v, str_path);
                    }
                    else if (param_model is ValueParameterModel && (param_model as ValueParameterModel).Value is ExternalAssetPropertyValueModel)
                    {
                        ExternalAssetModel v = ((param_model as ValueParameterModel).Value as ExternalAssetPropertyValueModel).Composite;
                        string str_path = ((param_model as ValueParameterModel).Value as ExternalAssetPropertyValueModel).PropertyPath;
                        // The prefix is added on read and stripped in UpdateModelFromValue, so a
                        // model path "Name" shows as "DomainComponent/Name" in the designer and is
                        // stored as "Name" again.
                        Value = new DesignCompositeBindingValueVM(v, "DomainComponent/"+str_path);
                    }
                   // Binding value for fetching
                    else if (param_model is ValueParameterModel && (param_model as ValueParameterModel).Value is BindingPropertyValueModel)
                    {
                        string str_path =((param_model as ValueParameterModel).Value as BindingPropertyValueModel).PropertyPath;
                        // A binding entry is shown as a fetch from the current context using only
                        // its PropertyPath.
                        Value = new DesignContextPropertyFetchingValueVM(str_path);
                    }
                    else if (param_model is ArgumentParameterModel)
                    {
                        // An entry whose parameter matches none of the branches leaves Value
                        // unchanged.
                        string str_path = (param_model as ArgumentParameterModel).ArgumentName;
                        Value = new DesignTriggerPropertyFetchingValueVM(str_path);
                    }
                }
                else
                {
                    // A missing entry means the argument is unset, which maps to the default
                    // value; UpdateModelFromValue writes nothing for that value, so the two
                    // directions agree.
                    Value = new DesignDefaultValueVM();
                }
                m_bIgnoreDesignValueChanged = false;
            }
            // Runs even when Owner or ActionModel is null.
            UpdateBindingSummaryProvider();
        }

        /// <summary>
        /// Rewrites the model in two steps: remove the current entry for this parameter name, then
        /// add a new entry built from Value. Nothing is added for default or unknown values.
        /// </summary>
        protected void UpdateModelFromValue()
        {
            if ((Owner != null) && (ActionModel != null))
            {
                // Suppresses the Parameters events raised by the Remove and Add calls below.
                m_bIgnoreModelValueChanged = true;

                InvokeServiceModel ism = ActionModel as InvokeServiceModel;

                string strParamName = (Definition as DesignMethodActionArgumentDefinitionVM<T>).ParameterInfo.Name;

                // As in the read path, only the first entry with this name is found, and so only
                // that entry is removed.
                ServiceParameterModel service_param_model = ism.Parameters.Where(refArgument => (refArgument.ParamName == strParamName)).FirstOrDefault();

             // ##### Clear model

                if (service_param_model != null)
                {
                    // A resource-valued entry has its Resource cleared before the entry is removed
                    // from the collection.
                    if (true && service_param_model != null && service_param_model.Parameter is ValueParameterModel && (service_param_model.Parameter as ValueParameterModel).Value is ResourcePropertyValueModel)
                    {
                        ResourcePropertyValueModel cv = (service_param_model.Parameter as ValueParameterModel).Value as ResourcePropertyValueModel;
                        cv.Resource = null;
                    }

                    // The old entry is always removed, even if the new value is of the same kind;
                    // the model is rebuilt rather than edited in place.
                    ism.Parameters.Remove(service_param_model);
                }

             // ##############    Add new here    #################### //

                if (Value is DesignExplicityValueVM)
                {

                    // Each branch builds a ServiceParameterModel named after this argument's
                    // parameter and wraps the value in a ValueParameterModel, except for trigger
                    // fetches.
                    ServiceParameterModel PARAM = new ServiceParameterModel();
                    PARAM.ParamName = strParamName;
                    ValuePropertyValueModel cv = ConvertValueToPropertyValueModel((Value as DesignExplicityValueVM).ExplicitValue);
                    ValueParameterModel vpm = new ValueParameterModel();
                    vpm.Value = cv;
                    PARAM.Parameter = vpm;
                    ism.Parameters.Add(PARAM);
                }
                else if (Value is DesignResourceValueVM)
                {
                    ServiceParameterModel PARAM = new ServiceParameterModel();
                    PARAM.ParamName = strParamName;
                    ResourcePropertyValueModel cv = new ResourcePropertyValueModel();
                    ValueParameterModel vpm = new ValueParameterModel();
                    vpm.Value = cv;

                    PARAM.Parameter = vpm;
                    ism.Parameters.Add(PARAM);
                    // The resource is assigned only after the entry has been added to Parameters;
                    // the CMS, composite and binding branches follow the same order.
                    cv.Resource = (Value as DesignResourceValueVM).Resource;
                }
                else if (Value is DesignCmsResourceValueVM)
                {
                    ServiceParameterModel PARAM = new ServiceParameterModel();
                    PARAM.ParamName = strParamName;
                    CMSResourcePropertyValueModel cv = new CMSResourcePropertyValueModel();
                    ValueParameterModel vpm = new ValueParameterModel();
                    vpm.Value = cv;

                    PARAM.Parameter = vpm;
                    ism.Parameters.Add(PARAM);
                    cv.CMSResource = (Value as DesignCmsResourceValueVM).Resource;
                }
                else if (Value is DesignDataUriValueVM)
                {
                    ServiceParameterModel PARAM = new ServiceParameterModel();
                    PARAM.ParamName = strParamName;
                    ValueParameterModel vpm = new ValueParameterModel();
                    // Data and local URI values reuse the design value's model object directly
                    // instead of copying it.
                    vpm.Value = (Value as DesignDataUriValueVM).DataUri;
                    PARAM.Parameter = vpm;
                    ism.Parameters.Add(PARAM);
                }
                else if (Value is DesignLocalUriValueVM)
                {
                    ServiceParameterModel PARAM = new ServiceParameterModel();
                    PARAM.ParamName = strParamName;
                    ValueParameterModel vpm = new ValueParameterModel();
                    vpm.Value = (Value as DesignLocalUriValueVM).LocalUri;
                    PARAM.Parameter = vpm;
                    ism.Parameters.Add(PARAM);
                }
                // Binding value comming from converter
                else if (Value is DesignConverterBindingValueVM)
                {
                    ServiceParameterModel PARAM = new ServiceParameterModel();
                    PARAM.ParamName = strParamName;
                    ValueParameterModel vpm = new ValueParameterModel();
                    ConvertedPropertyValueModel cpvm = (Value as DesignConverterBindingValueVM).Model;
                    PropertyValueModel refConverterInstance = cpvm.ConverterInstance;
                    // The converter instance is detached while the ConvertedPropertyValueModel is
                    // attached and added to Parameters, and restored right after.
                    cpvm.ConverterInstance = null;
                    vpm.Value = cpvm;
                    PARAM.Parameter = vpm;
                    ism.Parameters.Add(PARAM);
                    cpvm.ConverterInstance = refConverterInstance;
                }
                // Binding value comming from visual's and model's parameters
                else if (Value is DesignCompositeBindingValueVM)
                {
                    ServiceParameterModel PARAM = new ServiceParameterModel();
                    PARAM.ParamName = strParamName;

                    // A composite binding source must be a VisualModel or an ExternalAssetModel;
                    // any other source throws after the old entry has already been removed.
                    if ((Value as DesignCompositeBindingValueVM).Source is VisualModel)
                    {
                        VisualPropertyValueModel cv = new VisualPropertyValueModel();
                        ValueParameterModel vpm = new ValueParameterModel();
                        vpm.Value = cv; 	
                        PARAM.Parameter = vpm;
                        ism.Parameters.Add(PARAM);
                        cv.PropertyPath = (Value as DesignCompositeBindingValueVM).PropertyPath;
                        cv.Composite = (Value as DesignCompositeBindingValueVM).Source as VisualModel;
                    }
                    else if ((Value as DesignCompositeBindingValueVM).Source is ExternalAssetModel)
                    {
                        ExternalAssetPropertyValueModel cv = new ExternalAssetPropertyValueModel();
                        ValueParameterModel vpm = new ValueParameterModel();
                        vpm.Value = cv; 	
                        PARAM.Parameter = vpm;
                        ism.Parameters.Add(PARAM);
                        var path = (Value as DesignCompositeBindingValueVM).PropertyPath;
                        // Strips the prefix added when the path was read, e.g.
                        // "DomainComponent/Name" is stored as "Name"; a path without the prefix is
                        // stored unchanged.
                        if (path.StartsWith("DomainComponent/"))
                        {
                            path = path.Substring("DomainComponent/".Length);
                        }
                        cv.PropertyPath = path;
                        cv.Composite = (Value as DesignCompositeBindingValueVM).Source as ExternalAssetModel;
                    }
                    else
                    {
                        throw new Exception("Invalid binding source");
                    }
                }
                // Binding value for fetching
                else if (Value is DesignContextPropertyFetchingValueVM)
                {
                    ServiceParameterModel PARAM = new ServiceParameterModel();
                    PARAM.ParamName = strParamName;
                    BindingPropertyValueModel cv = new BindingPropertyValueModel();
                    ValueParameterModel vpm = new ValueParameterModel();
                    vpm.Value = cv;
                    PARAM.Parameter = vpm;
                    ism.Parameters.Add(PARAM);
                    cv.PropertyPath = (Value as DesignContextPropertyFetchingValueVM).PropertyPath;
                    cv.BindingOriginalString = "current://" + cv.PropertyPath;
                }
                else if (Value is DesignTriggerPropertyFetchingValueVM)
                {
                    ServiceParameterModel PARAM = new ServiceParameterModel();
                    PARAM.ParamName = strParamName;
                    // A trigger fetch is stored as an ArgumentParameterModel directly, mirroring
                    // the ArgumentParameterModel branch of UpdateValueFromModel.
                    ArgumentParameterModel ppvm = new ArgumentParameterModel();
                    ppvm.ArgumentName = (Value as DesignTriggerPropertyFetchingValueVM).PropertyPath;
                    PARAM.Parameter = ppvm;
                    ism.Parameters.Add(PARAM);
                }
                else if (Value is DesignDefaultValueVM)
                {
                    // Don't add anything
                }
                else
                {
                    // Don't add anything
                }

                // Cleared before UpdateBindingSummaryProvider, so later external changes to
                // Parameters are handled again.
                m_bIgnoreModelValueChanged = false;
            }
            UpdateBindingSummaryProvider();
        }

        /// <summary>
        /// A value that fails CheckValueValid is ignored without notice.
        /// </summary>
        public override void SetValue(DesignValueVM refValue)
        {
            if (CheckValueValid(refValue))
            {
                m_bIgnoreModelValueChanged = true;
                // Choosing the default value stores the definition's default from GetDefaultValue
                // rather than the given object.
                if (refValue is DesignDefaultValueVM)
                {
                    Value = GetDefaultValue();
                }
                else
                {
                    Value = refValue;
                }
                m_bIgnoreModelValueChanged = false;
            }
        }

        public override ActionArgumentEditor CreateActionArgumentEditor()
        {
            // For the default editor type, the argument role selects one of the animation editors;
            // roles not listed fall through to a plain instance of T.
            if(typeof(T) == typeof(DefaultActionArgumentEditor))
            {
                if ((this.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eDuration)
                {
                    return new AnimationDurationArgumentEditor(this.ServicesLocator, this);
                }
                else if ((this.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eTweening)
                {
                    return new AnimationTweeningArgumentEditor(this.ServicesLocator, this);
                }
                else if ((this.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eRunningCount)
                {
                    return new AnimationRunningCountArgumentEditor(this.ServicesLocator, this);
                }
                else if ((this.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eRepeatBehavior)
                {
                    return new AnimationRepeatBehaviorArgumentEditor(this.ServicesLocator, this);
                }
                else if ((this.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eDelayBeforeRepeat)
                {
                    return new AnimationDelayBeforeRepeatArgumentEditor(this.ServicesLocator, this);
                }
                else if ((this.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eResetAtEnd)
                {
                    return new AnimationResetAtEndArgumentEditor(this.ServicesLocator, this);
                }
                else if ((this.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eAnimationArgument)
                {
                    return new DefaultAnimationArgumentEditor(this.ServicesLocator, this);
                }
            }
            // T must have a public constructor taking the services locator and this argument;
            // otherwise Activator.CreateInstance throws at runtime.
            return Activator.CreateInstance(typeof(T), this.ServicesLocator, this) as ActionArgumentEditor;
        }

        /// <summary>
        /// Returns the first parameter entry that matches this argument's name, or null when it is
        /// unset or Owner/ActionModel is missing.
        /// </summary>
        public override AbstractModel GetContextModel()
        {
            if ((Owner != null) && (ActionModel != null))
            {
                string strParamName = (Definition as DesignMethodActionArgumentDefinitionVM<T>).ParameterInfo.Name;
                ServiceParameterModel spm = (ActionModel as InvokeServiceModel).Parameters.Where(refArgument => (refArgument.ParamName == strParamName)).FirstOrDefault();
                if (spm != null)
                {
                    return spm;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds nothing to the base disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
