/*
 * Defines a circular panel design definition that takes all its behaviour from the generic
 * circular panel base and only supplies the display name "Fit", an empty description and its own
 * icon set.
 */
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartContainerDefinition(Container = "Circular Panel/Default")]
    public class DesignFitCircularPanelVM : DesignGenericCircularPanelVM
    {
        public override string Name
        {
            get
            {
                return "Fit";
            }
        }

        public override string Description
        {
            get
            {
                return "";
            }
        }

        public DesignFitCircularPanelVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // Every icon slot points at the same Fit icon, and each over slot at its Selected
            // variant, so the small, big and default sizes look identical.
            IconsSet = new IconsSetDefinition()
            {
                Name = "CircularPanel",
                SmallIcon = "IFWCircularPanelFitIcon",
                SmallIconOver = "IFWCircularPanelFitIconSelected",
                BigIcon = "IFWCircularPanelFitIcon",
                BigIconOver = "IFWCircularPanelFitIconSelected",
                Icon = "IFWCircularPanelFitIcon",
                IconOver = "IFWCircularPanelFitIconSelected"
            };
        }
    }
}
