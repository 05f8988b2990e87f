#region

using System.Collections.Generic;
using SellaNex.Assets.DeepZoom.DomainComponents;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;

#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Design Component for the DeepZoom PART
    /// </summary>
    [DesignPartDomainDefinition(Domain = "DeepZoomImage")]
    public class DesignDeepZoomDCVM : DesignPartDomainDefinitionVM
    {
        #region [Constructor(s)]

        /// <summary>
        /// Constructor of the Design Component for DeepZoom PART
        /// </summary>
        /// <param name="refServicesLocator"> The service locator containing the services.</param>
        public DesignDeepZoomDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region [Method(s)]

        /// <summary>
        /// Declare the Custom properties
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignPropertyDefinitionVM associated to the DeepZoom PART</returns>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            //Ajout de la propriété "Deep Zoom image"
            return new List<DesignPropertyDefinitionVM> { new DesignSourcePropertyDefinitionVM(ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "Source"), new DataUriValueModel { DataRelativePath = @"DefaultAssets/dzc_output.dzi" }, "Deep Zoom image") };
        }

        /// <summary>
        /// Declare custom edition actions
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignActionDefinitionVM associated to the DeepZoom PART</returns>
        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // This replaces the generated "ChangeContent" action with one typed for the deep zoom
            // component. The label here differs in case from the property label "Deep Zoom image".
            return new List<DesignActionDefinitionVM> { DesignDotNetChangeContentActionDefinition.ConfigureForType(ServicesLocator, typeof(IFWDeepZoomDCVM), "Deep Zoom image", null, "Deep Zoom Image", "Content") };
        }

        /// <summary>
        /// Declare the actions to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of actions to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base hidden actions are kept, and the generated change-content and export
            // actions are added. The custom action above stands in for "ChangeContent".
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
            // The order of these additions differs from the audio part, but it has no effect when
            // the list is only checked for membership.
            List<string> baseGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            baseGeneratedProperties.Add("ShowExportButton");
            // "Source" is hidden because the custom definition with the default .dzi asset
            // replaces it.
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
            // The export triggers are hidden to match the hidden export actions and the hidden
            // "ShowExportButton".
            List<string> baseGeneratedTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);
            baseGeneratedTriggers.Add("HasBeenSelectedForExport");
            baseGeneratedTriggers.Add("HasBeenUnselectedForExport");

            return baseGeneratedTriggers;
        }

        #endregion
    }
}
