/*
 * Sets up video parts in the designer with a source property that defaults to a bundled MP4, a
 * dedicated change-video-content action, and no custom triggers. Source is the only ignored
 * generated property, in a freshly built list. ChangeContentWithMediaControl is appended to the
 * base list of ignored actions.
 */
using System.Collections.Generic;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet.Actions;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartDomainDefinition(Domain = "Video")]
    public class DesignVideoDCVM : DesignPartDomainDefinitionVM
    {
        public DesignVideoDCVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
        }

        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Returns an empty list without calling the base method, so no custom event triggers
            // are declared.
            return new List<DesignTriggerDefinitionVM>();
        }


        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Defaults to DefaultAssets/DefaultVideo.mp4, labelled Video with the flag true, as in
            // the PDF class.
            return new List<DesignPropertyDefinitionVM>
                {
                    new DesignSourcePropertyDefinitionVM(ServicesLocator,
                                                          Part,
                                                          refCompositeDefinition.GetWrapperPropertyInfos(Part, "Source"),
                                                          new DataUriValueModel() { DataRelativePath = "DefaultAssets/DefaultVideo.mp4" },
                                                          "Video",
                                                          true)
                };
        }

        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Constructs DesignChangeVideoContentActionDefinition directly, where the PDF and
            // vectorial image classes build their action through ConfigureForType.
            return new List<DesignActionDefinitionVM>
            {
                new DesignChangeVideoContentActionDefinition(ServicesLocator)
            };
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // A new list holding only Source; base entries are dropped.
            return new List<string> { "Source" };
        }

        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Keeps the base entries and appends ChangeContentWithMediaControl.
            var ignored = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);
            ignored.Add("ChangeContentWithMediaControl");
            return ignored;
        }
    }
}
