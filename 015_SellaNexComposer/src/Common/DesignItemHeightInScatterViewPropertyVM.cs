/*
 * Handles item height in a scatter view and keeps the owner's MinHeight and MaxHeight Cue
 * properties consistent with it. For an explicit numeric height, negatives are raised to 0 and the
 * bounds are widened so the height lies between them, then both bounds are rewritten. Binding and
 * context-fetched values instead reset whichever bounds exist to 0 and 10000. A bound is changed
 * by removing its PropertyModel and adding a new one, not by editing it in place. Removing the
 * height property also removes both bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;
using SellaNex.ServicesLocator.Interfaces;
using System.Globalization;

namespace SellaNex.Composer.Common
{
    public class DesignItemHeightInScatterViewPropertyVM : DesignModelPropertyVM
    {
        public DesignItemHeightInScatterViewPropertyVM(IIFWServicesLocator refServicesLocator, Presentation.Model.Common.CompositeModel refOwnerModel, DesignModelPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
        }
        public override void PerformPropertyRemoving()
        {
            base.PerformPropertyRemoving();

            // Only the first Cue property of each name is acted on; any duplicates stay in the
            // collection.
            var refMinPropertys = from item in OwnerModel.Properties
                                  where item.Name == "MinHeight" && item.Type == Presentation.Model.Common.PartEnumType.Cue
                                  select item;
            var refMaxPropertys = from item in OwnerModel.Properties
                                  where item.Name == "MaxHeight" && item.Type == Presentation.Model.Common.PartEnumType.Cue
                                  select item;

            var refCurMinProperty = refMinPropertys.FirstOrDefault();
            var refCurMaxProperty = refMaxPropertys.FirstOrDefault();

            if (refCurMinProperty != null)
            {
                // The value is detached before the property leaves the collection, the same order
                // SetExplicitValueForProperty uses.
                refCurMinProperty.Value = null;
                OwnerModel.Properties.Remove(refCurMinProperty);
            }

            if (refCurMaxProperty != null)
            {
                refCurMaxProperty.Value = null;
                OwnerModel.Properties.Remove(refCurMaxProperty);
            }
        }
        public override void SetValue(DesignValueVM refPropertyValue)
        {
            if (CheckValueValid(refPropertyValue))
            {
                // Fallback bounds, used when the owner has no MinHeight or MaxHeight, or has one
                // whose data cannot be parsed.
                double defaultMinValue = 50.0;
                double defaultMaxValue = 4000.0;

                var refMinPropertys = from item in OwnerModel.Properties
                                      where item.Name == "MinHeight" && item.Type == Presentation.Model.Common.PartEnumType.Cue
                                      select item;
                var refMaxPropertys = from item in OwnerModel.Properties
                                      where item.Name == "MaxHeight" && item.Type == Presentation.Model.Common.PartEnumType.Cue
                                      select item;

                var refCurMinProperty = refMinPropertys.FirstOrDefault();
                double curMinValue = double.NaN;
                // Existing bounds are parsed with the invariant culture and NumberStyles.Any; if
                // parsing fails, the default is kept.
                if (refCurMinProperty != null && refCurMinProperty.Value != null && Maths.IFWMathHelper.TryConvertToDouble(refCurMinProperty.Value.Data, out curMinValue, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.NumberStyles.Any))
                {
                    defaultMinValue = curMinValue;
                }
                var refCurMaxProperty = refMaxPropertys.FirstOrDefault();
                double curMaxValue = double.NaN;
                if (refCurMaxProperty != null && refCurMaxProperty.Value != null && Maths.IFWMathHelper.TryConvertToDouble(refCurMaxProperty.Value.Data, out curMaxValue, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.NumberStyles.Any))
                {
                    defaultMaxValue = curMaxValue;
                }
                
                if (refPropertyValue is DesignExplicityValueVM)
                {
                    double explicitValue = double.NaN;
                    // A non-numeric explicit value leaves the bounds untouched but still reaches
                    // base.SetValue below.
                    if (Maths.IFWMathHelper.TryConvertToDouble((refPropertyValue as DesignExplicityValueVM).ExplicitValue, out explicitValue, CultureInfo.InvariantCulture, NumberStyles.Any))
                    {
                        if (explicitValue < 0)
                        {
                            explicitValue = 0.0;
                        }
                        // Bounds only widen. With min 50 and max 4000, a height of 30 sets min to
                        // 30 and leaves max at 4000, while a height of 5000 sets max to 5000. Both
                        // bounds are rewritten even when unchanged, so they are created if they
                        // were absent.
                        if (explicitValue < defaultMinValue)
                        {
                            defaultMinValue = explicitValue;
                        }
                        SetExplicitValueForProperty(refCurMinProperty, defaultMinValue, Presentation.Model.Common.PartEnumType.Cue, "MinHeight");
                        
                        if (explicitValue > defaultMaxValue)
                        {
                            defaultMaxValue = explicitValue;
                        }
                        SetExplicitValueForProperty(refCurMaxProperty, defaultMaxValue, Presentation.Model.Common.PartEnumType.Cue, "MaxHeight");
                    }
                }
                else if (refPropertyValue is DesignCompositeBindingValueVM)
                {
                    // A bound or context-fetched value has no known number to check against, so
                    // existing bounds are opened to 0..10000 instead.
                    EraseMinMaxValues(refCurMinProperty, refCurMaxProperty);
                }
                else if (refPropertyValue is DesignContextPropertyFetchingValueVM)
                {
                    EraseMinMaxValues(refCurMinProperty, refCurMaxProperty);
                }

                // Runs for every valid value, after the bounds have been adjusted.
                base.SetValue(refPropertyValue);
            }
        }

        /// <summary>
        /// Replaces a bound rather than editing it: the old property is detached and removed, then
        /// a new one of the given name and type is added. The converted value is assigned only
        /// after the Add.
        /// </summary>
        private void SetExplicitValueForProperty(Presentation.Model.Properties.PropertyModel refExistingProperty, double newValue, Presentation.Model.Common.PartEnumType refPartEnumType, string strName)
        {
            if (refExistingProperty != null)
            {
                refExistingProperty.Value = null;
                OwnerModel.Properties.Remove(refExistingProperty);
            }
            Object objSetValue = newValue;
            var refValueModel = ConvertValueToPropertyValueModel(objSetValue);
            var refPropertyModel = new Presentation.Model.Properties.PropertyModel()
            {
                Name = strName,
                Type = refPartEnumType,
            };
            OwnerModel.Properties.Add(refPropertyModel);
            refPropertyModel.Value = refValueModel;
        }

        /// <summary>
        /// Only bounds that already exist are reset; this method never creates a missing MinHeight
        /// or MaxHeight.
        /// </summary>
        private void EraseMinMaxValues(Presentation.Model.Properties.PropertyModel refExistingMinHeightProperty, Presentation.Model.Properties.PropertyModel refExistingMaxHeightProperty)
        {
            if (refExistingMinHeightProperty != null)
            {
                SetExplicitValueForProperty(refExistingMinHeightProperty, 0, Presentation.Model.Common.PartEnumType.Cue, "MinHeight");
            }
            if (refExistingMaxHeightProperty != null)
            {
                SetExplicitValueForProperty(refExistingMaxHeightProperty, 10000, Presentation.Model.Common.PartEnumType.Cue, "MaxHeight");
            }
        }
    }
}
