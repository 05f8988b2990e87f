/*
 * Describes the property panel for the YouTube domain part: one content category holding the
 * single property YoutubeURLOrID, with the generated Source property declared ignored. The panel
 * layout lives in a static field that each constructor call rebuilds, so every instance returns
 * one shared structure.
 */
using SellaNex.Composer.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using System.Collections.Generic;
using SellaNex.Composer.Common.Rational;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Extension.DotNet.DesignInfos.PartDefinitions.DomainComponent
{
    [DesignPartDomainDefinitionAttribute(Domain = "YouTube")]
    public class DesignYoutubeDCVM : Extensibility.DesignPartDomainDefinitionVM
    {
        /// <summary>
        /// Shared by all instances; each construction replaces it rather than merging into it, and
        /// GetStructureDefinition hands out this same object.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        public DesignYoutubeDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            CategoryStructureDefinition A1 = new CategoryStructureDefinition(/* Order */ PropertyPanelRational.POS_CONTAINER_AND_CONTENT,
                //title
                @PropertyPanelRational.TITLE_CONTAINER_AND_CONTENT,
                //description
                null,
                //subcategories list
                new[] { 
                    new SubCategoryStructureDefinition(/* Order */ 0, /* Title */ PropertyPanelRational.TITLE_CONTENT,
                        //props
                        new[]{ 
                            /* Order */ new PropertyStructureDefinition(1, "YoutubeURLOrID")
                        })
                });
            s_refStructure = new PropertiesStructureDefinition(new[] { A1 });
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Names listed here are dropped from the properties generated for this domain.
            return new List<string> { "Source" };
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }
    }

}
