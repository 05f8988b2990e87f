/*
 * Ties a template-property reference context to the design reference node base without adding
 * state; the constructor only forwards the services locator and the context.
 */
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    public class DesignTemplatePropertyReferenceNodeVM : DesignReferenceNodeVM<TemplatePropertyReferenceContext>
    {
        public DesignTemplatePropertyReferenceNodeVM(IIFWServicesLocator refServicesLocator, TemplatePropertyReferenceContext refReferenceContext) : base(refServicesLocator, refReferenceContext)
        {
        }
    }
}
