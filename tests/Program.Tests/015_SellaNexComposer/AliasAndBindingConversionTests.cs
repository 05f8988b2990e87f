/*
 * Checks two conversions in the composer: the text describing an alias attachment of a timer
 * trigger, and whether a binding path is carried to another reference context.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Dialogs;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.ServicesLocator;
using Xunit;

namespace Program.Tests
{
    [Collection("PresentationModel")]
    public class AliasAndBindingConversionTests
    {
        [Fact]
        public void AnAliasAttachmentOfATimerTrigger_IsDescribed()
        {
            var definition = new MashupAliasAttachmentDefinition(new TimerTriggerModel());

            // A new timer trigger has no actions, so the count in the description is 0.
            Assert.Equal("Timer with 0 actions.", definition.Description);
        }

        [Fact]
        public void ABindingMovedToAContextOfAShorterSource_IsNotConverted()
        {
            var value = new DesignCompositeBindingValueVM(new ExternalAssetModel { Name = "Catalog" }, "Items/[2]/Title");

            Assert.Null(DesignNamedValueVM.ConvertPropertyValue(new IFWServicesLocator(), value, null, "A://B"));
        }
    }
}
