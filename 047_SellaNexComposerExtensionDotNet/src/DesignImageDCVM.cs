#region

using System.Collections.Generic;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;

#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Design Component for a Image PART
    /// </summary>
    [DesignPartDomainDefinition(Domain = "Image")]
    public class DesignImageDCVM : DesignPartDomainDefinitionVM
    {
        #region [Constructor(s)]

        /// <summary>
        /// Constructor of the Design Component for Image PART
        /// </summary>
        /// <param name="refServicesLocator"> The service locator containing the services.</param>
        public DesignImageDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region [Method(s)]

        /// <summary>
        /// Declare the Custom properties
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignPropertyDefinitionVM associated to the Image PART</returns>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            //Ajout de la propriété "Image"
            return new List<DesignPropertyDefinitionVM> { new DesignSourcePropertyDefinitionVM(ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "Source"), new DataUriValueModel { DataRelativePath = @"DefaultAssets/DefaultImage.png" }, "Image", true) };
        }

        /// <summary>
        /// Declare custom edition actions
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignActionDefinitionVM associated to the Image PART</returns>
        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The image change-content action replaces the generated "ChangeContent", which is
            // hidden below.
            return new List<DesignActionDefinitionVM> { DesignDotNetChangeContentActionDefinition.ConfigureForType(ServicesLocator, typeof(IFWImageDCVM), "Image", null, "Image", "Content") };
        }

        /// <summary>
        /// Declare the properties to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of properties to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base hidden properties are kept, and "Source" is hidden because the custom
            // definition above, with the default PNG, replaces it.
            List<string> baseGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            baseGeneratedProperties.Add("Source");

            return baseGeneratedProperties;
        }

        /// <summary>
        /// Declare the actions to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of actions to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base hidden actions are extended rather than replaced.
            List<string> baseGeneratedActions = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);
            baseGeneratedActions.Add("ChangeContent");

            return baseGeneratedActions;
        }
        #endregion
    }
}
