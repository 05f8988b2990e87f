/*
 * Adjusts the design-time description of the Xps Document domain part. Its Source property is
 * re-declared as a source property whose default is the DefaultAssets/DefaultDoc.xps data path,
 * and the generated Source is declared ignored. A change-content action typed to
 * IFWXpsDocumentDCVM stands in for the generated ChangeContent, which is added to the ignored
 * actions inherited from the base class.
 */
using System.Collections.Generic;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Presentation.Model.Uris;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartDomainDefinitionAttribute(Domain = "Xps Document")]
    public class DesignXpsDocumentDCVM : Extensibility.DesignPartDomainDefinitionVM
    {
        public DesignXpsDocumentDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator) {
        }

        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The DataUriValueModel gives the property a relative data path as its default value.
            return new List<DesignPropertyDefinitionVM>{ new DesignSourcePropertyDefinitionVM(ServicesLocator, Part, (refCompositeDefinition.GetWrapperPropertyInfos(Part, "Source")),
                new DataUriValueModel{DataRelativePath = "DefaultAssets/DefaultDoc.xps"}, "Document", false) };
        }

        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<DesignActionDefinitionVM> {
                DesignDotNetChangeContentActionDefinition.ConfigureForType(ServicesLocator, typeof(IFWXpsDocumentDCVM), "Document",
                                                  "Replace current content with new content located at a specified URI. \nWARNING : this action only works if the content is a PDF file.", "Document", "Content", null) };
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<string>{ "Source" };
        }

        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Base ignored actions are kept and ChangeContent is added, so the generated action
            // does not sit beside the custom one declared above.
            List<string> lstActions = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);
            lstActions.Add("ChangeContent");
            return lstActions;
        }
    }
}
