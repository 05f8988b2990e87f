/*
 * Keeps one operand (left or right) of a ComparisonConditionModel in step with the design value
 * that this named-value view model exposes. Changes flow both ways. Model events and Model swaps
 * go through UpdateValueFromModel, which turns the operand's parameter model into a matching
 * Design*ValueVM. Value changes go through HandleValueChanged into UpdateModelFromValue, which
 * builds a new parameter model and writes it to the operand. Two ignore flags stop each direction
 * from echoing back into the other. Which operand is used comes from the
 * DesignTriggerConditionArgumentDefinitionVM that the constructor hands to the base class as
 * Definition.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Contracts;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Presentation.Model.Model.Properties;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Binds a trigger condition argument to its comparison model. The operand side is fixed when
    /// the object is constructed.
    /// </summary>
    public class DesignTriggerConditionArgumentVM : DesignNamedValueVM
    {
        public event IFWPropertyChangedEventHandler<DesignTriggerConditionVM> OwnerChanged;
        protected DesignTriggerConditionVM m_refOwner;
        /// <summary>
        /// Reassigning the same reference does nothing. On a real change the order is: the
        /// HandleOwnerChanged hook, then the "Owner" property notification, then OwnerChanged with
        /// the old and new owner.
        /// </summary>
        public DesignTriggerConditionVM Owner
        {
            get
            {
                return m_refOwner;
            }
            set
            {
                DesignTriggerConditionVM refOldValue = m_refOwner;
                if (m_refOwner != value)
                {
                    m_refOwner = value;
                    HandleOwnerChanged(refOldValue, m_refOwner);
                    NotifyPropertyChanged("Owner");
                    RaiseOwnerChanged(refOldValue, m_refOwner);
                }
            }
        }
        /// <summary>
        /// OwnerChanged is raised only when at least one handler is attached. The args carry the
        /// previous and the new owner.
        /// </summary>
        protected void RaiseOwnerChanged(DesignTriggerConditionVM refOldValue, DesignTriggerConditionVM refNewValue)
        {
            if (OwnerChanged != null)
                OwnerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerConditionVM>(refOldValue, refNewValue));
        }

        public event IFWPropertyChangedEventHandler<ComparisonConditionModel> ModelChanged;
        protected ComparisonConditionModel m_refModel;
        /// <summary>
        /// Same change pattern as Owner. HandleModelChanged runs before the "Model" notification,
        /// so listeners of that notification already see Value rebuilt from the new model.
        /// </summary>
        public ComparisonConditionModel Model
        {
            get
            {
                return m_refModel;
            }
            set
            {
                ComparisonConditionModel refOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }
        /// <summary>
        /// ModelChanged is raised only when it has subscribers. It passes the replaced model and
        /// the new model.
        /// </summary>
        protected void RaiseModelChanged(ComparisonConditionModel refOldValue, ComparisonConditionModel refNewValue)
        {
            if (ModelChanged != null)
                ModelChanged(this, new IFWPropertyChangedEventArgs<ComparisonConditionModel>(refOldValue, refNewValue));
        }

        /// <summary>
        /// True while UpdateValueFromModel assigns Value. While it is set, HandleValueChanged does
        /// not write the value back into the model it was just read from.
        /// </summary>
        protected bool m_bIgnoreDesignValueChanged = false;
        /// <summary>
        /// True while this object writes an operand into the model. While it is set, the model's
        /// own change events do not trigger a re-read of the value being written.
        /// </summary>
        protected bool m_bIgnoreModelValueChanged = false;

        /// <summary>
        /// Owner is set before Model. Setting Model subscribes to its events and fills Value from
        /// the chosen operand right away. If refModel is null, Value becomes a
        /// DesignDefaultValueVM.
        /// </summary>
        public DesignTriggerConditionArgumentVM(IIFWServicesLocator refServicesLocator, DesignTriggerConditionVM refTriggerCondition, ComparisonConditionModel refModel, DesignConditionOperand eOperand) : base(refServicesLocator, new DesignTriggerConditionArgumentDefinitionVM(refServicesLocator, eOperand))
        {
            this.Owner = refTriggerCondition;
            this.Model = refModel;
        }

        /// <summary>
        /// Adding an item to the model re-reads the operand into Value. Items this object adds
        /// itself while writing the model are skipped.
        /// </summary>
        protected void OnModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
            if (!m_bIgnoreModelValueChanged)
            {
                UpdateValueFromModel();
            }
        }

        /// <summary>
        /// Removing an item from the model is handled like an addition: it re-reads Value unless
        /// this object is writing the model.
        /// </summary>
        protected void OnModelCollectionItemRemoved(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs)
        {
            if (!m_bIgnoreModelValueChanged)
            {
                UpdateValueFromModel();
            }
        }

        /// <summary>
        /// Any property change in the model re-reads the operand, except changes made by
        /// UpdateModelFromValue or SetOperandModelValue.
        /// </summary>
        protected void OnModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            if (!m_bIgnoreModelValueChanged)
            {
                UpdateValueFromModel();
            }
        }

        /// <summary>
        /// Empty hook called on every real Owner change, before notification. Subclasses may
        /// override it.
        /// </summary>
        protected virtual void HandleOwnerChanged(DesignTriggerConditionVM refOldValue, DesignTriggerConditionVM refNewValue)
        {
        }

        /// <summary>
        /// Detaches the three model handlers from the old model and attaches them to the new one.
        /// This keeps each model subscribed at most once through this object. It then rebuilds
        /// Value. When the new model is null, that rebuild yields the default value.
        /// </summary>
        protected virtual void HandleModelChanged(ComparisonConditionModel refOldValue, ComparisonConditionModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ModelPropertyModified -= OnModelPropertyModified;
                refOldValue.ModelCollectionItemAdded -= OnModelCollectionItemAdded;
                refOldValue.ModelCollectionItemRemoved -= OnModelCollectionItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ModelPropertyModified += OnModelPropertyModified;
                refNewValue.ModelCollectionItemAdded += OnModelCollectionItemAdded;
                refNewValue.ModelCollectionItemRemoved += OnModelCollectionItemRemoved;
            }
            UpdateValueFromModel();
        }

        /// <summary>
        /// The base handling runs first. The model is written only when the new value came from the
        /// user or SetValue, not from UpdateValueFromModel.
        /// </summary>
        protected override void HandleValueChanged(DesignValueVM refOldValue, DesignValueVM refNewValue)
        {
            base.HandleValueChanged(refOldValue, refNewValue);
            if (!m_bIgnoreDesignValueChanged)
            {

                m_bIgnoreModelValueChanged = true;
                UpdateModelFromValue();
                m_bIgnoreModelValueChanged = false;
            }
        }

        /// <summary>
        /// Reads the operand that Definition selects and maps its parameter model type to a design
        /// value. For example, a ValueParameterModel wrapping a ValuePropertyValueModel with
        /// ExplicitValue "5" becomes a DesignExplicityValueVM of ConvertValue("5"). A null Model or
        /// Definition, an unmatched operand or parameter type, or a missing converter definition
        /// all end in DesignDefaultValueVM.
        /// </summary>
        protected void UpdateValueFromModel()
        {
            m_bIgnoreDesignValueChanged = true;

            bool hasValue = false;
            if (Model != null && Definition != null)
            {
                AbstractParameterModel refOperand = null;
                // An operand setting other than eLeft or eRight leaves refOperand null, which
                // later produces the default value.
                if ((Definition as DesignTriggerConditionArgumentDefinitionVM).Operand == DesignConditionOperand.eLeft)
                {
                    refOperand = Model.LeftOperand;
                }
                else if ((Definition as DesignTriggerConditionArgumentDefinitionVM).Operand == DesignConditionOperand.eRight)
                {
                    refOperand = Model.RightOperand;
                }
                // ValueParameterModel wraps a property value model. The chain below picks the
                // design value class by that wrapped value's runtime type, checked in the order
                // written.
                if (refOperand is ValueParameterModel)
                {
                    ValueParameterModel refValueParameterModel = refOperand as ValueParameterModel;
                    if (refValueParameterModel.Value is SellaNex.Presentation.Model.Properties.ValuePropertyValueModel)
                    {
                        string stringValue = (refValueParameterModel.Value as SellaNex.Presentation.Model.Properties.ValuePropertyValueModel).ExplicitValue;
                        Value = new DesignExplicityValueVM(ConvertValue(stringValue));
                        hasValue = true;
                    }
                    else if (refValueParameterModel.Value is ResourcePropertyValueModel)
                    {
                        ResourceModel refResource = (refValueParameterModel.Value as ResourcePropertyValueModel).Resource;
                        Value = new DesignResourceValueVM(refResource);
                        hasValue = true;
                    }
                    else if (refValueParameterModel.Value is SellaNex.Presentation.Model.Model.Properties.CMSResourcePropertyValueModel)
                    {
                        CMSResourceModel refCmsResource = (refValueParameterModel.Value as SellaNex.Presentation.Model.Model.Properties.CMSResourcePropertyValueModel).CMSResource;
                        Value = new DesignCmsResourceValueVM(refCmsResource);
                        hasValue = true;
                    }
                    else if (refValueParameterModel.Value is DataUriValueModel)
                    {
                        Value = new DesignDataUriValueVM(refValueParameterModel.Value as DataUriValueModel);
                        hasValue = true;
                    }
                    else if (refValueParameterModel.Value is LocalUriValueModel)
                    {
                        Value = new DesignLocalUriValueVM(refValueParameterModel.Value as LocalUriValueModel);
                        hasValue = true;
                    }
                    else if (refValueParameterModel.Value is ConvertedPropertyValueModel)
                    {
                        ConvertedPropertyValueModel refConvertedPropertyValueModel = refValueParameterModel.Value as ConvertedPropertyValueModel;
                        // The converter definition is looked up through IPresentationService. If
                        // the lookup returns null, hasValue stays false and the argument shows the
                        // default value.
                        DesignConverterDefinitionVM refConverterDefinition = ServicesLocator.Resolve<IPresentationService>().PresentationDefinition.GetConverterDefinitionFromConvertedPropertyValueModel(refConvertedPropertyValueModel);
                        if (refConverterDefinition != null)
                        {
                            Value = new DesignConverterBindingValueVM(refConverterDefinition, refValueParameterModel.Value as ConvertedPropertyValueModel);
                            hasValue = true;
                        }
                    }
                    else if (refValueParameterModel.Value is VisualPropertyValueModel)
                    {
                        VisualModel refVisual = (refValueParameterModel.Value as VisualPropertyValueModel).Composite;
                        string refPath = (refValueParameterModel.Value as VisualPropertyValueModel).PropertyPath;
                        // A visual binding keeps its composite and path as they are.
                        // UpdateModelFromValue tells it apart from an external asset binding by
                        // the type of Source.
                        Value = new DesignCompositeBindingValueVM(refVisual, refPath);
                        hasValue = true;
                    }
                    else if (refValueParameterModel.Value is ExternalAssetPropertyValueModel)
                    {
                        ExternalAssetModel refExternalAsset = (refValueParameterModel.Value as ExternalAssetPropertyValueModel).Composite;
                        // The "DomainComponent/" prefix exists only on the design side. For
                        // example, "Title" is shown as "DomainComponent/Title".
                        // UpdateModelFromValue strips the prefix again before storing the path.
                        string refPath = "DomainComponent/" + (refValueParameterModel.Value as ExternalAssetPropertyValueModel).PropertyPath;
                        Value = new DesignCompositeBindingValueVM(refExternalAsset, refPath);
                        hasValue = true;
                    }
                    else if (refValueParameterModel.Value is BindingPropertyValueModel)
                    {
                        string refPath = (refValueParameterModel.Value as BindingPropertyValueModel).PropertyPath;
                        // A plain binding value becomes a context property fetch that carries only
                        // the property path.
                        Value = new DesignContextPropertyFetchingValueVM(refPath);
                        hasValue = true;
                    }
                }
                else if (refOperand is ArgumentParameterModel)
                {
                    // An ArgumentParameterModel means the operand reads a trigger argument, so its
                    // ArgumentName becomes the fetched property path.
                    Value = new DesignTriggerPropertyFetchingValueVM((refOperand as ArgumentParameterModel).ArgumentName);
                    hasValue = true;
                }
            }

            // Covers every path that found nothing to show, so Value is never left holding a value
            // from the previous model.
            if (!hasValue)
            {
                Value = new DesignDefaultValueVM();
            }

            // Cleared before the summary refresh, so later Value changes write to the model again.
            m_bIgnoreDesignValueChanged = false;

            UpdateBindingSummaryProvider();
        }

        /// <summary>
        /// Rebuilds the operand from the current Value. It runs only when Owner and Definition are
        /// set. It raises its own ignore flag, so the model events fired by these writes do not
        /// re-read Value.
        /// </summary>
        protected void UpdateModelFromValue()
        {
            m_bIgnoreModelValueChanged = true;

            if (Owner != null && Definition != null)
            {
                // Clears the operand first. If Value matches none of the branches below, the
                // operand stays null.
                SetOperandModelValue(null);

                if (Value is DesignExplicityValueVM)
                {
                    SellaNex.Presentation.Model.Properties.ValuePropertyValueModel refValuePropertyValue = new SellaNex.Presentation.Model.Properties.ValuePropertyValueModel();
                    refValuePropertyValue.ExplicitValue = Convert.ToString((Value as DesignExplicityValueVM).ExplicitValue, CultureInfo.InvariantCulture);
                    SetOperandModelValue(new ValueParameterModel() { Value = refValuePropertyValue });
                }
                else if (Value is DesignResourceValueVM)
                {
                    ResourcePropertyValueModel refResourcePropertyValue = new ResourcePropertyValueModel();
                    // The new value model is attached to the operand before its Resource is filled
                    // in. The CMS resource, visual and external asset branches follow the same
                    // order.
                    SetOperandModelValue(new ValueParameterModel() { Value = refResourcePropertyValue });
                    refResourcePropertyValue.Resource = (Value as DesignResourceValueVM).Resource;
                }
                else if (Value is DesignCmsResourceValueVM)
                {
                    // Same attach-then-fill sequence as the resource branch, using the CMS
                    // resource model and the resource held by the design value.
                    SellaNex.Presentation.Model.Model.Properties.CMSResourcePropertyValueModel refCmsResourcePropertyValue = new SellaNex.Presentation.Model.Model.Properties.CMSResourcePropertyValueModel();
                    SetOperandModelValue(new ValueParameterModel() { Value = refCmsResourcePropertyValue });
                    refCmsResourcePropertyValue.CMSResource = (Value as DesignCmsResourceValueVM).Resource;
                }
                else if (Value is DesignDataUriValueVM)
                {
                    // Data URI and local URI values store the design value's own model objects
                    // directly, without building a new one.
                    SetOperandModelValue(new ValueParameterModel() { Value = (Value as DesignDataUriValueVM).DataUri });
                }
                else if (Value is DesignLocalUriValueVM)
                {
                    SetOperandModelValue(new ValueParameterModel() { Value = (Value as DesignLocalUriValueVM).LocalUri });
                }
                else if (Value is DesignConverterBindingValueVM)
                {
                    // Reuses the ConvertedPropertyValueModel held by the design value. Its
                    // ConverterInstance is cleared while the model is attached as the operand and
                    // restored right after, so the attach happens without it.
                    ConvertedPropertyValueModel refConvertedPropertyValue = (Value as DesignConverterBindingValueVM).Model;
                    PropertyValueModel refConverterInstance = refConvertedPropertyValue.ConverterInstance;
                    refConvertedPropertyValue.ConverterInstance = null;
                    SetOperandModelValue(new ValueParameterModel() { Value = refConvertedPropertyValue });
                    refConvertedPropertyValue.ConverterInstance = refConverterInstance;
                }
                else if (Value is DesignCompositeBindingValueVM)
                {
                    DesignCompositeBindingValueVM refCompositeBindingValue = Value as DesignCompositeBindingValueVM;
                    if (refCompositeBindingValue.Source is VisualModel)
                    {
                        VisualPropertyValueModel refVisualPropertyValue = new VisualPropertyValueModel();
                        SetOperandModelValue(new ValueParameterModel() { Value = refVisualPropertyValue });
                        refVisualPropertyValue.PropertyPath = refCompositeBindingValue.PropertyPath;
                        refVisualPropertyValue.Composite = refCompositeBindingValue.Source as VisualModel;
                    }
                    else if (refCompositeBindingValue.Source is ExternalAssetModel)
                    {
                        ExternalAssetPropertyValueModel refExternalAssetPropertyValue = new ExternalAssetPropertyValueModel();
                        SetOperandModelValue(new ValueParameterModel() { Value = refExternalAssetPropertyValue });
                        string refPath = refCompositeBindingValue.PropertyPath;

                        // Undoes the prefix added in UpdateValueFromModel. For example,
                        // "DomainComponent/Title" is stored as "Title". A path without the prefix
                        // is stored unchanged.
                        if (refPath.StartsWith("DomainComponent/"))
                            refPath = refPath.Substring("DomainComponent/".Length);

                        refExternalAssetPropertyValue.PropertyPath = refPath;                        
                        refExternalAssetPropertyValue.Composite = refCompositeBindingValue.Source as ExternalAssetModel;
                    }
                    else
                    {
                        // Any composite binding whose Source is neither a VisualModel nor an
                        // ExternalAssetModel aborts the write. The operand is left null by the
                        // earlier clear.
                        throw new Exception("Invalid binding source");
                    }
                }
                else if (Value is DesignContextPropertyFetchingValueVM)
                {
                    PropertyValueModel refValueContextPropertyValue = null;
                    BindingPropertyValueModel refBindingPropertyValue = new BindingPropertyValueModel();
                    refBindingPropertyValue.PropertyPath = (Value as DesignContextPropertyFetchingValueVM).PropertyPath;
                    refBindingPropertyValue.BindingOriginalString = "current://" + refBindingPropertyValue.PropertyPath;
                    refValueContextPropertyValue = refBindingPropertyValue;
                    SetOperandModelValue(new ValueParameterModel() { Value = refValueContextPropertyValue });
                }
                else if (Value is DesignTriggerPropertyFetchingValueVM)
                {
                    // A trigger property fetch becomes an ArgumentParameterModel, the form
                    // UpdateValueFromModel maps back to DesignTriggerPropertyFetchingValueVM.
                    SetOperandModelValue(new ArgumentParameterModel() { ArgumentName = (Value as DesignTriggerPropertyFetchingValueVM).PropertyPath });
                }
                else if (Value is DesignDefaultValueVM)
                {
                    // The default is stored as an explicit empty string. A later
                    // UpdateValueFromModel reads it back as a DesignExplicityValueVM built from
                    // ConvertValue(""), not as DesignDefaultValueVM.
                    SetOperandModelValue(new ValueParameterModel() { Value = new SellaNex.Presentation.Model.Properties.ValuePropertyValueModel() { ExplicitValue = "" } });
                }
            }

            m_bIgnoreModelValueChanged = false;

            // Runs even when Owner or Definition was null and nothing was written.
            UpdateBindingSummaryProvider();
        }

        /// <summary>
        /// Writes to LeftOperand or RightOperand depending on the definition's operand. For any
        /// other operand value the call does nothing.
        /// </summary>
        protected void SetOperandModelValue(AbstractParameterModel refParameterModel)
        {
            if ((Definition as DesignTriggerConditionArgumentDefinitionVM).Operand == DesignConditionOperand.eLeft)
            {
                Model.LeftOperand = refParameterModel;
            } 
            else if ((Definition as DesignTriggerConditionArgumentDefinitionVM).Operand == DesignConditionOperand.eRight)
            {
                Model.RightOperand = refParameterModel;
            }
        }

        /// <summary>
        /// Values that fail CheckValueValid are ignored. A DesignDefaultValueVM request is replaced
        /// by whatever GetDefaultValue returns, so the stored value may differ from the one passed
        /// in.
        /// </summary>
        public override void SetValue(DesignValueVM refValue)
        {
            if (CheckValueValid(refValue))
            {
                if (refValue is DesignDefaultValueVM)
                {
                    Value = GetDefaultValue();
                }
                else
                {
                    Value = refValue;
                }
            }
        }

        /// <summary>
        /// Returns a new DefaultTriggerArgumentEditor bound to this argument on every call. Nothing
        /// is cached.
        /// </summary>
        public TriggerArgumentEditor CreateTriggerArgumentEditor()
        {
            return new DefaultTriggerArgumentEditor(ServicesLocator, this);
        }

        /// <summary>
        /// Returns the parameter model currently held by the chosen operand. The result is null
        /// when there is no Model, the operand is unset, or the definition's operand is neither
        /// side.
        /// </summary>
        public override AbstractModel GetContextModel()
        {
            if (Model != null)
            {
                if ((Definition as DesignTriggerConditionArgumentDefinitionVM).Operand == DesignConditionOperand.eLeft)
                {
                    return Model.LeftOperand;
                }
                else if ((Definition as DesignTriggerConditionArgumentDefinitionVM).Operand == DesignConditionOperand.eRight)
                {
                    return Model.RightOperand;
                }
            }
            return null;
        }

        /// <summary>
        /// Setting Model to null unhooks the model events and resets Value to the default without
        /// writing to the detached model, because the design-value ignore flag is up. Clearing
        /// Owner still raises OwnerChanged before the base disposal runs.
        /// </summary>
        public override void Dispose()
        {
            Model = null;
            Owner = null;
            base.Dispose();
        }
    }
}
