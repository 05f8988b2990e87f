/*
 * Sets up text-input parts in the designer. A static layout places character-related properties
 * under the behavior category, and a virtual SampleText property is declared. A new
 * DefaultTextInputDCVMEditionImpactor is returned each time the edition impactor is asked for. No
 * ignored properties or custom actions are declared, so the base methods supply those.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using System.Collections.Generic;
using SellaNex.Composer.Common.Rational;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartDomainDefinition(Domain = "Text input")]
    public class DesignTextFieldDCVM : DesignPartDomainDefinitionVM
    {
        #region Properties
        /// <summary>
        /// Position, title and icon come from PropertyPanelRational constants. CharacterType,
        /// MinCharacterNumber, MaxCharacterNumber, UseCustomRegex and CharacterTypeRegEx are placed
        /// one to five in the characters subcategory. Every text-input view-model shares this one
        /// instance.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(
            new CategoryStructureDefinition(
                lPos: PropertyPanelRational.POS_BEHAVIOR,
                category: PropertyPanelRational.TITLE_BEHAVIOR,
                iconUri: PropertyPanelRational.ICON_BEHAVIOR,
                lstSubCategories: new SubCategoryStructureDefinition(0, PropertyPanelRational.TITLE_CHARACTERS,
                                                                     new PropertyStructureDefinition(1, "CharacterType"),
                                                                     new PropertyStructureDefinition(2, "MinCharacterNumber"),
                                                                     new PropertyStructureDefinition(3, "MaxCharacterNumber"),
                                                                     new PropertyStructureDefinition(4, "UseCustomRegex"),
                                                                     new PropertyStructureDefinition(5, "CharacterTypeRegEx"))
                )
            );
        #endregion

        #region Constructors
        public DesignTextFieldDCVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
        }
        #endregion

        #region Methods

        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // SampleText is virtual: it is made from its name and the string type alone, with no
            // Part or wrapped property info.
            return new List<DesignPropertyDefinitionVM>
            {
               new DesignVirtualPropertyDefinitionVM(ServicesLocator, "SampleText", typeof(string))
            };
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the shared static layout instance.
            return s_refStructure;
        }

        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // Makes a new impactor on every call rather than sharing one.
            return new DefaultTextInputDCVMEditionImpactor();
        }
        #endregion
    }
}
