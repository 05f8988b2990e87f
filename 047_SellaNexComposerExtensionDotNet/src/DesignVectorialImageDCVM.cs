/*
 * Configures vectorial-image parts in the designer with a source property that defaults to a
 * bundled EMF file, a content-change action set up for IFWVectorialImageDCVM, and an empty trigger
 * list. Source is the only ignored generated property, in a new list that drops any base entries.
 * ChangeContent is appended to the base list of ignored actions.
 */
using System.Collections.Generic;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartDomainDefinition(Domain = "VectorialImage")]
    public class DesignVectorialImageDCVM : DesignPartDomainDefinitionVM
    {
        public DesignVectorialImageDCVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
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
            // A single source definition wrapping the part's Source property, defaulting to
            // DefaultAssets/DefaultVectorialImage.emf under the label Vectorial Image, with the
            // flag false.
            return new List<DesignPropertyDefinitionVM>
                {
                    new DesignSourcePropertyDefinitionVM(ServicesLocator,
                                                          Part,
                                                          refCompositeDefinition.GetWrapperPropertyInfos(Part, "Source"),
                                                          new DataUriValueModel() { DataRelativePath = "DefaultAssets/DefaultVectorialImage.emf" },
                                                          "Vectorial Image",
                                                          false)
                };
        }

        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Same factory as the PDF class, but with null as the description and Image and
            // Content as the next two strings.
            return new List<DesignActionDefinitionVM>
            {
                DesignDotNetChangeContentActionDefinition.ConfigureForType(ServicesLocator,
                                                                           typeof(IFWVectorialImageDCVM),
                                                                           "Vectorial Image",
                                                                           null,
                                                                           "Image",
                                                                           "Content",
                                                                           null)
            };
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // A new list, so base ignore entries are not carried over.
            return new List<string> { "Source" };
        }

        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Keeps the base entries and appends ChangeContent.
            var ignored = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);
            ignored.Add("ChangeContent");
            return ignored;
        }
    }
}
