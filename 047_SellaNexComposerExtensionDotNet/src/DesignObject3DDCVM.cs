using System.Collections.Generic;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Design Component for a 3D Model PART
    /// </summary>
    [DesignPartDomainDefinition(Domain = "3DModel")]
    public class DesignObject3DDCVM : DesignPartDomainDefinitionVM
    {
        #region [Constructor(s)]

        /// <summary>
        /// Constructor of the Design Component for 3D Model PART
        /// </summary>
        /// <param name="refServicesLocator"> The service locator containing the services.</param>
        public DesignObject3DDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region [Method(s)]

        /// <summary>
        /// Declare the Custom properties
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignPropertyDefinitionVM associated to the 3D Model PART</returns>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // "Source" is replaced by a definition that defaults to a XAML 3D asset, and the
            // generated "Source" is hidden below.
            return new List<DesignPropertyDefinitionVM> { new DesignSourcePropertyDefinitionVM(ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "Source"), new DataUriValueModel { DataRelativePath = @"DefaultAssets/Default3DObject.xaml" }, "3D Model") };
        }

        /// <summary>
        /// Declare custom edition actions
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignActionDefinitionVM associated to the 3D Model PART</returns>
        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // This change-content action is typed for the 3D component and replaces the generated
            // "ChangeContent".
            return new List<DesignActionDefinitionVM> { DesignDotNetChangeContentActionDefinition.ConfigureForType(ServicesLocator, typeof(IFWObject3DDCVM), "3D Model", null, "3D Model", "Content") };
        }

        /// <summary>
        /// Declare the actions to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of actions to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base hidden actions are kept, and the generated change-content and export
            // actions are added.
            List<string> baseGeneratedActions = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);
            baseGeneratedActions.Add("ChangeContent");
            baseGeneratedActions.Add("RequestExport");
            baseGeneratedActions.Add("CancelExport");

            return baseGeneratedActions;
        }

        /// <summary>
        /// Declare the properties to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of properties to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The export button is hidden together with the export actions and triggers. "Source"
            // is hidden because the custom definition replaces it.
            List<string> baseGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            baseGeneratedProperties.Add("ShowExportButton");
            baseGeneratedProperties.Add("Source");

            return baseGeneratedProperties;
        }

        /// <summary>
        /// Declare the triggers to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of triggers to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base triggers are kept, and the export selection triggers are hidden to match
            // the hidden export actions.
            List<string> baseGeneratedTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);
            baseGeneratedTriggers.Add("HasBeenSelectedForExport");
            baseGeneratedTriggers.Add("HasBeenUnselectedForExport");

            return baseGeneratedTriggers;
        }
        #endregion
    }
}
