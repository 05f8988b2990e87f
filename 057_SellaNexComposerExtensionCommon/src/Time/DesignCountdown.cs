/*
 * Design-time definition for the "Countdown" external asset; its only override adds "TimeChanged"
 * and "timeChanged" to the base list of generated triggers to ignore.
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
    [DesignPartExternalAssetDefinitionAttribute(ExternalAsset = "Countdown")]
    public class DesignCountdown : DesignPartExternalAssetDefinitionVM
    {
        #region Constructors
        public DesignCountdown(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region Methods

        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> refGeneratedTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            // Listing both spellings covers both event names used by the time trigger definitions,
            // "TimeChanged" with a Seconds condition and "timeChanged" without one.
            refGeneratedTriggers.Add("TimeChanged");
            refGeneratedTriggers.Add("timeChanged");

            return refGeneratedTriggers;
        }
        #endregion
    }
}
