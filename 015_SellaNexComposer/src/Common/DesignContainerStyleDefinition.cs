/*
 * Builds a container style definition from a WrapperContainerStyleInfo. The base constructor
 * receives the priority, collection view name, container name and style name, and the body then
 * copies the name, the icons and the description.
 */
namespace SellaNex.Composer.Common
{
    using SellaNex.Composer.Wrapper;
    using SellaNex.Diagnostics;
    using SellaNex.ServicesLocator.Interfaces;

    public class DesignContainerStyleDefinition : AbstractDesignContainerStyleDefinition
    {
        public DesignContainerStyleDefinition(IIFWServicesLocator refServicesLocator, WrapperContainerStyleInfo refWrapperInfo)
            : base(refServicesLocator, refWrapperInfo.Priority, refWrapperInfo.CollectionViewName, refWrapperInfo.ContainerName, refWrapperInfo.StyleName)
        {
            // These are assigned after the base constructor returns, so it sees only the four
            // values passed to it.
            this.Name = refWrapperInfo.Name;

            this.Icon = refWrapperInfo.Icon;
            this.BigIcon = refWrapperInfo.BigIcon;
            this.IconOver = refWrapperInfo.IconOver;
            this.Description = refWrapperInfo.Description;
        }
    }
}
