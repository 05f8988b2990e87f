/*
 * Presents a list of member property view models as one combined property. Setting Properties
 * subscribes to each member's value and current-value events, makes the first member the reference
 * property whose binding summary provider is mirrored, and recomputes Value, CurrentValue and
 * PropertyStructure from the members. Value is merged: matching members keep the shared value, and
 * differing ones give an undeterminate value that records whether the first or another member is
 * bound. SetValue pushes one value into every member and then recomputes. While the combined value
 * is a converter binding, edits to its model are copied into the converter inputs of each member.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Composer.Common.Referencing;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;


namespace SellaNex.Composer.Common
{
    /// <summary>
    /// The constructor wraps a copy of the given list made by ToList, so later edits to the
    /// caller's list do not reach Properties; a null list makes ToList throw.
    /// </summary>
    public class DesignAgregatePropertyVM : DesignPropertyVM
    {
        protected bool m_bIgnorePropertiesValuesChanged;
        protected bool m_bIgnorePropertiesCurrentValuesChanged;

        /// <summary>
        /// Gets or sets the aggregated properties.
        /// </summary>
        public IFWObservableCollection<DesignPropertyVM> Properties
        {
            get { return m_refProperties; }
            set
            {
                IFWObservableCollection<DesignPropertyVM> refOldValue = m_refProperties;

                // The comparison is by reference, so assigning the same collection again does
                // nothing, even if its items changed.
                if (m_refProperties != value)
                {
                    m_refProperties = value;

                    // This runs before both notifications, so listeners already see the new
                    // subscriptions, ReferenceProperty, Value, CurrentValue and PropertyStructure
                    // when Properties is announced.
                    HandlePropertiesChanged(refOldValue, m_refProperties);

                    NotifyPropertyChanged("Properties");
                    RaisePropertiesChanged(refOldValue, m_refProperties);
                }
            }
        }
        protected IFWObservableCollection<DesignPropertyVM> m_refProperties;

        /// <summary>
        /// Gets or sets the reference property, the first of the aggregated properties.
        /// </summary>
        public DesignPropertyVM ReferenceProperty
        {
            get { return m_refReferenceProperty; }
            set
            {
                DesignPropertyVM refOldValue = m_refReferenceProperty;

                if (m_refReferenceProperty != value)
                {
                    m_refReferenceProperty = value;

                    // Moves the BindingSummaryProviderChanged subscription to the new reference
                    // property before anyone is notified.
                    HandleReferencePropertyChanged(refOldValue, m_refReferenceProperty);

                    NotifyPropertyChanged("ReferenceProperty");
                    RaiseReferencePropertyChanged(refOldValue, m_refReferenceProperty);
                }
            }
        }
        protected DesignPropertyVM m_refReferenceProperty;

        //EVENTS
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> PropertiesChanged;
        protected void RaisePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (PropertiesChanged != null)
            {
                PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyVM>>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<DesignPropertyVM> ReferencePropertyChanged;
        protected void RaiseReferencePropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            if (ReferencePropertyChanged != null)
            {
                ReferencePropertyChanged(this, new IFWPropertyChangedEventArgs<DesignPropertyVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignAgregatePropertyVM" /> class.
        /// </summary>
        public DesignAgregatePropertyVM(IIFWServicesLocator refServicesLocator,
            DesignPropertyDefinitionVM refDefinition,
            List<DesignPropertyVM> lstProperties)
            : base(refServicesLocator, refDefinition)
        {
            // Set the property value.
            Properties = new IFWObservableCollection<DesignPropertyVM>(lstProperties.ToList());
        }

        /// <summary>
        /// Any member's value change triggers a full merge over all members, not an update from the
        /// one that changed.
        /// </summary>
        protected void OnPropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateValueFromPropertiesValue();
        }

        /// <summary>
        /// This fires for any member, but only the first member's current value is used.
        /// </summary>
        protected void OnPropertyCurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            UpdateCurrentValueFromPropertiesCurrentValues();
        }

        /// <summary>
        /// Keeps BindingSummaryProvider equal to the reference property's provider as it changes.
        /// </summary>
        protected void OnReferencePropertyBindingSummaryProviderChanged(object sender, IFWPropertyChangedEventArgs<DesignReferenceSummaryProviderVM> args)
        {
            BindingSummaryProvider = args.NewValue;
        }

        /// <summary>
        /// Added, removed and modified converter model items all lead to the same full copy of
        /// inputs into the members.
        /// </summary>
        protected void OnConverterModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            CopyConverterInputValues();
        }

        protected void OnConverterModelCollectionItemRemoved(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs)
        {
            CopyConverterInputValues();
        }

        protected void OnConverterModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
            CopyConverterInputValues();
        }

        /// <summary>
        /// Notifies a change in properties.
        /// </summary>
        /// <param name="refOldValue">Old value of properties.</param>
        /// <param name="refNewValue">New valeur of properties.</param>
        protected virtual void HandlePropertiesChanged( IFWObservableCollection<DesignPropertyVM> refOldValue,  IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            m_bIgnorePropertiesValuesChanged = true;
            m_bIgnorePropertiesCurrentValuesChanged = true;

            if (refOldValue != null)
            {
                // Clearing ReferenceProperty first detaches its provider handler and resets
                // BindingSummaryProvider through HandleReferencePropertyChanged. If the new
                // collection is null, it stays null.
                ReferenceProperty = null;

                // Every old member is detached so its later changes no longer drive this property.
                foreach (var refProperty in refOldValue)
                {
                    UnregisterProperty(refProperty);
                }
            }

            if (refNewValue != null)
            {
                foreach (var refProperty in refNewValue)
                {
                    RegisterProperty(refProperty);
                }

                // The field already holds refNewValue here. An empty collection gives a null
                // reference property.
                ReferenceProperty = Properties.FirstOrDefault();
            }

            // Recomputed after all subscriptions are in place. With a null collection, Value,
            // CurrentValue and PropertyStructure all become null.
            UpdateValueFromPropertiesValue();
            UpdateCurrentValueFromPropertiesCurrentValues();
            UpdatePropertyStructure();

            m_bIgnorePropertiesValuesChanged = false;
            m_bIgnorePropertiesCurrentValuesChanged = false;
        }

        /// <summary>
        /// Notifies a change in reference property.
        /// </summary>
        /// <param name="refOldValue">Old value of reference property.</param>
        /// <param name="refNewValue">New valeur of reference property.</param>
        protected virtual void HandleReferencePropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            if (refOldValue != null)
            {
                // The provider is cleared before the new reference property is attached, so a null
                // new reference leaves it null.
                BindingSummaryProvider = null;
                refOldValue.BindingSummaryProviderChanged -= OnReferencePropertyBindingSummaryProviderChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.BindingSummaryProviderChanged += OnReferencePropertyBindingSummaryProviderChanged;
                BindingSummaryProvider = refNewValue.BindingSummaryProvider;
            }
        }

        /// <summary>
        /// The base reaction is not called, so assigning BindingSummaryProvider here only mirrors
        /// the reference property.
        /// </summary>
        protected override void HandleBindingSummaryProviderChanged( DesignReferenceSummaryProviderVM refOldValue,  DesignReferenceSummaryProviderVM refNewValue)
        {
            //do nothing
        }

        /// <summary>
        /// Must be paired with UnregisterProperty; registering the same member twice would run each
        /// handler twice per change.
        /// </summary>
        protected void RegisterProperty(DesignPropertyVM refProperty)
        {
            refProperty.ValueChanged += OnPropertyValueChanged;
            refProperty.CurrentValueChanged += OnPropertyCurrentValueChanged;
        }

        protected void UnregisterProperty(DesignPropertyVM refProperty)
        {
            refProperty.ValueChanged -= OnPropertyValueChanged;
            refProperty.CurrentValueChanged -= OnPropertyCurrentValueChanged;
        }

        protected override void HandleValueChanged(DesignValueVM refOldValue, DesignValueVM refNewValue)
        {
            // The base runs first, and then the converter model subscriptions follow the new
            // Value. The old model is detached so that a replaced converter binding stops pushing
            // inputs.
            base.HandleValueChanged(refOldValue, refNewValue);

            if (refOldValue != null && refOldValue is DesignConverterBindingValueVM)
            {
                (refOldValue as DesignConverterBindingValueVM).Model.ModelPropertyModified -= OnConverterModelPropertyModified;
                (refOldValue as DesignConverterBindingValueVM).Model.ModelCollectionItemAdded -= OnConverterModelCollectionItemAdded;
                (refOldValue as DesignConverterBindingValueVM).Model.ModelCollectionItemRemoved -= OnConverterModelCollectionItemRemoved;
            }

            if (refNewValue != null && refNewValue is DesignConverterBindingValueVM)
            {
                (refNewValue as DesignConverterBindingValueVM).Model.ModelPropertyModified += OnConverterModelPropertyModified;
                (refNewValue as DesignConverterBindingValueVM).Model.ModelCollectionItemAdded += OnConverterModelCollectionItemAdded;
                (refNewValue as DesignConverterBindingValueVM).Model.ModelCollectionItemRemoved += OnConverterModelCollectionItemRemoved;
            }
        }

        /// <summary>
        /// For each member whose Value is a different converter binding object from this property's
        /// Value, each input is copied into the member input with the same Definition. Inputs with
        /// no match are skipped. After SetValue, the members hold clones and this property holds
        /// the original, so edits to the original reach every clone here.
        /// </summary>
        protected void CopyConverterInputValues()
        {
            if (Value is DesignConverterBindingValueVM)
            {
                DesignConverterBindingValueVM refInValue = Value as DesignConverterBindingValueVM;

                foreach (var refIt in Properties)
                {
                    // Get the value.
                    DesignConverterBindingValueVM refOutValue = refIt.Value as DesignConverterBindingValueVM;

                    if (refOutValue != null && refOutValue != null && refOutValue != Value)
                    {
                        // Pass values.
                        foreach (var refInput in refInValue.Inputs)
                        {
                            // Inputs are matched by their Definition, compared with ==, not by
                            // position.
                            DesignConverterInputVM refMatchingInput = refOutValue.Inputs.FirstOrDefault(item => item.Definition == refInput.Definition);

                            if (refMatchingInput != null)
                            {
                                refMatchingInput.SetValue(refInput.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges the member values into one. Two default or explicit values are compared by
        /// current value: default current values 5 and 5 keep the first member's value, while 5 and
        /// 7 give an undeterminate value. Two explicit values, or any other kinds, are compared
        /// with Equals on the value objects. A null or empty Properties gives a null Value.
        /// </summary>
        protected void UpdateValueFromPropertiesValue()
        {
            DesignValueVM refValue = null;
            object refCurrentValue = null;
            bool bAtLeastOneBinding = false;

            if (Properties != null)
            {
                foreach (var refIt in Properties)
                {
                    // Every member counts toward the binding flag, including those after the value
                    // is already undeterminate.
                    bAtLeastOneBinding |= refIt.Value is DesignBindingValueVM;

                    // A member whose Value is null leaves refValue null, so the next member's
                    // value becomes the starting point instead.
                    if( refValue == null )
                    {
                        refValue = refIt.Value;
                        // The current value is taken from the same member that supplied refValue,
                        // so later comparisons use that member's current value.
                        refCurrentValue = refIt.CurrentValue;
                    }
                    else if (!(refValue is DesignUndeterminateValueVM))
                    {
                        if (refValue is DesignDefaultValueVM)
                        {
                            if (refIt.Value is DesignDefaultValueVM ||
                                refIt.Value is DesignExplicityValueVM)
                            {
                                // This is a null-safe inequality test: both null counts as equal,
                                // and one null counts as different.
                                if ((refCurrentValue == null && refIt.CurrentValue != null)
                                    ||
                                    (refCurrentValue != null && !refCurrentValue.Equals(refIt.CurrentValue)))
                                {
                                    refValue = new DesignUndeterminateValueVM();
                                }
                            }
                            else
                            {
                                // A default value next to anything other than a default or
                                // explicit value, such as a binding, is undeterminate.
                                refValue = new DesignUndeterminateValueVM();
                            }
                        }
                        else if (refValue is DesignExplicityValueVM)
                        {
                            if (refIt.Value is DesignDefaultValueVM)
                            {
                                if ((refCurrentValue == null && refIt.CurrentValue != null)
                                    ||
                                    (refCurrentValue != null && !refCurrentValue.Equals(refIt.CurrentValue)))
                                {
                                    refValue = new DesignUndeterminateValueVM();
                                }
                            }
                            else if (!refValue.Equals(refIt.Value))
                            {
                                refValue = new DesignUndeterminateValueVM();
                            }
                        }
                        else if (!refValue.Equals(refIt.Value))
                        {
                            refValue = new DesignUndeterminateValueVM();
                        }
                    }
                }

                // The binding state tells the view which member is bound. For example, an explicit
                // first member followed by a bound one, when not equal, gives eAnotherItemBound.
                // The check looks at the first member in the list, not at the member that supplied
                // refValue.
                if( refValue is DesignUndeterminateValueVM )
                {
                    if (bAtLeastOneBinding)
                    {
                        if( Properties.First().Value is DesignBindingValueVM)
                        {
                            (refValue as DesignUndeterminateValueVM).BindingState = UndeterminateValueBindingStates.eFirstItemBound;
                        }
                        else
                        {
                            (refValue as DesignUndeterminateValueVM).BindingState = UndeterminateValueBindingStates.eAnotherItemBound;
                        }
                    }
                }
            }

            // Value is assigned once at the end, so the merge raises a single change, and null
            // when there are no members.
            Value = refValue;
        }

        protected void UpdateCurrentValueFromPropertiesCurrentValues()
        {
            if (Properties != null &&
                Properties.Count() > 0)
            {
                // Only the first member's current value represents the group. Count() is the LINQ
                // extension, which enumerates the collection.
                CurrentValue = Properties.First().CurrentValue;
            }
            else
            {
                CurrentValue = null;
            }
        }

        protected void UpdatePropertyStructure()
        {
            if (Properties != null &&
                Properties.Count() > 0)
            {
                // The structure is taken from the first member alone, on the same terms as
                // CurrentValue.
                PropertyStructure = Properties.First().PropertyStructure;
            }
            else
            {
                PropertyStructure = null;
            }
        }

        /// <summary>
        /// Sets the property value.
        /// </summary>
        /// <param name="refValue">Value.</param>
        public override void SetValue(DesignValueVM refValue)
        {
            // An invalid value leaves both the members and Value untouched.
            if (CheckValueValid(refValue))
            {
                m_bIgnorePropertiesValuesChanged = true;
                m_bIgnorePropertiesCurrentValuesChanged = true;
                // Resetting to null first detaches the old converter model in HandleValueChanged,
                // so copies are not triggered while the members are rewritten. It also makes the
                // later assignment of the same instance a real change.
                Value = null;

                foreach (var refIt in Properties)
                {
                    // In case we do that again, we need to clone values to avoid dirty effect: for example, define the same binded value in 2 allready out-of-sync inputs
                    if (refValue is DesignConverterBindingValueVM)
                    {
                        refIt.SetValue((refValue as DesignConverterBindingValueVM).Clone());
                    }
                    else
                    {
                        refIt.SetValue(refValue);
                    }
                }

                // A converter binding is kept as the original, not merged from the member clones.
                // Those clones differ from each other, so a merge would likely be undeterminate.
                // Any other value is merged back from what the members accepted.
                if (refValue is DesignConverterBindingValueVM)
                {
                    Value = refValue;
                }
                else
                {
                    UpdateValueFromPropertiesValue();
                }

                UpdateCurrentValueFromPropertiesCurrentValues();

                m_bIgnorePropertiesValuesChanged = false;
                m_bIgnorePropertiesCurrentValuesChanged = false;
            }
        }

        /// <summary>
        /// Removes the property own value.
        /// </summary>
        public override void PerformPropertyRemoving()
        {
            // Removal is never supported, so this always throws.
            throw new Exception("Cannot remove this property.");
        }

        /// <summary>
        /// Releases the object and resources.
        /// </summary>
        public override void Dispose()
        {
            // Setting Properties to null runs HandlePropertiesChanged, which detaches every member
            // and the reference property and clears the derived values before the base disposal.
            Properties = null;

            base.Dispose();
        }
    }
}
