/*
 * Gives rectangle parts a designer view-model that adds nothing to the base class and overrides
 * none of its declaration methods.
 */
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartDomainDefinition(Domain = "Rectangle")]
	public class DesignRectangleDCVM : DesignPartDomainDefinitionVM
	{
		public DesignRectangleDCVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
		{
		}
	}
}
