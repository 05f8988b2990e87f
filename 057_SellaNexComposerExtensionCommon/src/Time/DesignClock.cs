using System.Collections.Generic;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;

namespace SellaNex.Composer.Extension.Common.Time
{
    /// <summary>
    /// Design-time definition for the "Clock" external asset; it hides the generated triggers for
    /// both "TimeChanged" and "timeChanged", added to the base class's ignore list.
    /// </summary>
    [DesignPartExternalAssetDefinitionAttribute(ExternalAsset = "Clock")]
    public class DesignClock : DesignPartExternalAssetDefinitionVM
    {
        public DesignClock(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> refGeneratedTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            // Both casings are listed because each is a distinct event name when compared as a
            // string.
            refGeneratedTriggers.Add("TimeChanged");
            refGeneratedTriggers.Add("timeChanged");

            return refGeneratedTriggers;
        }
    }
}
