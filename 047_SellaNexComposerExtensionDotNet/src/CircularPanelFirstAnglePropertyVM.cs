/*
 * Design-time property for a circular panel's first (starting) angle that keeps the owner model's
 * "FirstAngle" and "CenterAngle" entries consistent. With a circular panel as the library item,
 * SetValue creates any missing entry and lets the base class store the value. After an explicit
 * value it re-creates "CenterAngle" from the panel's current center angle. It mirrors
 * CircularPanelCenterAnglePropertyVM, with the roles of the two angles exchanged.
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
    public class CircularPanelFirstAnglePropertyVM : DesignDotNetModelPropertyVM
    {
        /// <summary>
        /// Refreshed in HandleLibraryItemChanged; an as-cast leaves it null for any item that is
        /// not a circular panel, and SetValue then defers entirely to the base class.
        /// </summary>
        private IFWCircularPanelCollectionViewVM m_CircularPanelVM;

        public CircularPanelFirstAnglePropertyVM(IIFWServicesLocator refServicesLocator, IFWCompositeVM refOwner, CompositeModel refOwnerModel, DesignDotNetModelPropertyDefinitionVM refDefinition)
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
            // A value that fails the check is ignored and nothing in the model changes.
            if (!CheckValueValid(refPropertyValue))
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
            // Here the edited angle itself is missing, so its entry is seeded from CurrentValue,
            // the value before this call.
            if(firstAngleProperty == null)
            {
                firstAngleModel = ConvertValueToPropertyValueModel(CurrentValue);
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
                // The other angle is not being edited, so its entry is seeded from the panel's own
                // CenterAngle.
                ValuePropertyValueModel centerAngleModel = ConvertValueToPropertyValueModel(m_CircularPanelVM.CenterAngle);
                centerAngleProperty = new PropertyModel();
                centerAngleProperty.Name = "CenterAngle";
                centerAngleProperty.Type = 0;
                OwnerModel.Properties.Add(centerAngleProperty);
                centerAngleProperty.Value = centerAngleModel;
            }

            base.SetValue(refPropertyValue);

            // Any value kind other than DesignExplicityValueVM skips the rewrite of CenterAngle.
            if(Value is DesignExplicityValueVM)
            {
                double angle = 1;
                // Invariant-culture conversion of the panel's CenterAngle; on failure the existing
                // entry stays untouched.
                if (IFWMathHelper.TryConvertToDouble(m_CircularPanelVM.CenterAngle, out angle, CultureInfo.InvariantCulture))
                {
                    // Zero or negative angles are forced to 1: -10 gives 1 and 0 gives 1, while 90
                    // is kept.
                    angle = (angle <= 0) ? 1 : angle;

                    // The entry is replaced, not updated: its value is nulled, it is removed, and
                    // a fresh "CenterAngle" entry with the clamped angle is added at the end of
                    // Properties.
                    centerAngleProperty.Value = null;
                    OwnerModel.Properties.Remove(centerAngleProperty);

                    object refPropertyValueToBind = angle;
                    ValuePropertyValueModel refPropertyModelValue = ConvertValueToPropertyValueModel(refPropertyValueToBind);

                    PropertyModel refPropertyModel = new PropertyModel();
                    refPropertyModel.Name = "CenterAngle";
                    refPropertyModel.Type = 0;
                    refPropertyModel.Value = refPropertyModelValue;

                    OwnerModel.Properties.Add(refPropertyModel);
                }    
            }            
        }

        #endregion Methods
    }
}
