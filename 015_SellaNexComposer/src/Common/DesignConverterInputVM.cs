/*
 * Keeps one converter input in the designer in step, both ways, with one named parameter of the
 * owning converter's model. Setting Owner hooks the owner's Parameters collection and looks up the
 * ServiceParameterModel whose ParamName equals the definition's ParameterInfo.Name. Setting
 * ServiceParameter hooks that parameter's ModelPropertyModified event and rebuilds the design
 * Value through UpdateValueFromModel. In the other direction, a new Value reaches
 * UpdateModelFromValue, which takes the named parameter out of the collection and adds a fresh one
 * built from the kind of Value. Two ignore flags, one for each direction, keep each update from
 * echoing back into the other, and Dispose clears Owner so the event hooks are dropped.
 */
using SellaNex.Extensions;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Converter Input view model which is the design model of an input.
    /// </summary>
    public class DesignConverterInputVM : DesignNamedValueVM
    {
        #region Members

        /// <summary>
        /// The owner of this converter input view model which is the converter view model.
        /// </summary>
        protected DesignConverterBindingValueVM m_refOwner;

        /// <summary>
        /// The converted service parameters.
        /// </summary>
        protected ServiceParameterModel m_refServiceParameter;

        /// <summary>
        /// Defines if the model changed events are ignored
        /// </summary>
        protected bool m_bIgnoreModelValueChanged;

        /// <summary>
        /// Defines if the value changed events are ignored
        /// </summary>
        protected bool m_bIgnoreDesignValueChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the owner of the converter input.
        /// </summary>
        public DesignConverterBindingValueVM Owner
        {
            get
            {
                return m_refOwner;
            }
            set
            {
                // The previous owner is kept because m_refOwner is overwritten before
                // HandleOwnerChanged runs, and that handler still has to unhook the old owner's
                // collection events.
                DesignConverterBindingValueVM refOldValue = m_refOwner;

                // This is a reference comparison, so assigning the same owner again changes
                // nothing and raises no notification or OwnerChanged event.
                if (m_refOwner != value)
                {
                    m_refOwner = value;

                    // HandleOwnerChanged runs before both notifications, so by the time
                    // PropertyChanged or OwnerChanged listeners are called, the event hooks and
                    // ServiceParameter already match the new owner.
                    HandleOwnerChanged(refOldValue, m_refOwner);
                    NotifyPropertyChanged("Owner");

                    RaiseOwnerChanged(refOldValue, m_refOwner);
                }
            }
        }

        /// <summary>
        /// Occurs when [owner changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignConverterBindingValueVM> OwnerChanged;

        /// <summary>
        /// Raises the owner changed.
        /// </summary>
        protected void RaiseOwnerChanged(DesignConverterBindingValueVM refOldValue, DesignConverterBindingValueVM refNewValue)
        {
            if (OwnerChanged != null)
            {
                OwnerChanged(this, new IFWPropertyChangedEventArgs<DesignConverterBindingValueVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the service parameter value.
        /// </summary>
        public ServiceParameterModel ServiceParameter
        {
            get
            {
                return m_refServiceParameter;
            }
            set
            {
                // The previous parameter is kept so HandleServiceParameterChanged can detach its
                // ModelPropertyModified handler after the field already holds the new one.
                ServiceParameterModel refOldValue = m_refServiceParameter;

                // Only a different instance counts as a change; setting null when the field is
                // already null does nothing, so in that case Value is not reset to the default
                // either.
                if (m_refServiceParameter != value)
                {
                    m_refServiceParameter = value;

                    // HandleServiceParameterChanged moves the event hook and rebuilds Value before
                    // PropertyChanged and ServiceParameterChanged fire, so listeners see a Value
                    // that already matches the parameter.
                    HandleServiceParameterChanged(refOldValue, m_refServiceParameter);
                    NotifyPropertyChanged("ServiceParameter");

                    RaiseServiceParameterChanged(refOldValue, m_refServiceParameter);
                }
            }
        }

        /// <summary>
        /// Occurs when [service parameter changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<ServiceParameterModel> ServiceParameterChanged;

        /// <summary>
        /// Raises the service parameter changed event
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseServiceParameterChanged(ServiceParameterModel refOldValue, ServiceParameterModel refNewValue)
        {
            if (ServiceParameterChanged != null)
            {
                ServiceParameterChanged(this, new IFWPropertyChangedEventArgs<ServiceParameterModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignConverterInputVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        /// <param name="refOwner">The owner.</param>
        /// <param name="refDefinition">The definition.</param>
        public DesignConverterInputVM(IIFWServicesLocator refServicesLocator, DesignConverterBindingValueVM refOwner, DesignConverterInputDefinitionVM refDefinition)
            : base(refServicesLocator, refDefinition)
        {
            // Going through the Owner setter rather than the field runs HandleOwnerChanged, so a
            // new input subscribes to the owner's parameters and loads its value right away.
            // Because it runs after the base constructor, Definition can be read here.
            Owner = refOwner;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Called when [model parameters item added].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SellaNex.Events.IFWGenericEventArgs&lt;System.Object&gt;"/> instance containing the event data.</param>
        protected void OnModelParametersItemAdded(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            // The flag is raised while UpdateModelFromValue adds its own parameter; this check
            // skips that echo, because that method assigns ServiceParameter itself.
            if (!m_bIgnoreModelValueChanged)
            {
                string strParameterName = (Definition as DesignConverterInputDefinitionVM).ParameterInfo.Name;

                // Parameters are matched by name only, so any parameter added under this input's
                // name, whoever adds it, becomes the tracked one and its content is loaded into
                // Value.
                if ((e.Param as ServiceParameterModel).ParamName == strParameterName)
                {
                    this.ServiceParameter = e.Param as ServiceParameterModel;
                }
            }
        }

        /// <summary>
        /// Called when [model parameters item removed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SellaNex.Events.IFWGenericEventArgs&lt;System.Object&gt;"/> instance containing the event data.</param>
        protected void OnModelParametersItemRemoved(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            // As with additions, removals that UpdateModelFromValue makes itself are ignored while
            // the flag is set.
            if (!m_bIgnoreModelValueChanged)
            {
                string strParameterName = (Definition as DesignConverterInputDefinitionVM).ParameterInfo.Name;

                // The match is by name, not by instance: removing any parameter with this input's
                // name clears ServiceParameter, and through HandleServiceParameterChanged the
                // Value falls back to DesignDefaultValueVM.
                if ((e.Param as ServiceParameterModel).ParamName == strParameterName)
                {
                    this.ServiceParameter = null;
                }
            }
        }

        /// <summary>
        /// Handles the ModelPropertyModified event of the service parameter.
        /// </summary>
        /// <param name="refSource">The source of the event.</param>
        /// <param name="refArgs">The <see cref="ModelPropertyModifiedEventArgs" /> instance containing the event data.</param>
        protected void OnServiceParameterModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            // A change inside the tracked parameter is pulled into Value unless this object is
            // writing the model itself.
            if (!m_bIgnoreModelValueChanged)
            {
                // The design flag is raised so that assigning Value inside UpdateValueFromModel
                // does not reach UpdateModelFromValue and rewrite the parameter that was just
                // read.
                m_bIgnoreDesignValueChanged = true;

                UpdateValueFromModel();

                m_bIgnoreDesignValueChanged = false;
            }
        }

        #region Handlers

        /// <summary>
        /// Handles the owner changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleOwnerChanged(DesignConverterBindingValueVM refOldValue, DesignConverterBindingValueVM refNewValue)
        {
            // The owner field already holds refNewValue when this runs, so clearing
            // ServiceParameter here and rereading through UpdateValueFromModel acts on the new
            // owner, not the old one.
            if (refOldValue != null)
            {
                // Clearing the parameter first detaches its ModelPropertyModified handler, so
                // edits to a parameter of the old converter no longer reach this input.
                this.ServiceParameter = null;

                // The handlers are removed from the old owner's collection so that adds and
                // removes there stop changing this input.
                refOldValue.Model.Parameters.ItemAdded -= OnModelParametersItemAdded;
                refOldValue.Model.Parameters.ItemRemoved -= OnModelParametersItemRemoved;
            }

            if (refNewValue != null)
            {
                // Subscribing before the lookup below means a parameter added to the new owner's
                // collection later is still picked up by OnModelParametersItemAdded.
                refNewValue.Model.Parameters.ItemAdded += OnModelParametersItemAdded;
                refNewValue.Model.Parameters.ItemRemoved += OnModelParametersItemRemoved;

                // Owner is read here instead of refNewValue; at this point both refer to the same
                // object because the field was set before this handler was called.
                ConvertedPropertyValueModel refValueModel = Owner.Model;
                string strParameterName = (Definition as DesignConverterInputDefinitionVM).ParameterInfo.Name;

                // FirstOrDefault takes the first parameter with a matching name; if none exists
                // the result is null, and a change to null makes the Value fall back to the
                // default through HandleServiceParameterChanged.
                this.ServiceParameter = refValueModel.Parameters.Where(delegate(ServiceParameterModel refArgument)
                {
                    return refArgument.ParamName == strParameterName;
                }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Handles the service parameter changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleServiceParameterChanged(ServiceParameterModel refOldValue, ServiceParameterModel refNewValue)
        {
            // The handler moves from the old parameter to the new one, so at most one parameter at
            // a time feeds this input through ModelPropertyModified.
            if (refOldValue != null)
            {
                refOldValue.ModelPropertyModified -= OnServiceParameterModelPropertyModified;
            }

            if (refNewValue != null)
            {
                refNewValue.ModelPropertyModified += OnServiceParameterModelPropertyModified;
            }

            // While UpdateModelFromValue assigns ServiceParameter, this flag is set, so Value is
            // not rebuilt from the parameter that was just created from it.
            if (!m_bIgnoreModelValueChanged)
            {
                // The design flag keeps the Value assignment made by UpdateValueFromModel from
                // going back into the model.
                m_bIgnoreDesignValueChanged = true;

                UpdateValueFromModel();

                m_bIgnoreDesignValueChanged = false;
            }
        }

        /// <summary>
        /// Handles the value changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected override void HandleValueChanged(DesignValueVM refOldValue, DesignValueVM refNewValue)
        {
            // The base handling runs first, and only then is the model rewritten; this happens
            // only when the change came from the designer rather than from the model.
            base.HandleValueChanged(refOldValue, refNewValue);

            // The flag is set by UpdateValueFromModel and its callers, so a Value built from the
            // model is not written straight back into it.
            if (!m_bIgnoreDesignValueChanged)
            {
                UpdateModelFromValue();
            }
        }

        #endregion

        #region Intern methods

        /// <summary>
        /// Updates the explicitly value within the converter value from the model.
        /// </summary>
        protected void UpdateValueFromModel()
        {
            // Without an owner there is no model to read, so Value is left as it is.
            if (Owner != null)
            {
                // Each Value assignment below calls HandleValueChanged, and this flag makes that
                // handler skip UpdateModelFromValue.
                m_bIgnoreDesignValueChanged = true;

                if (ServiceParameter != null)
                {
                    AbstractParameterModel refParameter = ServiceParameter.Parameter;

                    // The parameter's stored value decides which design value is built: each
                    // ValueParameterModel content type maps to one design value type, and an
                    // ArgumentParameterModel maps to a trigger value. For a parameter kind that
                    // none of the branches match, Value is not assigned.
                    if (refParameter is ValueParameterModel && (refParameter as ValueParameterModel).Value is ValuePropertyValueModel)
                    {
                        // An explicit value is passed through ConvertValue before it is wrapped in
                        // DesignExplicityValueVM.
                        object refValue = ConvertValue(((refParameter as ValueParameterModel).Value as ValuePropertyValueModel).ExplicitValue);

                        Value = new DesignExplicityValueVM(ConvertValue(refValue));
                    }
                    else if (refParameter is ValueParameterModel && (refParameter as ValueParameterModel).Value is ResourcePropertyValueModel)
                    {
                        // Only the resource reference is handed to the design value, so both sides
                        // point at the same ResourceModel.
                        ResourceModel refResource = ((refParameter as ValueParameterModel).Value as ResourcePropertyValueModel).Resource;

                        Value = new DesignResourceValueVM(refResource);
                    }
                    else if (refParameter is ValueParameterModel && (refParameter as ValueParameterModel).Value is CMSResourcePropertyValueModel)
                    {
                        CMSResourceModel refResource = ((refParameter as ValueParameterModel).Value as CMSResourcePropertyValueModel).CMSResource;

                        Value = new DesignCmsResourceValueVM(refResource);
                    }
                    else if (refParameter is ValueParameterModel && (refParameter as ValueParameterModel).Value is DataUriValueModel)
                    {
                        // The data URI model object itself is wrapped; UpdateModelFromValue later
                        // puts the same DataUri object back into a new parameter.
                        Value = new DesignDataUriValueVM((refParameter as ValueParameterModel).Value as DataUriValueModel);
                    }
                    else if (refParameter is ValueParameterModel && (refParameter as ValueParameterModel).Value is LocalUriValueModel)
                    {
                        Value = new DesignLocalUriValueVM((refParameter as ValueParameterModel).Value as LocalUriValueModel);
                    }
                    else if (refParameter is ValueParameterModel && (refParameter as ValueParameterModel).Value is VisualPropertyValueModel)
                    {
                        // A visual binding keeps its composite and property path as they are.
                        VisualModel refVisualModel = ((refParameter as ValueParameterModel).Value as VisualPropertyValueModel).Composite;
                        string strPropertyPath = ((refParameter as ValueParameterModel).Value as VisualPropertyValueModel).PropertyPath;

                        Value = new DesignCompositeBindingValueVM(refVisualModel, strPropertyPath);
                    }
                    else if (refParameter is ValueParameterModel && (refParameter as ValueParameterModel).Value is ExternalAssetPropertyValueModel)
                    {
                        var refExternalAssetModel = ((refParameter as ValueParameterModel).Value as ExternalAssetPropertyValueModel).Composite;
                        string strPropertyPath = ((refParameter as ValueParameterModel).Value as ExternalAssetPropertyValueModel).PropertyPath;

                        // An external asset path gets the prefix "DomainComponent/" in the
                        // designer; for example a stored path "Name" is shown as
                        // "DomainComponent/Name", and UpdateModelFromValue strips it again.
                        Value = new DesignCompositeBindingValueVM(refExternalAssetModel, "DomainComponent/" + strPropertyPath);
                    }
                    else if (refParameter is ValueParameterModel && (refParameter as ValueParameterModel).Value is BindingPropertyValueModel)
                    {
                        string strPropertyPath = ((refParameter as ValueParameterModel).Value as BindingPropertyValueModel).PropertyPath;

                        Value = new DesignContextPropertyFetchingValueVM(strPropertyPath);
                    }
                    else if (refParameter is ArgumentParameterModel)
                    {
                        // An argument parameter is shown as a trigger value that carries the
                        // argument name.
                        string strArgumentName = (refParameter as ArgumentParameterModel).ArgumentName;

                        Value = new DesignTriggerPropertyFetchingValueVM(strArgumentName);
                    }
                }
                else
                {
                    // No matching parameter means the input shows the default value.
                    this.Value = new DesignDefaultValueVM();
                }

                m_bIgnoreDesignValueChanged = false;
            }
        }

        /// <summary>
        /// Updates the model from the value.
        /// </summary>
        protected void UpdateModelFromValue()
        {
            // Every object on the path from Owner to ParameterInfo is checked, so with no owner,
            // model, collection or fitting definition the model is left unchanged.
            if (Owner != null && Owner.Model != null && Owner.Model != null && Owner.Model.Parameters != null
                && Definition != null && Definition is DesignConverterInputDefinitionVM && (Definition as DesignConverterInputDefinitionVM).ParameterInfo != null)
            {
                // The flag keeps the collection add and remove events, and the ServiceParameter
                // assignments below, from rebuilding Value while it is being written out.
                m_bIgnoreModelValueChanged = true;

                ConvertedPropertyValueModel refValueModel = Owner.Model;
                string strParameterName = (Definition as DesignConverterInputDefinitionVM).ParameterInfo.Name;

                // The existing parameter is found by name in the same way as in
                // HandleOwnerChanged; it is always replaced rather than edited in place.
                ServiceParameterModel refOldServiceParameter = refValueModel.Parameters.Where(delegate(ServiceParameterModel refArgument)
                {
                    return refArgument.ParamName == strParameterName;
                }).FirstOrDefault();

                if (refOldServiceParameter != null)
                {
                    // A resource value has its Resource set to null before the parameter is
                    // removed, so the dropped parameter no longer refers to the resource.
                    if (refOldServiceParameter != null && refOldServiceParameter.Parameter is ValueParameterModel && (refOldServiceParameter.Parameter as ValueParameterModel).Value is ResourcePropertyValueModel)
                    {
                        ResourcePropertyValueModel refResourcePropertyValueModel = (refOldServiceParameter.Parameter as ValueParameterModel).Value as ResourcePropertyValueModel;

                        refResourcePropertyValueModel.Resource = null;
                    }

                    // The old parameter is removed even when no branch below adds a new one; for a
                    // DesignDefaultValueVM, for example, the converter ends up with no parameter
                    // under this name.
                    refValueModel.Parameters.Remove(refOldServiceParameter);
                    this.ServiceParameter = null;
                }

                // Each branch builds a new ServiceParameterModel named after the input, fills it
                // with the model type that matches the kind of Value, adds it to the owner's
                // collection and then makes it the tracked parameter.
                if (Value is DesignExplicityValueVM)
                {
                    ServiceParameterModel refServiceParameter = new ServiceParameterModel();
                    refServiceParameter.ParamName = strParameterName;
                    // The explicit value is turned into a ValuePropertyValueModel by
                    // ConvertValueToPropertyValueModel.
                    ValuePropertyValueModel refValuePropertyValueModel = ConvertValueToPropertyValueModel((Value as DesignExplicityValueVM).ExplicitValue);
                    ValueParameterModel refValueParameterModel = new ValueParameterModel();
                    refValueParameterModel.Value = refValuePropertyValueModel;
                    refServiceParameter.Parameter = refValueParameterModel;
                    refValueModel.Parameters.Add(refServiceParameter);
                    this.ServiceParameter = refServiceParameter;
                }
                else if (Value is DesignResourceValueVM)
                {
                    ServiceParameterModel refServiceParameter = new ServiceParameterModel();
                    refServiceParameter.ParamName = strParameterName;
                    ResourcePropertyValueModel refResourcePropertyValueModel = new ResourcePropertyValueModel();
                    ValueParameterModel refValueParameterModel = new ValueParameterModel();
                    refValueParameterModel.Value = refResourcePropertyValueModel;
                    refServiceParameter.Parameter = refValueParameterModel;
                    refValueModel.Parameters.Add(refServiceParameter);
                    // The resource is attached only after the parameter has been added to the
                    // collection.
                    refResourcePropertyValueModel.Resource = (Value as DesignResourceValueVM).Resource;
                    this.ServiceParameter = refServiceParameter;
                }
                else if (Value is DesignCmsResourceValueVM)
                {
                    ServiceParameterModel refServiceParameter = new ServiceParameterModel();
                    refServiceParameter.ParamName = strParameterName;
                    CMSResourcePropertyValueModel refResourcePropertyValueModel = new CMSResourcePropertyValueModel();
                    ValueParameterModel refValueParameterModel = new ValueParameterModel();
                    refValueParameterModel.Value = refResourcePropertyValueModel;
                    refServiceParameter.Parameter = refValueParameterModel;
                    refValueModel.Parameters.Add(refServiceParameter);
                    refResourcePropertyValueModel.CMSResource = (Value as DesignCmsResourceValueVM).Resource;
                    this.ServiceParameter = refServiceParameter;
                }
                else if (Value is DesignDataUriValueVM)
                {
                    ServiceParameterModel refServiceParameter = new ServiceParameterModel();
                    refServiceParameter.ParamName = strParameterName;
                    ValueParameterModel refValueParameterModel = new ValueParameterModel();
                    // The DataUri object held by the design value is put into the model directly
                    // rather than copied.
                    refValueParameterModel.Value = (Value as DesignDataUriValueVM).DataUri;
                    refServiceParameter.Parameter = refValueParameterModel;
                    refValueModel.Parameters.Add(refServiceParameter);
                    this.ServiceParameter = refServiceParameter;
                }
                else if (Value is DesignLocalUriValueVM)
                {
                    ServiceParameterModel refServiceParameter = new ServiceParameterModel();
                    refServiceParameter.ParamName = strParameterName;
                    ValueParameterModel refValueParameterModel = new ValueParameterModel();
                    refValueParameterModel.Value = (Value as DesignLocalUriValueVM).LocalUri;
                    refServiceParameter.Parameter = refValueParameterModel;
                    refValueModel.Parameters.Add(refServiceParameter);
                    this.ServiceParameter = refServiceParameter;
                }
                else if (Value is DesignCompositeBindingValueVM)
                {
                    ServiceParameterModel refServiceParameter = new ServiceParameterModel();
                    refServiceParameter.ParamName = strParameterName;

                    // The kind of binding source decides the model type; a VisualModel becomes a
                    // visual property value.
                    if ((Value as DesignCompositeBindingValueVM).Source is VisualModel)
                    {
                        VisualPropertyValueModel refVisualPropertyValueModel = new VisualPropertyValueModel();
                        ValueParameterModel refValueParameterModel = new ValueParameterModel();
                        refValueParameterModel.Value = refVisualPropertyValueModel;
                        refServiceParameter.Parameter = refValueParameterModel;
                        refValueModel.Parameters.Add(refServiceParameter);
                        refVisualPropertyValueModel.PropertyPath = (Value as DesignCompositeBindingValueVM).PropertyPath;
                        refVisualPropertyValueModel.Composite = (Value as DesignCompositeBindingValueVM).Source as VisualModel;
                    }
                    else if ((Value as DesignCompositeBindingValueVM).Source is ExternalAssetModel)
                    {
                        ExternalAssetPropertyValueModel refExternalAssetPropertyValueModel = new ExternalAssetPropertyValueModel();
                        ValueParameterModel refValueParameterModel = new ValueParameterModel();
                        refValueParameterModel.Value = refExternalAssetPropertyValueModel;
                        refServiceParameter.Parameter = refValueParameterModel;
                        refValueModel.Parameters.Add(refServiceParameter);
                        var strPropertyPath = (Value as DesignCompositeBindingValueVM).PropertyPath;
                        // The designer's prefix is removed before the path is stored; for example
                        // "DomainComponent/Price" is stored as "Price", and a path without the
                        // prefix is stored unchanged.
                        if (strPropertyPath.StartsWith("DomainComponent/"))
                            strPropertyPath = strPropertyPath.Substring("DomainComponent/".Length);
                        refExternalAssetPropertyValueModel.PropertyPath = strPropertyPath;
                        refExternalAssetPropertyValueModel.Composite = (Value as DesignCompositeBindingValueVM).Source as ExternalAssetModel;
                    }
                    else
                    {
                        // A composite binding whose source is neither a VisualModel nor an
                        // ExternalAssetModel raises an exception after the parameter has been
                        // added to the collection.
                        throw new Exception("Invalid binding source");
                    }

                    // The tracked parameter is set only after the composite branch has filled the
                    // new parameter.
                    this.ServiceParameter = refServiceParameter;
                }
                else if (Value is DesignContextPropertyFetchingValueVM)
                {
                    ServiceParameterModel refServiceParameter = new ServiceParameterModel();
                    refServiceParameter.ParamName = strParameterName;
                    BindingPropertyValueModel refBindingPropertyValueModel = new BindingPropertyValueModel();
                    ValueParameterModel refValueParameterModel = new ValueParameterModel();
                    refValueParameterModel.Value = refBindingPropertyValueModel;
                    refServiceParameter.Parameter = refValueParameterModel;
                    refValueModel.Parameters.Add(refServiceParameter);
                    refBindingPropertyValueModel.PropertyPath = (Value as DesignContextPropertyFetchingValueVM).PropertyPath;
                    refBindingPropertyValueModel.BindingOriginalString = "current://" + refBindingPropertyValueModel.PropertyPath;

                    this.ServiceParameter = refServiceParameter;
                }
                else if (Value is DesignTriggerPropertyFetchingValueVM)
                {
                    ServiceParameterModel refServiceParameter = new ServiceParameterModel();
                    refServiceParameter.ParamName = strParameterName;
                    ArgumentParameterModel refArgumentParameterModel = new ArgumentParameterModel();
                    // The trigger value's PropertyPath becomes the argument name, the reverse of
                    // the mapping in UpdateValueFromModel.
                    refArgumentParameterModel.ArgumentName = (Value as DesignTriggerPropertyFetchingValueVM).PropertyPath;
                    refServiceParameter.Parameter = refArgumentParameterModel;
                    refValueModel.Parameters.Add(refServiceParameter);
                    this.ServiceParameter = refServiceParameter;
                }

                // Clearing the flag lets changes from the model side reach this input again.
                m_bIgnoreModelValueChanged = false;
            }
        }

        #endregion

        #endregion

        #region IFWDisposable methods

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <returns></returns>
        public override DesignValueVM GetDefaultValue()
        {
            // Definitions of any other type, or without a DefaultValue, fall back to the base
            // default.
            DesignConverterInputDefinitionVM refConverterInputDesignWrapperVM = Definition as DesignConverterInputDefinitionVM;

            if (refConverterInputDesignWrapperVM != null && refConverterInputDesignWrapperVM.DefaultValue != null)
            {
                // The definition's default is wrapped as an explicit value, so selecting the
                // default writes a real explicit parameter into the model instead of removing it.
                return new DesignExplicityValueVM(refConverterInputDesignWrapperVM.DefaultValue);
            }
            else
            {
                return base.GetDefaultValue();
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="refValue">The ref value.</param>
        public override void SetValue(DesignValueVM refValue)
        {
            // A value that CheckValueValid rejects is ignored, with no change to Value or to the
            // model.
            if (CheckValueValid(refValue))
            {
                // The model-side flag is raised for the assignment below, whose HandleValueChanged
                // call writes the model through UpdateModelFromValue; that method clears the flag
                // again when it finishes.
                m_bIgnoreModelValueChanged = true;

                // A request for the default is resolved through GetDefaultValue, so the stored
                // Value is the definition's explicit default when the definition has one.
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

        /// <summary>
        /// Creates the converter input editor providing the choices to type or type and designate a data item to be
        /// the converter parameter value.
        /// </summary>
        /// <returns>
        /// The converter input editor.
        /// </returns>
        public virtual ConverterInputEditorVM CreateConverterInputEditor()
        {
            // The editor receives this input together with the shared services locator.
            return new ConverterInputEditorVM(ServicesLocator, this);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            // Clearing Owner through the property runs HandleOwnerChanged, which drops the tracked
            // parameter and unhooks the collection events before the base class is disposed.
            this.Owner = null;

            base.Dispose();
        }

        #endregion
    }
}
