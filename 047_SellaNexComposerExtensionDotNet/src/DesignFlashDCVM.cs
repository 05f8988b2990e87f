#region

using System.Collections.Generic;
using System.ComponentModel;
using SellaNex.Assets.Web.DomainComponents;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;

#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Design Component for a Flash Animation PART
    /// </summary>
    [DesignPartDomainDefinition(Domain = "FlashAnimation")]
    public class DesignFlashDCVM : DesignPartDomainDefinitionVM
    {
        #region [Constructor(s)]

        /// <summary>
        /// Constructor of the Design Component for Flash Animation PART
        /// </summary>
        /// <param name="refServicesLocator"> The service locator containing the services.</param>
        public DesignFlashDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region [Method(s)]
        /// <summary>
        /// Declare the Custom properties
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignPropertyDefinitionVM associated to the Flash Animation PART</returns>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            //Ajout de la propriété "Flash animation"
            return new List<DesignPropertyDefinitionVM> { new DesignSourcePropertyDefinitionVM(ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "Source"), new DataUriValueModel { DataRelativePath = @"DefaultAssets/DefaultFlash.swf" }, "Flash animation") };
        }

        /// <summary>
        /// Declare custom edition actions
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignActionDefinitionVM associated to the Flash Animation PART</returns>
        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // This action is configured for the Flash document component type and replaces the
            // generated "ChangeContent", which is hidden below.
            return new List<DesignActionDefinitionVM> { DesignDotNetChangeContentActionDefinition.ConfigureForType(ServicesLocator, typeof(IFWFlashDocumentDCVM), "Flash animation", null, "Flash", "Content") };
        }

        /// <summary>
        /// Declare the properties to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of properties to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // This returns a new list instead of extending the base one. Only "Source" is hidden,
            // and any properties the base class would hide become visible for this part.
            return new List<string>
            {
                // Hide the current "Source" Property
                "Source"
            };
        }

        /// <summary>
        /// Declare the actions to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of actions to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Here the base list is extended, so the base hidden actions stay hidden and
            // "ChangeContent" is added.
            List<string> baseGeneratedActions = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);
            baseGeneratedActions.Add("ChangeContent");

            return baseGeneratedActions;
        }

        #endregion
    }
}
