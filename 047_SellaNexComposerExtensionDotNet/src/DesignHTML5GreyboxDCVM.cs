#region

using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;

#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Design Component for a HTML5Greybox PART
    /// </summary>
    [DesignPartDomainDefinition(Domain = "HTML5Greybox")]
    public class DesignHTML5GreyboxDCVM : DesignPartDomainDefinitionVM
    {
        /// <summary>
        /// The structure definition
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        #region [Static Constructor Method(s)]

        /// <summary>
        /// A static constructor that is invoked automatically before the first instance is created or any static members are referenced
        /// </summary>
        static DesignHTML5GreyboxDCVM()
        {
            // The structure is built once per type and shared by all instances through the static
            // field. It has a single category at POS_CONTAINER_AND_CONTENT, with a content
            // subcategory at position 0 holding "Content" at position 1.
            PropertiesStructureDefinition propertiesStructureDefinition = new PropertiesStructureDefinition(
                    new CategoryStructureDefinition(PropertyPanelRational.POS_CONTAINER_AND_CONTENT, PropertyPanelRational.TITLE_CONTAINER_AND_CONTENT, null,
                            new SubCategoryStructureDefinition(0, PropertyPanelRational.TITLE_CONTENT,
                                    new PropertyStructureDefinition(1, @"Content"))));

            // GetStructureDefinition returns this shared instance, so changes made to it affect
            // every HTML5Greybox part.
            s_refStructure = propertiesStructureDefinition;
        }
        #endregion

        #region [Constructor(s)]

        /// <summary>
        /// Constructor of the Design Component for HTML5Greybox PART
        /// </summary>
        /// <param name="refServicesLocator"> The service locator containing the services.</param>
        public DesignHTML5GreyboxDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region [Method(s)]

        /// <summary>
        /// Declare the Custom properties
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignPropertyDefinitionVM associated to the HTML5Greybox PART</returns>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // "Content" is edited through a multiline text editor. The property name must match
            // both the structure definition and the hidden-property entry below.
            return new List<DesignPropertyDefinitionVM> { new DesignModelPropertyDefinitionVM(ServicesLocator, Part, refCompositeDefinition.GetWrapperPropertyInfos(Part, @"Content")) { ExplicitEditorType = typeof(MultilineTextPropertyEditor) } };
        }

        /// <summary>
        /// Declare the properties to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of properties to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base hidden properties are kept, and the generated "Content" is hidden so only
            // the custom definition shows.
            List<string> baseGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            baseGeneratedProperties.Add(@"Content");

            return baseGeneratedProperties;
        }

        /// <summary>
        /// Get the properties structure definition
        /// </summary>
        /// <returns>Returns the properties structure definition</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // This returns the structure built in the static constructor.
            return s_refStructure;
        }
        #endregion
    }
}
