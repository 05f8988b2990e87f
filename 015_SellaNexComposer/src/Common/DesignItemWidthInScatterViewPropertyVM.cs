using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

using SellaNex.Maths;

using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

using SellaNex.Composer.Common.Interfaces;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Common;




namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Keeps the owner's runtime MinWidth and MaxWidth properties bracketing the width chosen for
    /// the item, and drops or resets them when the width comes from a binding or context property.
    /// </summary>
    public class DesignItemWidthInScatterViewPropertyVM : DesignModelPropertyVM
    {
        #region Methods

        public DesignItemWidthInScatterViewPropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignModelPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
        }


        /// <summary>
        /// Removing the width also removes both runtime limits it manages, clearing each value
        /// before taking it out of the collection.
        /// </summary>
        public override void PerformPropertyRemoving()
        {
            base.PerformPropertyRemoving();

            // We remove both properties
            PropertyModel refExistingMinWidthProperty = OwnerModel.Properties.Where(item => item.Name == "MinWidth" && item.Type == PartEnumType.Runtime).FirstOrDefault();
            PropertyModel refExistingMaxWidthProperty = OwnerModel.Properties.Where(item => item.Name == "MaxWidth" && item.Type == PartEnumType.Runtime).FirstOrDefault();

            if (refExistingMinWidthProperty != null)
            {
                refExistingMinWidthProperty.Value = null;
                OwnerModel.Properties.Remove(refExistingMinWidthProperty);
            }

            if (refExistingMaxWidthProperty != null)
            {
                refExistingMaxWidthProperty.Value = null;
                OwnerModel.Properties.Remove(refExistingMaxWidthProperty);
            }
        }


        // The UpdateValue for ItemWidthInScatterView is a little complicated.
        // Here are the rules we apply when we set a value for ItemWidthInScatterView:
        //  - if the ItemWidthInScatterView property is set to explicit value 
        //      - we calculate the min and max width, to remain around the ItemWidthInScatterView value.
        //      - we apply the values we calculated to the MinWidth and MaxWidth property; 
        //      - the ItemWidthInScatterView property is applied as an explicit value to the control.
        // 
        //  - if the ItemWidthInScatterView property is set to binding value, or to an environment property
        //      - we erase the MinWidth and MaxWidth properties (indeed, this case is very complicated, depends on two variable values. 
        //        We consider that the composer author will prefer to check these two properties manually than erasing it)
        //      - the ItemWidthInScatterView property is applied as an binding value to the control.
        // 
        public override void SetValue(DesignValueVM refPropertyValue)
        {
            if (CheckValueValid(refPropertyValue))
            {
                // Defaults used when no runtime MinWidth or MaxWidth exists or its data does not
                // parse as a number.
                var dMinWidthValue = 50.0;
                var dMaxWidthValue = 4000.0;

                // Get Min and Max specifed explicit value
                PropertyModel refExistingMinWidthProperty =
                        OwnerModel.Properties.Where(item => item.Name == "MinWidth" && item.Type == PartEnumType.Runtime).FirstOrDefault();

                // Shared by both parses; only read when the matching TryConvertToDouble succeeded.
                double dParsedDouble = 0.0;
                if (refExistingMinWidthProperty != null &&
                    refExistingMinWidthProperty.Value != null &&
                    IFWMathHelper.TryConvertToDouble(refExistingMinWidthProperty.Value.Data, out dParsedDouble, CultureInfo.InvariantCulture, NumberStyles.Any))
                {
                    dMinWidthValue = dParsedDouble;
                }

                PropertyModel refExistingMaxWidthProperty =
                        OwnerModel.Properties.Where(item => item.Name == "MaxWidth" && item.Type == PartEnumType.Runtime).FirstOrDefault();

                if (refExistingMaxWidthProperty != null &&
                    refExistingMaxWidthProperty.Value != null &&
                    IFWMathHelper.TryConvertToDouble(refExistingMaxWidthProperty.Value.Data, out dParsedDouble, CultureInfo.InvariantCulture, NumberStyles.Any))
                {
                    dMaxWidthValue = dParsedDouble;
                }

                // Now apply the values to the model
                if (refPropertyValue is DesignExplicityValueVM)
                {
                    // Stays NaN if the text cannot be parsed, in which case MinWidth and MaxWidth
                    // are left untouched but the value is still passed to the base.
                    var dSetValue = Double.NaN;
                    if (IFWMathHelper.TryConvertToDouble((refPropertyValue as DesignExplicityValueVM).ExplicitValue, out dSetValue, CultureInfo.InvariantCulture, NumberStyles.Any))
                    {
                        // Negative widths are clamped to zero, so MinWidth can drop to 0 but never
                        // below.
                        if (dSetValue <= 0.0) dSetValue = 0.0;

                        // Limits only widen, never narrow: with defaults 50 and 4000, a width of
                        // 30 gives MinWidth 30 and MaxWidth 4000; a width of 5000 gives 50 and
                        // 5000.
                        if (dSetValue < dMinWidthValue) dMinWidthValue = dSetValue;
                        SetExplicitValueForProperty(refExistingMinWidthProperty, dMinWidthValue, PartEnumType.Runtime, "MinWidth");

                        if (dSetValue > dMaxWidthValue) dMaxWidthValue = dSetValue;
                        SetExplicitValueForProperty(refExistingMaxWidthProperty, dMaxWidthValue, PartEnumType.Runtime, "MaxWidth");
                    }
                }
                else if (refPropertyValue is DesignCompositeBindingValueVM)
                {
                    // Binding and context-property values both reset the limits to the widest
                    // range instead of computing them.
                    EraseMinMaxValues(refExistingMinWidthProperty, refExistingMaxWidthProperty);
                }
                else if (refPropertyValue is DesignContextPropertyFetchingValueVM)
                {
                    EraseMinMaxValues(refExistingMinWidthProperty, refExistingMaxWidthProperty);
                }

                // Runs after the limits are updated, and also when an explicit value failed to
                // parse.
                base.SetValue(refPropertyValue);
            }
        }


        /// <summary>
        /// Replaces rather than edits: any existing property is detached and removed, then a fresh
        /// runtime property is added and its value set after it joins the collection.
        /// </summary>
        private void SetExplicitValueForProperty(PropertyModel refExistingProperty, double newValue, PartEnumType refPartEnumType, string strName)
        {
            if (refExistingProperty != null)
            {
                refExistingProperty.Value = null;
                OwnerModel.Properties.Remove(refExistingProperty);
            }

            object dynamicValue = newValue;
            ValuePropertyValueModel refValuePropertyValueModel = ConvertValueToPropertyValueModel(dynamicValue);

            PropertyModel refpropertyModel = new PropertyModel();
            refpropertyModel.Name = strName;
            refpropertyModel.Type = refPartEnumType;
            OwnerModel.Properties.Add(refpropertyModel);
            refpropertyModel.Value = refValuePropertyValueModel;

        }


        /// <summary>
        /// Only limits that already exist are rewritten, to 0 and 10000; absent ones are not
        /// created.
        /// </summary>
        private void EraseMinMaxValues(PropertyModel refExistingMinWidthProperty, PropertyModel refExistingMaxWidthProperty)
        {
            if (refExistingMinWidthProperty != null)
            {
                SetExplicitValueForProperty(refExistingMinWidthProperty, 0.0d, PartEnumType.Runtime, "MinWidth");
            }

            if (refExistingMaxWidthProperty != null)
            {
                SetExplicitValueForProperty(refExistingMaxWidthProperty, 10000.0d, PartEnumType.Runtime, "MaxWidth");
            }
        }


        #endregion
    }
}
