/*
 * Declares the default slide show container design definition, with the name "Default", an empty
 * description and its own icon set. Everything else comes from the base definition, except that
 * Width and Height are added to the base's ignored generated properties.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartContainerDefinition(Container = "Slide show/Default")]
    public class DesignKenBurnsSlideShowVM : DesignPartContainerDefinitionVM
    {
        public override string Name
        {
            get
            {
                return "Default";
            }
        }

        public override string Description
        {
            get
            {
                return "";
            }
        }

        public DesignKenBurnsSlideShowVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // The small, big and default slots each point at a distinct icon, and each has a
            // matching Over variant in its over slot.
            IconsSet = new IconsSetDefinition()
            {
                Name = "Slide Show",
                SmallIcon = "SmallIFWKenBurnsSlideshowIcon",
                SmallIconOver = "SmallIFWKenBurnsSlideshowIconOver",
                BigIcon = "BigIFWKenBurnsSlideshowIcon",
                BigIconOver = "BigIFWKenBurnsSlideshowIconOver",
                Icon = "IFWKenBurnsSlideshowIcon",
                IconOver = "IFWKenBurnsSlideshowIconOver"
            };
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Keeps every exclusion the base returns and appends Width and Height to that same
            // list before returning it.
            List<string> lstIgonredProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            lstIgonredProperties.Add("Width");
            lstIgonredProperties.Add("Height");
            return lstIgonredProperties;
        }
    }
}
