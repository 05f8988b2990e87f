/*
 * Defines a numeric property that acts as the upper bound of a pair and keeps its partner
 * lower-bound property from exceeding it. The definition stores the partner's name. When asked for
 * a design property, it builds a DesignMaxBoundPropertyVM bound to the local composite's runtime
 * instance and model. After each value change, that view model reads its own explicit value from
 * the owner model, then clamps or creates the partner entry in the same model.
 */
using System;
using System.Linq;
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System.Globalization;

namespace SellaNex.Composer.Extension.DotNet
{
    public class DesignMaxBoundPropertyDefinitionVM : DesignDotNetModelPropertyDefinitionVM
    {
        /// <summary>
        /// Name of the lower-bound partner, looked up in the owner model by this name together with
        /// this property's type.
        /// </summary>
        public string MinBoundPropertyName
        {
            get;
            protected set;
        }

        public DesignMaxBoundPropertyDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartEnumType,
            IFWPropertyInfo refPropertyInfos,string strMinBoundPropertyName)
            : base(refServicesLocator, ePartEnumType, refPropertyInfos)
        {
            MinBoundPropertyName = strMinBoundPropertyName;
        }

        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            // The provider must be a DesignLocalCompositeVM whose Definition is a
            // DesignLocalCompositeDefinitionVM; otherwise an as-cast yields null and the following
            // member access throws.
            var refComposite = refProvider as DesignLocalCompositeVM;
            return new DesignMaxBoundPropertyVM(refComposite.ServicesLocator, (refComposite.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWCompositeVM,
                (refComposite.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }
    }

    public class DesignMaxBoundPropertyVM : DesignDotNetModelPropertyVM
    {
        public DesignMaxBoundPropertyVM(IIFWServicesLocator refServicesLocator, IFWCompositeVM refOwner, CompositeModel refOwnerModel,
            DesignDotNetModelPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refOwnerModel, refDefinition)
        {
        }

        public override void SetValue(DesignValueVM refRequestedValue)
        {
            base.SetValue(refRequestedValue);

            // Runs after base.SetValue, so the owner model already holds the new value; this finds
            // this property's own entry, whose explicit value becomes the upper limit.
            PropertyModel minBound = OwnerModel.Properties.Where(item => item.Name == PropertyName && item.Type == PropertyType).FirstOrDefault();

            if (minBound != null && minBound.Value is ValuePropertyValueModel)
            {
                var maxValue = Convert.ToDouble((minBound.Value as ValuePropertyValueModel).ExplicitValue, CultureInfo.InvariantCulture);

                // Definition must be a DesignMaxBoundPropertyDefinitionVM, since the partner name
                // is read from it.
                var strBoundMinPropertyName = (this.Definition as DesignMaxBoundPropertyDefinitionVM).MinBoundPropertyName;

                PropertyModel minBoundProp = OwnerModel.Properties.Where(item => item.Name == strBoundMinPropertyName && item.Type == PropertyType).FirstOrDefault();

                if (minBoundProp != null && minBoundProp.Value is ValuePropertyValueModel)
                {
                    var minValue = Convert.ToDouble((minBoundProp.Value as ValuePropertyValueModel).ExplicitValue, CultureInfo.InvariantCulture);

                    // Example: setting max to 5 while min holds 8 rewrites min as "5"; a min of 3
                    // is left alone. A partner whose value is not a ValuePropertyValueModel is
                    // never touched.
                    if (minValue > maxValue)
                        minBoundProp.Value = new ValuePropertyValueModel { ExplicitValue = maxValue.ToString(CultureInfo.InvariantCulture) };
                }

                else if (minBoundProp == null)
                {
                    minBoundProp = new PropertyModel
                    {
                        Name = strBoundMinPropertyName,
                        Type = PropertyType,
                        Value = new ValuePropertyValueModel { ExplicitValue = maxValue.ToString(CultureInfo.InvariantCulture) }
                    };

                    OwnerModel.Properties.Add(minBoundProp);
                }

            }
        }
    }
}
