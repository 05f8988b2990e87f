#region

using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;

#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Design Component for a Default Text PART
    /// </summary>
    [DesignPartDomainDefinition(Domain = "Text")]
    public class DesignDefaultTextDCVM : DesignPartDomainDefinitionVM
    {
        /// <summary>
        /// The structure definition
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        #region [Static Constructor Method(s)]

        /// <summary>
        /// A static constructor that is invoked automatically before the first instance is created or any static members are referenced
        /// </summary>
        static DesignDefaultTextDCVM()
        {
        }
        #endregion

        #region [Constructor(s)]

        /// <summary>
        /// Constructor of the Design Component for Default Text PART
        /// </summary>
        /// <param name="refServicesLocator"> The service locator containing the services.</param>
        public DesignDefaultTextDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region [Method(s)]

        /// <summary>
        /// Declare the Custom properties
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignPropertyDefinitionVM associated to the Default Text PART</returns>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // "Text" is exposed through a name-from-text definition with a multiline editor. The
            // generated "Text" is hidden below so it does not appear twice.
            return new List<DesignPropertyDefinitionVM> { new DesignNameFromTextPropertyDefinitionVM(ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "Text"), "Text") { ExplicitEditorType = typeof(MultilineTextPropertyEditor) } };
        }

        /// <summary>
        /// Declare the properties to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of properties to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base hidden properties are kept, and only "Text" is added.
            List<string> baseGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            baseGeneratedProperties.Add("Text");

            return baseGeneratedProperties;
        }

        /// <summary>
        /// Get the properties structure definition
        /// </summary>
        /// <returns>Returns the properties structure definition</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // The static constructor never assigns s_refStructure, so unless a subclass sets it,
            // this returns null.
            return s_refStructure;
        }
        #endregion
    }
}
