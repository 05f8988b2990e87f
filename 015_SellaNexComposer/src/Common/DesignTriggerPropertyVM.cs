/*
 * Shows a fixed value as a read-only design property. It is wrapped as an explicit Value and also
 * kept as the raw CurrentValue. The property is filed at position 0 under a "Default" category
 * with an empty subcategory, named after its definition. SetValue and PerformPropertyRemoving
 * always throw, so the value can't be changed or removed.
 */
using System;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignTriggerPropertyVM : DesignPropertyVM
    {
        #region Constructor

        public DesignTriggerPropertyVM(IIFWServicesLocator refServicesLocator, DesignPropertyDefinitionVM refDefinition, object refValue)
            : base(refServicesLocator, refDefinition)
        {
            Value = new DesignExplicityValueVM(refValue);
            CurrentValue = refValue;

            // Init Structure
            PropertyStructure = new PropertyStructure
            {
                Category = new CategoryStructure { CategoryName = "Default" },
                SubCategory = new SubCategoryStructure { SubCategoryName = "" },
                PropertyName = refDefinition.Name,
                Position = 0
            };
        }

        #endregion

        public override void SetValue(DesignValueVM refValue)
        {
            throw new Exception("Cannot currently set a value to a temporary property !");
        }

        public override void PerformPropertyRemoving()
        {
            throw new Exception("Cannot remove this property.");
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
