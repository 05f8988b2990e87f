/*
 * Shows a fixed value as a read-only design property. The constructor stores the value twice: as
 * an explicit design Value and as the raw CurrentValue. It files the property under a "Default"
 * category with an empty subcategory, named after its definition. Setting a new value or removing
 * the property always throws, so callers can only read it.
 */
using System;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignChildPropertyVM : DesignPropertyVM
    {
        #region Constructor

        public DesignChildPropertyVM(IIFWServicesLocator refServicesLocator, DesignPropertyDefinitionVM refDefinition, object refValue)
            : base(refServicesLocator, refDefinition)
        {
            // Value holds the design-side wrapper and CurrentValue holds the raw object; both
            // start from the same argument.
            Value = new DesignExplicityValueVM(refValue);
            CurrentValue = refValue;

            // Init Structure
            PropertyStructure = new PropertyStructure
            {
                Category = new CategoryStructure { CategoryName = "Default" },
                SubCategory = new SubCategoryStructure { SubCategoryName = "" },
                PropertyName = refDefinition.Name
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
