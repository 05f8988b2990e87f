/*
 * Keeps one trigger argument's design-time value in step with a matching comparison condition in
 * the owning trigger's condition list, in both directions. UpdateConditionModel finds the
 * condition whose operator and left-hand argument name match the argument definition, and the
 * ConditionModel setter moves change handlers onto it. Changes on the model side go through
 * UpdateValueFromModel, which turns the condition's right operand into a design value object.
 * Changes on the design side go through UpdateModelFromValue, which swaps the condition for a
 * newly built one at the head of the list. Two shared flags, m_bIgnoreDesignValueChanged and
 * m_bIgnoreModelValueChanged, stop each direction from echoing back into the other.
 */
using System;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions;
using System.Globalization;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Contracts;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Design-time view model for a trigger argument stored as a ComparisonConditionModel. The left
    /// operand is an ArgumentParameterModel naming the argument, and the right operand holds the
    /// value. The syncing logic acts only when Definition is a
    /// DesignConditionTriggerArgumentDefinitionVM.
    /// </summary>
    public class DesignConditionTriggerArgumentVM : DesignTriggerArgumentVM
    {
        #region ModelConditionModelProperty

        /// <summary>
        /// Backing field for ConditionModel. It is null when no condition in the owner's list
        /// matches the definition. Writing the field directly skips handler rewiring and
        /// notifications.
        /// </summary>
        protected ComparisonConditionModel m_refConditionModel;

        public ComparisonConditionModel ConditionModel
        {
            get
            {
                return m_refConditionModel;
            }
            set
            {
                // The old value is captured before assignment so handlers can be detached from it
                // and so listeners receive it.
                ComparisonConditionModel refOldValue = m_refConditionModel;

                if (ValidateConditionModelChange(refOldValue, value))
                {
                    // The field is set first so HandleConditionModelChanged and
                    // UpdateValueFromModel read the new condition. Handlers are then moved before
                    // PropertyChanged, and the typed event fires last with both old and new
                    // values.
                    m_refConditionModel = value;
                    HandleConditionModelChanged(refOldValue, m_refConditionModel);
                    NotifyPropertyChanged("ConditionModel"); // One PropertyChanged per property
                    RaiseConditionModelChanged(refOldValue, m_refConditionModel);
                }
            }
        }

        #endregion
        #region ModelConditionModelChanged

        public event IFWPropertyChangedEventHandler<ComparisonConditionModel> ConditionModelChanged;

        protected void RaiseConditionModelChanged(ComparisonConditionModel refOldValue, ComparisonConditionModel refNewValue)
        {
            if (ConditionModelChanged != null)
            {
                ConditionModelChanged(this, new IFWPropertyChangedEventArgs<ComparisonConditionModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Returns false when the requested condition == the current one. Re-assigning the same
        /// instance, as happens when UpdateConditionModel finds the same match again, then does no
        /// rewiring and no value refresh, and raises no events.
        /// </summary>
        protected virtual Boolean ValidateConditionModelChange(ComparisonConditionModel refOldValue, ComparisonConditionModel refRequestedValue)
        {
            if (refOldValue == refRequestedValue)
                return false;

            return true;
        }

        #endregion

        #region Constructor/Destructor

        public DesignConditionTriggerArgumentVM(IIFWServicesLocator refServicesLocator, DesignTriggerVM refOwner, DesignTriggerArgumentDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refDefinition)
        {
        }

        #endregion

        #region Handle Owner Events

        /// <summary>
        /// Set while the design Value is being written from the model, so HandleValueChanged does
        /// not push that Value back into the condition list.
        /// </summary>
        protected bool m_bIgnoreDesignValueChanged = false;
        /// <summary>
        /// Set while the condition list is being written from the design Value, so model
        /// notifications raised by that write do not rebuild Value from the model.
        /// </summary>
        protected bool m_bIgnoreModelValueChanged = false;

        /// <summary>
        /// Any add to the owner's condition list can introduce a new matching condition. The match
        /// is therefore searched again instead of inspecting the added item.
        /// </summary>
        protected void OnModelConditionsItemAdded(Object sender, SellaNex.Events.IFWGenericEventArgs<Object> e)
        {
            UpdateConditionModel();
        }

        /// <summary>
        /// A removal may take away the current match, so the search runs again and may clear
        /// ConditionModel.
        /// </summary>
        protected void OnModelConditionsItemRemoved(Object sender, SellaNex.Events.IFWGenericEventArgs<Object> e)
        {
            UpdateConditionModel();
        }

        /// <summary>
        /// Edits inside the current condition, such as a changed right operand, refresh the design
        /// Value unless this class is itself writing the model. The design flag is raised around
        /// the refresh so the rebuilt Value is not written back.
        /// </summary>
        protected void OnConditionModelModelPropertyModified(SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel refSource, SellaNex.Presentation.Model.Common.ModelPropertyModifiedEventArgs refArgs)
        {
            if (!m_bIgnoreModelValueChanged)
            {
                m_bIgnoreDesignValueChanged = true;
                UpdateValueFromModel();
                m_bIgnoreDesignValueChanged = false;
            }
        }

        /// <summary>
        /// Same guarded refresh as for property edits, for items added to collections inside the
        /// condition.
        /// </summary>
        protected void OnConditionModelCollectionItemAdded(SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel refSource, SellaNex.Presentation.Model.Common.ModelCollectionItemAddedEventArgs refArgs)
        {
            if (!m_bIgnoreModelValueChanged)
            {
                m_bIgnoreDesignValueChanged = true;
                UpdateValueFromModel();
                m_bIgnoreDesignValueChanged = false;
            }
        }

        /// <summary>
        /// Same guarded refresh, for items removed from collections inside the condition.
        /// </summary>
        protected void OnConditionModelCollectionItemRemoved(SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel refSource, SellaNex.Presentation.Model.Common.ModelCollectionItemRemovedEventArgs refArgs)
        {
            if (!m_bIgnoreModelValueChanged)
            {
                m_bIgnoreDesignValueChanged = true;
                UpdateValueFromModel();
                m_bIgnoreDesignValueChanged = false;
            }
        }

        #endregion

        #region Handle OwnerModelValueChanged

        /// <summary>
        /// Moves the conditions-list subscriptions from the old owner's model to the new one, then
        /// looks up the matching condition again. With a null owner or a missing list, no handlers
        /// are attached.
        /// </summary>
        protected override void HandleOwnerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            base.HandleOwnerChanged(refOldValue, refNewValue);

            if (refOldValue != null &&
              refOldValue.Model != null && refOldValue.Model != null &&
              refOldValue.Model.ConditionsList != null && refOldValue.Model.ConditionsList.Conditions != null)
            {
                refOldValue.Model.ConditionsList.Conditions.ItemAdded -= OnModelConditionsItemAdded;
                refOldValue.Model.ConditionsList.Conditions.ItemRemoved -= OnModelConditionsItemRemoved;
            }

            if (refNewValue != null &&
              refNewValue.Model != null && refNewValue.Model != null &&
              refNewValue.Model.ConditionsList != null && refNewValue.Model.ConditionsList.Conditions != null)
            {
                refNewValue.Model.ConditionsList.Conditions.ItemAdded += OnModelConditionsItemAdded;
                refNewValue.Model.ConditionsList.Conditions.ItemRemoved += OnModelConditionsItemRemoved;
            }

            // Runs even when neither owner has a list, so a condition from the previous owner is
            // dropped and ConditionModel becomes null.
            UpdateConditionModel();
        }

        /// <summary>
        /// Runs from the ConditionModel setter after the field has changed. It detaches the three
        /// change handlers from the previous condition and attaches them to the new one, so only
        /// the current condition drives updates. A null side is skipped.
        /// </summary>
        protected virtual void HandleConditionModelChanged(ComparisonConditionModel refOldValue, ComparisonConditionModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ModelPropertyModified -= OnConditionModelModelPropertyModified;
                refOldValue.ModelCollectionItemAdded -= OnConditionModelCollectionItemAdded;
                refOldValue.ModelCollectionItemRemoved -= OnConditionModelCollectionItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ModelPropertyModified += OnConditionModelModelPropertyModified;
                refNewValue.ModelCollectionItemAdded += OnConditionModelCollectionItemAdded;
                refNewValue.ModelCollectionItemRemoved += OnConditionModelCollectionItemRemoved;
            }
            // When the change comes from UpdateModelFromValue (model flag set), Value already
            // describes the newly inserted condition and is not rebuilt from it.
            if (!m_bIgnoreModelValueChanged)
            {
                m_bIgnoreDesignValueChanged = true;
                UpdateValueFromModel();
                m_bIgnoreDesignValueChanged = false;
            }
            // Runs whether or not the flag is set, so the summary follows every condition change.
            this.UpdateBindingSummaryProvider();
        }

        #endregion

        /// <summary>
        /// Entry point for design-side changes. A new Value is pushed into the condition list
        /// unless it was produced by UpdateValueFromModel, which holds the design flag.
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
        /// The definition supplies the operator and argument name used for matching. The condition
        /// is therefore looked up again, and Value is rebuilt from the match, or reset to the
        /// default when nothing matches.
        /// </summary>
        protected override void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
        {
            base.HandleDefinitionChanged(refOldValue, refNewValue);

            UpdateConditionModel();
            UpdateValueFromModel();
        }

        #region ModelUpdatedFromValue

        /// <summary>
        /// Linear scan of the owner's conditions. The first ComparisonConditionModel wins if its
        /// Operator equals the definition's TriggerConditionType and its left operand is an
        /// ArgumentParameterModel named TriggerParameterName. Example: with name X and operator O,
        /// a condition O(argument X, …) matches, while O(argument Y, …) and non-comparison
        /// conditions are skipped. Later duplicates are ignored.
        /// </summary>
        protected void UpdateConditionModel()
        {
            bool bFound = false;
            if (this.Owner != null && this.Definition != null && this.Definition is DesignConditionTriggerArgumentDefinitionVM &&
              this.Owner.Model != null && this.Owner.Model.ConditionsList != null && this.Owner.Model.ConditionsList.Conditions != null)
            {
                DesignConditionTriggerArgumentDefinitionVM refCondition = this.Definition as DesignConditionTriggerArgumentDefinitionVM;

                foreach (ConditionModel condModel in this.Owner.Model.ConditionsList.Conditions)
                {
                    if (condModel is ComparisonConditionModel)
                    {
                        ComparisonConditionModel comp = condModel as ComparisonConditionModel;
                        if (comp.Operator == refCondition.TriggerConditionType && comp.LeftOperand is ArgumentParameterModel && (comp.LeftOperand as ArgumentParameterModel).ArgumentName == refCondition.TriggerParameterName)
                        {
                            this.ConditionModel = comp;
                            bFound = true;
                            break;
                        }
                    }
                }
            }
            // A missing owner, a non-condition definition, a missing list or no match all set
            // ConditionModel to null, which also detaches its handlers.
            if (!bFound)
                this.ConditionModel = null;
        }

        /// <summary>
        /// Maps the kind of the condition's right-operand value to a matching design value object.
        /// Only ValueParameterModel operands are handled, and the first matching branch in this
        /// order is used.
        /// </summary>
        protected void UpdateValueFromModel()
        {
            // Raised here as well as by callers, so assigning Value below does not run
            // UpdateModelFromValue. It is cleared again at the end.
            m_bIgnoreDesignValueChanged = true;
            bool bFound = false;
            if (this.ConditionModel != null)
            {
                AbstractParameterModel refValue = this.ConditionModel.RightOperand;
                if (refValue is ValueParameterModel && (refValue as ValueParameterModel).Value is ValuePropertyValueModel)
                {
                    ValuePropertyValueModel valValue = (refValue as ValueParameterModel).Value as ValuePropertyValueModel;
                    string refString = valValue.ExplicitValue;

                    // The stored text passes through ConvertValue before being wrapped. The
                    // reverse direction writes it back with the invariant culture.
                    this.Value = new DesignExplicityValueVM(ConvertValue(refString));
                    bFound = true;
                }
                else if (refValue is ValueParameterModel && (refValue as ValueParameterModel).Value is ResourcePropertyValueModel)
                {
                    ResourcePropertyValueModel resValue = (refValue as ValueParameterModel).Value as ResourcePropertyValueModel;
                    ResourceModel resource = resValue.Resource;

                    this.Value = new DesignResourceValueVM(resource);
                    bFound = true;
                }
                else if (refValue is ValueParameterModel && (refValue as ValueParameterModel).Value is CMSResourcePropertyValueModel)
                {
                    CMSResourcePropertyValueModel cmsResourceValue = (refValue as ValueParameterModel).Value as CMSResourcePropertyValueModel;
                    CMSResourceModel cmsResource = cmsResourceValue.CMSResource;

                    this.Value = new DesignCmsResourceValueVM(cmsResource);
                    bFound = true;
                }
                else if (refValue is ValueParameterModel && (refValue as ValueParameterModel).Value is DataUriValueModel)
                {
                    DataUriValueModel refDataUri = (refValue as ValueParameterModel).Value as DataUriValueModel;

                    this.Value = new DesignDataUriValueVM(refDataUri);
                    bFound = true;
                }
                else if (refValue is ValueParameterModel && (refValue as ValueParameterModel).Value is LocalUriValueModel)
                {
                    LocalUriValueModel refLocalUri = (refValue as ValueParameterModel).Value as LocalUriValueModel;

                    this.Value = new DesignLocalUriValueVM(refLocalUri);
                    bFound = true;
                }
                else if (refValue is ValueParameterModel && (refValue as ValueParameterModel).Value is ConvertedPropertyValueModel)
                {
                    ConvertedPropertyValueModel refBinding = (refValue as ValueParameterModel).Value as ConvertedPropertyValueModel;
                    // The converter definition is looked up through the presentation service. If
                    // none is found, bFound stays false and Value falls back to the default.
                    DesignConverterDefinitionVM refDefinition = ServicesLocator.Resolve<IPresentationService>().PresentationDefinition.GetConverterDefinitionFromConvertedPropertyValueModel(refBinding);

                    if (refDefinition != null)
                    {
                        this.Value = new DesignConverterBindingValueVM(refDefinition, (refValue as ValueParameterModel).Value as ConvertedPropertyValueModel);
                        bFound = true;
                    }
                }
                else if (refValue is ValueParameterModel && (refValue as ValueParameterModel).Value is VisualPropertyValueModel)
                {
                    VisualModel refSource = (((refValue as ValueParameterModel).Value as VisualPropertyValueModel)).Composite;
                    string refPath = (((refValue as ValueParameterModel).Value as VisualPropertyValueModel)).PropertyPath;
                    this.Value = new DesignCompositeBindingValueVM(refSource, refPath);
                    bFound = true;
                }
                else if (refValue is ValueParameterModel && (refValue as ValueParameterModel).Value is ExternalAssetPropertyValueModel)
                {
                    ExternalAssetModel refSource = (((refValue as ValueParameterModel).Value as ExternalAssetPropertyValueModel)).Composite;
                    string refPath = (((refValue as ValueParameterModel).Value as ExternalAssetPropertyValueModel)).PropertyPath;
                    // External asset paths are shown with a DomainComponent/ prefix, which
                    // UpdateModelFromValue strips again. Example: a stored path Title becomes
                    // DomainComponent/Title here and Title again on write.
                    this.Value = new DesignCompositeBindingValueVM(refSource, "DomainComponent/" + refPath);
                    bFound = true;
                }
                else if (refValue is ValueParameterModel && (refValue as ValueParameterModel).Value is BindingPropertyValueModel)
                {
                    string refSource = ((((refValue as ValueParameterModel).Value as BindingPropertyValueModel)).PropertyPath);
                    this.Value = new DesignContextPropertyFetchingValueVM(refSource);
                    bFound = true;
                }
            }

            // No condition, a non-value operand, an unhandled value kind or an unknown converter
            // all end up as DesignDefaultValueVM.
            if (!bFound)
                this.Value = new DesignDefaultValueVM();

            m_bIgnoreDesignValueChanged = false;
        }

        /// <summary>
        /// Rebuilds the condition from the current Value. The existing condition is removed, and a
        /// new one tagged with the AutoTriggerCondition extension value is inserted at index 0.
        /// Each branch sets the operator and left operand from the definition, so
        /// UpdateConditionModel's scan reaches the new condition first.
        /// </summary>
        protected void UpdateModelFromValue()
        {
            // Keeps model notifications raised by the remove and insert below from rebuilding
            // Value. Here it is reset only on the else path; HandleValueChanged clears it after
            // this call returns.
            m_bIgnoreModelValueChanged = true;

            if (this.Owner != null && this.Definition != null && this.Definition is DesignConditionTriggerArgumentDefinitionVM)
            {
                DesignConditionTriggerArgumentDefinitionVM refCondition = this.Definition as DesignConditionTriggerArgumentDefinitionVM;

                // Removal may raise ItemRemoved, whose handler runs UpdateConditionModel again and
                // can clear ConditionModel before the new condition is added. For
                // DesignDefaultValueVM, or any other unhandled Value type, this removal is the
                // only change, so choosing the default deletes the condition.
                if (this.ConditionModel != null)
                    this.Owner.Model.ConditionsList.Conditions.Remove(this.ConditionModel);

                if (this.Value is DesignExplicityValueVM)
                {
                    ComparisonConditionModel refModel = new ComparisonConditionModel()
                    {
                        Operator = refCondition.TriggerConditionType,
                        LeftOperand = new ArgumentParameterModel() { ArgumentName = refCondition.TriggerParameterName }
                    };

                    refModel.SetExtensionValue("AutoTriggerCondition", "true");

                    var refExplicitValue = new ValuePropertyValueModel();
                    // Written with the invariant culture, so for example a double 1.5 is stored as
                    // "1.5" whatever the UI culture.
                    refExplicitValue.ExplicitValue = Convert.ToString((this.Value as DesignExplicityValueVM).ExplicitValue, CultureInfo.InvariantCulture);

                    refModel.RightOperand = new ValueParameterModel()
                    {
                        Value = refExplicitValue
                    };

                    // Insertion may raise ItemAdded, whose handler points ConditionModel at this
                    // new condition. The model flag keeps that switch from rebuilding Value.
                    this.Owner.Model.ConditionsList.Conditions.Insert(0, refModel);
                }
                else if (this.Value is DesignResourceValueVM)
                {
                    ComparisonConditionModel refModel = new ComparisonConditionModel()
                    {
                        Operator = refCondition.TriggerConditionType,
                        LeftOperand = new ArgumentParameterModel() { ArgumentName = refCondition.TriggerParameterName }
                    };

                    refModel.SetExtensionValue("AutoTriggerCondition", "true");

                    var resourceValue = new ResourcePropertyValueModel();

                    refModel.RightOperand = new ValueParameterModel()
                    {
                        Value = resourceValue
                    };

                    this.Owner.Model.ConditionsList.Conditions.Insert(0, refModel);

                    // The resource is assigned only after the condition is inserted. The CMS
                    // resource and composite binding branches use the same insert-then-fill order.
                    resourceValue.Resource = (this.Value as DesignResourceValueVM).Resource;
                }
                else if (this.Value is DesignCmsResourceValueVM)
                {
                    ComparisonConditionModel refModel = new ComparisonConditionModel()
                    {
                        Operator = refCondition.TriggerConditionType,
                        LeftOperand = new ArgumentParameterModel() { ArgumentName = refCondition.TriggerParameterName }
                    };

                    refModel.SetExtensionValue("AutoTriggerCondition", "true");

                    var cmsResourceValue = new CMSResourcePropertyValueModel();

                    refModel.RightOperand = new ValueParameterModel()
                    {
                        Value = cmsResourceValue
                    };

                    this.Owner.Model.ConditionsList.Conditions.Insert(0, refModel);

                    cmsResourceValue.CMSResource = (this.Value as DesignCmsResourceValueVM).Resource;
                }
                else if (this.Value is DesignDataUriValueVM)
                {
                    ComparisonConditionModel refModel = new ComparisonConditionModel()
                    {
                        Operator = refCondition.TriggerConditionType,
                        LeftOperand = new ArgumentParameterModel() { ArgumentName = refCondition.TriggerParameterName }
                    };

                    refModel.SetExtensionValue("AutoTriggerCondition", "true");

                    // The design value's DataUri object becomes the operand value as is, with no
                    // wrapper model; the local URI branch does the same.
                    refModel.RightOperand = new ValueParameterModel()
                    {
                        Value = (this.Value as DesignDataUriValueVM).DataUri
                    };

                    this.Owner.Model.ConditionsList.Conditions.Insert(0, refModel);
                }
                else if (this.Value is DesignLocalUriValueVM)
                {
                    ComparisonConditionModel refModel = new ComparisonConditionModel()
                    {
                        Operator = refCondition.TriggerConditionType,
                        LeftOperand = new ArgumentParameterModel() { ArgumentName = refCondition.TriggerParameterName }
                    };

                    refModel.SetExtensionValue("AutoTriggerCondition", "true");

                    refModel.RightOperand = new ValueParameterModel()
                    {
                        Value = (this.Value as DesignLocalUriValueVM).LocalUri
                    };

                    this.Owner.Model.ConditionsList.Conditions.Insert(0, refModel);
                }
                else if (this.Value is DesignConverterBindingValueVM)
                {
                    ComparisonConditionModel refModel = new ComparisonConditionModel()
                    {
                        Operator = refCondition.TriggerConditionType,
                        LeftOperand = new ArgumentParameterModel() { ArgumentName = refCondition.TriggerParameterName }
                    };

                    refModel.SetExtensionValue("AutoTriggerCondition", "true");

                    // The design value's own ConvertedPropertyValueModel becomes the operand
                    // value. Its ConverterInstance is cleared for the insert and restored
                    // afterwards, so the condition enters the list with no converter instance set.
                    ConvertedPropertyValueModel refNewConverterBinding = (this.Value as DesignConverterBindingValueVM).Model;
                    var refConverterInstance = refNewConverterBinding.ConverterInstance;
                    refNewConverterBinding.ConverterInstance = null;
                    refModel.RightOperand = new ValueParameterModel()
                    {
                        Value = refNewConverterBinding
                    };

                    this.Owner.Model.ConditionsList.Conditions.Insert(0, refModel);
                    refNewConverterBinding.ConverterInstance = refConverterInstance;
                }
                else if (this.Value is DesignCompositeBindingValueVM)
                {
                    ComparisonConditionModel refModel = new ComparisonConditionModel()
                    {
                        Operator = refCondition.TriggerConditionType,
                        LeftOperand = new ArgumentParameterModel() { ArgumentName = refCondition.TriggerParameterName }
                    };

                    refModel.SetExtensionValue("AutoTriggerCondition", "true");

                    // The binding source decides the value model: a VisualModel gives a
                    // VisualPropertyValueModel, and an ExternalAssetModel gives an
                    // ExternalAssetPropertyValueModel. Any other source throws after the old
                    // condition has already been removed.
                    if ((this.Value as DesignCompositeBindingValueVM).Source is VisualModel)
                    {
                        VisualPropertyValueModel templateBinding = new VisualPropertyValueModel();
                        refModel.RightOperand = new ValueParameterModel()
                        {
                            Value = templateBinding
                        };

                        this.Owner.Model.ConditionsList.Conditions.Insert(0, refModel);
                        templateBinding.PropertyPath = (this.Value as DesignCompositeBindingValueVM).PropertyPath;
                        templateBinding.Composite = ((this.Value as DesignCompositeBindingValueVM).Source as VisualModel);
                    }
                    else if ((this.Value as DesignCompositeBindingValueVM).Source is ExternalAssetModel)
                    {
                        ExternalAssetPropertyValueModel templateBinding = new ExternalAssetPropertyValueModel();
                        refModel.RightOperand = new ValueParameterModel()
                        {
                            Value = templateBinding
                        };

                        this.Owner.Model.ConditionsList.Conditions.Insert(0, refModel);
                        string refPropertyPath = (this.Value as DesignCompositeBindingValueVM).PropertyPath;
                        // Undoes the prefix added in UpdateValueFromModel. A path without the
                        // prefix is stored unchanged.
                        if (refPropertyPath.StartsWith("DomainComponent/"))
                            refPropertyPath = refPropertyPath.Substring("DomainComponent/".Length);
                        templateBinding.PropertyPath = refPropertyPath;
                        templateBinding.Composite = ((this.Value as DesignCompositeBindingValueVM).Source as ExternalAssetModel);
                    }
                    else
                    {
                        throw new Exception("Invalid binding source");
                    }
                }
                else if (this.Value is DesignContextPropertyFetchingValueVM)
                {
                    ComparisonConditionModel refModel = new ComparisonConditionModel()
                    {
                        Operator = refCondition.TriggerConditionType,
                        LeftOperand = new ArgumentParameterModel() { ArgumentName = refCondition.TriggerParameterName }
                    };

                    refModel.SetExtensionValue("AutoTriggerCondition", "true");

                    PropertyValueModel refPathModel = null;

                    BindingPropertyValueModel refNewPathBinding = new BindingPropertyValueModel();
                    refNewPathBinding.PropertyPath = (this.Value as DesignContextPropertyFetchingValueVM).PropertyPath;
                    refNewPathBinding.BindingOriginalString = "current://" + refNewPathBinding.PropertyPath;
                    refPathModel = refNewPathBinding;

                    refModel.RightOperand = new ValueParameterModel()
                    {
                        Value = refPathModel
                    };

                    this.Owner.Model.ConditionsList.Conditions.Insert(0, refModel);
                }
                else if (this.Value is DesignDefaultValueVM)
                {
                    // Do nothing, model will be constructed when Explicit etc. are used instead of default
                }
            }
            else
            {
                // With no owner or a non-condition definition, the list is not touched and the
                // flag is simply released.
                m_bIgnoreModelValueChanged = false;
            }
        }

        #endregion

        /// <summary>
        /// Accepts only values that pass CheckValueValid, and replaces a DesignDefaultValueVM
        /// request with GetDefaultValue(). The model flag is held during the assignment, so model
        /// notifications caused by the resulting write do not feed back into Value.
        /// </summary>
        public override void SetValue(DesignValueVM refValue)
        {
            if (CheckValueValid(refValue))
            {
                m_bIgnoreModelValueChanged = true;

                if (refValue is DesignDefaultValueVM)
                    this.Value = GetDefaultValue();
                else
                    this.Value = refValue;

                m_bIgnoreModelValueChanged = false;
            }
        }

        #region TriggerArgumentEditor

        public override TriggerArgumentEditor CreateTriggerArgumentEditor()
        {
            return new DefaultTriggerArgumentEditor(this.ServicesLocator, this);
        }
        #endregion

        /// <summary>
        /// Returns the right operand of the matching condition, which is the part holding the
        /// value, or null when no condition matches.
        /// </summary>
        public override AbstractModel GetContextModel()
        {
            if (ConditionModel != null)
                return ConditionModel.RightOperand;
            else
                return null;
        }

        #region Dispose
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion

    }
}
