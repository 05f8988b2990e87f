#region

using System.Collections.Generic;
using System.ComponentModel;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;

#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Design Component for a Audio PART
    /// </summary>
    [DesignPartDomainDefinition(Domain = "Audio")]
    public class DesignAudioDCVM : DesignPartDomainDefinitionVM
    {
        #region [Constructor(s)]

        /// <summary>
        /// Constructor of the Design Component for Audio PART
        /// </summary>
        /// <param name="refServicesLocator"> The service locator containing the services.</param>
        public DesignAudioDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region [Method(s)]

        /// <summary>
        /// Declare the Custom properties
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignPropertyDefinitionVM associated to the Audio PART</returns>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The "Source" property is replaced by this custom definition, which supplies a
            // default asset path and the "Audio" label. The generated "Source" is hidden below so
            // the editor does not show two entries for the same property.
            return new List<DesignPropertyDefinitionVM> { new DesignSourcePropertyDefinitionVM(ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "Source"), new DataUriValueModel { DataRelativePath = @"DefaultAssets/DefaultAudio.mp3" }, "Audio") };
        }

        /// <summary>
        /// Declare custom edition actions
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignActionDefinitionVM associated to the Audio PART</returns>
        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The built-in change-content action is replaced by one configured for the audio
            // component type. That is why the generated "ChangeContent" action is hidden in the
            // actions list.
            return new List<DesignActionDefinitionVM> { DesignDotNetChangeContentActionDefinition.ConfigureForType(ServicesLocator, typeof(IFWAudioDCVM), "Audio", null, "Audio", "Content") };
        }

        /// <summary>
        /// Declare the actions to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of actions to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base list is extended rather than replaced, so any names the base class already
            // hides stay hidden.
            List<string> baseGeneratedActions = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);
            baseGeneratedActions.Add("ChangeContent");
            // The export actions are hidden together with the export button property and the
            // export triggers. Keep these three lists consistent when changing any one of them.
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
            // Entries are added to the base list so the base class's hidden properties are kept.
            List<string> baseGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            // The custom definition declared above takes the place of "Source", so the generated
            // one must stay hidden.
            baseGeneratedProperties.Add("Source");
            baseGeneratedProperties.Add("ShowExportButton");

            return baseGeneratedProperties;
        }

        /// <summary>
        /// Declare the triggers to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of triggers to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Base triggers are kept, and the two export selection triggers are added to match the
            // hidden export actions.
            List<string> baseGeneratedTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);
            baseGeneratedTriggers.Add("HasBeenSelectedForExport");
            baseGeneratedTriggers.Add("HasBeenUnselectedForExport");

            return baseGeneratedTriggers;
        }
        #endregion
    }
}
