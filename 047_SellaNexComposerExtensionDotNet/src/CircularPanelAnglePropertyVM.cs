using SellaNex.Assets.Collections;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common;
using SellaNex.Maths;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Globalization;
using System.Linq;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Class CircularPanelAnglePropertyVM.
    /// </summary>
    public class CircularPanelAnglePropertyVM : DesignDotNetModelPropertyVM
    {
        /// <summary>
        /// The circular panel VM
        /// </summary>
        private IFWCircularPanelCollectionViewVM m_CircularPanelVM = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="CircularPanelAnglePropertyVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The ref services locator.</param>
        /// <param name="refOwner">The ref owner.</param>
        /// <param name="refOwnerModel">The ref owner model.</param>
        /// <param name="refDefinition">The ref definition.</param>
        public CircularPanelAnglePropertyVM(IIFWServicesLocator refServicesLocator, IFWCompositeVM refOwner, CompositeModel refOwnerModel, DesignDotNetModelPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refOwnerModel, refDefinition)
        {
        }

        /// <summary>
        /// Handles the library item changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected override void HandleLibraryItemChanged(IFWAbstractLibraryItem refOldValue, IFWAbstractLibraryItem refNewValue)
        {
            // The base handler runs first. The new item is then cached; it is null when the item
            // is not a circular panel collection view.
            base.HandleLibraryItemChanged(refOldValue, refNewValue);
            m_CircularPanelVM = refNewValue as IFWCircularPanelCollectionViewVM;
        }

        /// <summary>
        /// Besides storing the size, this makes sure both "CircularPanelAngle" and "CenterAngle"
        /// exist in the owner model. It then pins the midpoint to an explicit value so that it is
        /// not recomputed from the new size on the next play.
        /// </summary>
        public override void SetValue(Composer.Common.DesignValueVM refPropertyValue)
        {
            if (CheckValueValid(refPropertyValue))
            {
                // Without a live circular panel there is no current midpoint to read, so only the
                // size is stored.
                if (m_CircularPanelVM == null)
                {
                    base.SetValue(refPropertyValue);
                    return;
                }

                // Matching uses both name and CompositeView type, and only the first match is
                // used.
                PropertyModel circularPanelAnglePropertyModel = OwnerModel.Properties.Where(item => item.Name == "CircularPanelAngle" && item.Type == PartEnumType.CompositeView).FirstOrDefault();
                if (circularPanelAnglePropertyModel == null)
                {
                    // A missing entry is seeded with the current value before the new one is
                    // applied, so the base setter finds an entry to update.
                    var value = ConvertValueToPropertyValueModel(CurrentValue);
                    circularPanelAnglePropertyModel = new PropertyModel()
                    {
                        Name = "CircularPanelAngle",
                        Type = PartEnumType.CompositeView
                    };
                    OwnerModel.Properties.Add(circularPanelAnglePropertyModel);
                    circularPanelAnglePropertyModel.Value = value;
                }

                // The midpoint entry is seeded from the panel's current runtime midpoint.
                PropertyModel centerAnglePropertyModel = OwnerModel.Properties.Where(item => item.Name == "CenterAngle" && item.Type == PartEnumType.CompositeView).FirstOrDefault();
                if (centerAnglePropertyModel == null)
                {
                    var value = ConvertValueToPropertyValueModel(m_CircularPanelVM.CenterAngle);
                    centerAnglePropertyModel = new PropertyModel()
                    {
                        Name = "CenterAngle",
                        Type = PartEnumType.CompositeView
                    };
                    OwnerModel.Properties.Add(centerAnglePropertyModel);
                    centerAnglePropertyModel.Value = value;
                }

                // The new size is applied only after both model entries are sure to exist.
                base.SetValue(refPropertyValue);

                //  Update the "Center angle" model to an explicit value (when we update this "Circular panel angle" property), otherwise when we play again after editing this property, the CenterAngle value will be recalculated from the new Circular panel angle property
                //
                if (Value is Composer.Common.DesignExplicityValueVM)
                {
                    // The fallback is only used if parsing fails, and in that case the midpoint is
                    // left unchanged.
                    double circularPanelAngle = 1;
                    if (IFWMathHelper.TryConvertToDouble(m_CircularPanelVM.CenterAngle, out circularPanelAngle, CultureInfo.InvariantCulture, NumberStyles.Any))
                    {
                        // A midpoint of zero or below is stored as 1. For example, a parsed -15
                        // becomes 1.
                        if (circularPanelAngle <= 0)
                        {
                            circularPanelAngle = 1;
                        }

                        // The old entry is removed and replaced by a new one holding the explicit
                        // value, rather than being edited in place.
                        centerAnglePropertyModel.Value = null;
                        OwnerModel.Properties.Remove(centerAnglePropertyModel);
                        var value = ConvertValueToPropertyValueModel(circularPanelAngle);
                        var newModel = new PropertyModel()
                        {
                            Name = "CenterAngle",
                            Type = PartEnumType.CompositeView,
                            Value = value
                        };
                        OwnerModel.Properties.Add(newModel);
                    }
                }
            }
        }
    }
}
