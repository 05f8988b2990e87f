/*
 * Design-time property for a circular panel's center angle that keeps the owner model's
 * "FirstAngle" and "CenterAngle" entries in step. When the library item is a circular panel,
 * SetValue first makes sure both entries exist in OwnerModel.Properties. It then lets the base
 * class store the new value. For an explicit value, it finally rewrites "FirstAngle" from the
 * panel's current first angle. CircularPanelFirstAnglePropertyVM does the same with the two angles
 * swapped.
 */
using SellaNex.Composer.Common;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Composites;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using SellaNex.Assets.Common;
using SellaNex.Maths;

namespace SellaNex.Composer.Extension.DotNet
{
    public class CircularPanelCenterAnglePropertyVM : DesignDotNetModelPropertyVM
    {
        /// <summary>
        /// Set by HandleLibraryItemChanged through an as-cast, so it is null whenever the current
        /// item is not a circular panel; SetValue then falls back to plain base behaviour.
        /// </summary>
        private IFWCircularPanelCollectionViewVM m_CircularPanelVM;

        public CircularPanelCenterAnglePropertyVM(IIFWServicesLocator refServicesLocator, IFWCompositeVM refOwner, CompositeModel refOwnerModel, DesignDotNetModelPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refOwnerModel, refDefinition)
        {
        }

        #region Methods

        protected override void HandleLibraryItemChanged(IFWAbstractLibraryItem refOldValue, IFWAbstractLibraryItem refNewValue)
        {
            base.HandleLibraryItemChanged(refOldValue, refNewValue);

            m_CircularPanelVM = refNewValue as IFWCircularPanelCollectionViewVM;
        }

        public override void SetValue(DesignValueVM refPropertyValue)
        {
            // Invalid values are dropped before the model is touched.
            if (! CheckValueValid(refPropertyValue))
            {
                return;
            }

            if (m_CircularPanelVM == null)
            {
                base.SetValue(refPropertyValue);

                return;
            }

            //Get First Angle Property Model Value
            PropertyModel firstAngleProperty = OwnerModel.Properties.Where(item => item.Name == "FirstAngle" && item.Type == 0).FirstOrDefault();
            //If not exist add it (needed for xml factory)
            ValuePropertyValueModel firstAngleModel;
            // A missing FirstAngle entry is seeded from the panel's live FirstAngle, because this
            // property does not edit that angle.
            if(firstAngleProperty == null)
            {
                firstAngleModel = ConvertValueToPropertyValueModel(m_CircularPanelVM.FirstAngle);
                firstAngleProperty = new PropertyModel();
                firstAngleProperty.Name = "FirstAngle";
                firstAngleProperty.Type = 0;
                OwnerModel.Properties.Add(firstAngleProperty);
                firstAngleProperty.Value = firstAngleModel;
            }

            //Get Center Angle Property Model Value
            PropertyModel centerAngleProperty = OwnerModel.Properties.Where(item => item.Name == "CenterAngle" && item.Type == 0).FirstOrDefault();
            //If not exist add it (needed for xml factory)
            if(centerAngleProperty == null)
            {
                // Seeded from CurrentValue, the value held before this call, so the entry exists
                // before base.SetValue applies the new one.
                ValuePropertyValueModel centerAngleModel = ConvertValueToPropertyValueModel(CurrentValue);
                centerAngleProperty = new PropertyModel();
                centerAngleProperty.Name = "CenterAngle";
                centerAngleProperty.Type = 0;
                OwnerModel.Properties.Add(centerAngleProperty);
                centerAngleProperty.Value = centerAngleModel;
            }

            base.SetValue(refPropertyValue);

            // Only an explicit value triggers the rewrite; any other kind of DesignValueVM leaves
            // the FirstAngle entry as it was found or created.
            if(Value is DesignExplicityValueVM)
            {
                double angle = 1;
                // Parsed with the invariant culture; if the panel's FirstAngle does not convert,
                // the entry is left as it is.
                if (IFWMathHelper.TryConvertToDouble(m_CircularPanelVM.FirstAngle, out angle, CultureInfo.InvariantCulture))
                {
                    // Non-positive angles become 1: 0 or -30 gives 1, while 45 stays 45.
                    angle = (angle <= 0) ? 1 : angle;

                    // The old entry's value is cleared and the entry removed, and a new entry
                    // holding the clamped angle is then appended, so "FirstAngle" ends up last in
                    // Properties.
                    firstAngleProperty.Value = null;
                    OwnerModel.Properties.Remove(firstAngleProperty);

                    object refPropertyValueToBind = angle;
                    ValuePropertyValueModel refPropertyModelValue = ConvertValueToPropertyValueModel(refPropertyValueToBind);

                    PropertyModel refPropertyModel = new PropertyModel();
                    refPropertyModel.Name = "FirstAngle";
                    refPropertyModel.Type = 0;
                    refPropertyModel.Value = refPropertyModelValue;

                    OwnerModel.Properties.Add(refPropertyModel);
                }
            }
        }

        #endregion Methods
    }
}
