/*
 * Adjusts the design-time description of the WebBrowser domain part by replacing two generated
 * members with custom ones. HomePage is re-declared as a model property edited with a
 * UriPropertyEditor, and the generated HomePage is listed as ignored so it is not offered twice.
 * In the same way, a change-content action typed to IFWWebPageDCVM is added, and the generated
 * ChangeContent is appended to the base class's ignored actions.
 */
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartDomainDefinitionAttribute(Domain = "WebBrowser")]
    public class DesignWebBrowserDCVM : Extensibility.DesignPartDomainDefinitionVM
    {
        protected static PropertiesStructureDefinition s_refStructure;

        static DesignWebBrowserDCVM()
        {
        }

        public DesignWebBrowserDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator) 
        {
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The HomePage property info comes from the composite definition's wrapper for this
            // Part.
            return new List<DesignPropertyDefinitionVM> {
				new DesignModelPropertyDefinitionVM(ServicesLocator, Part, (refCompositeDefinition.GetWrapperPropertyInfos(Part, "HomePage"))) { ExplicitEditorType = typeof(UriPropertyEditor)} };
        }

        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<DesignActionDefinitionVM> { 
                DesignDotNetChangeContentActionDefinition.ConfigureForType(ServicesLocator, typeof(SellaNex.Assets.Web.DomainComponents.IFWWebPageDCVM), "Web page", null, "Web Browser", "Content", "home page") };
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<string>{ "HomePage"};
        }

        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base list is extended rather than replaced, so actions the base class already
            // ignores stay ignored; the list it returns must accept Add.
            List<string> lstActions = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);
            lstActions.Add("ChangeContent");
            return lstActions;
        }
    }
}
