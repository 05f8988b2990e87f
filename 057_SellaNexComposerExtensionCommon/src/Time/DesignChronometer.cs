/*
 * Design-time definition for the "Chronometer" external asset; its only override hides the
 * generated triggers for both "TimeChanged" and "timeChanged", keeping whatever the base class
 * already ignores.
 */
using System.Collections.Generic;
using System.Windows;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.SystemCore.Reflection;
using SellaNex.Composer.Extensibility;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Extensibility.Attributes;

namespace SellaNex.Composer.Extension.Common.Time
{
    [DesignPartExternalAssetDefinitionAttribute(ExternalAsset = "Chronometer")]
    public class DesignChronometer : DesignPartExternalAssetDefinitionVM
    {
        #region Constructors
        public DesignChronometer(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region Methods

        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> refGeneratedTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            // Both spellings are listed because event names are matched by exact string.
            // SecondsReachedTriggerDefinitionVM builds on "TimeChanged" and
            // SimpleTimeChangedTriggerDefinitionVM on "timeChanged".
            refGeneratedTriggers.Add("TimeChanged");
            refGeneratedTriggers.Add("timeChanged");

            return refGeneratedTriggers;
        }
        #endregion
    }
}
