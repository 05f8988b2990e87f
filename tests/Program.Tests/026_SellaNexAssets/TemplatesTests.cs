/*
 * Tests ownership rules for templates. Conditions are reference counted: removing a condition that
 * another holder still references leaves it alive, while replacing the whole Conditions collection
 * disposes a condition the template held alone. A template inherited by a child collection keeps
 * the services locator of the parent that owns it, even after the child is disposed.
 */
using SellaNex.Assets.Templates;
using SellaNex.Assets.Templates.Asset;
using SellaNex.Assets.Templates.Asset.Conditions;
using SellaNex.Assets.Templates.Generic.Conditions;
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator;
using SellaNex.SystemCore;
using Xunit;

namespace Program.Tests
{
    public class TemplatesTests
    {
        [Fact]
        public void Template_ConditionSwappedInStaysAliveAfterItsRemoval()
        {
            var condition = new IFWAssetTemplateContractTypeCondition();
            // Another owner holds the condition too.
            condition.AddReference();
            var template = new IFWAssetTemplate();
            template.Conditions = new IFWObservableCollection<IFWTemplateCondition<IFWVisualVM>> { condition };

            template.Conditions.Remove(condition);

            Assert.False(condition.HasBeenDisposed);
        }

        [Fact]
        public void Template_ConditionSwappedOutIsReleased()
        {
            var condition = new IFWAssetTemplateContractTypeCondition();
            var template = new IFWAssetTemplate();
            template.Conditions.Add(condition);

            // The condition was added to the template's default collection and has no other
            // holder, so replacing the collection disposes it.
            template.Conditions = new IFWObservableCollection<IFWTemplateCondition<IFWVisualVM>>();

            Assert.True(condition.HasBeenDisposed);
        }

        [Fact]
        public void TemplatesCollection_InheritedTemplateKeepsItsOwnersLocator()
        {
            var locator = new IFWServicesLocator();
            var parent = new IFWTemplatesCollection { ServicesLocator = locator };
            var template = new IFWAssetTemplate { PropagateTemplate = true };
            parent.AddTemplate(template);

            var child = new IFWTemplatesCollection { ServicesLocator = new IFWServicesLocator() };
            child.InheritTemplates(parent);
            // Inheriting must not overwrite the template's locator with the child's own.
            Assert.Same(locator, template.ServicesLocator);

            child.Dispose();
            // Disposing the child must not reset the locator either; the template still belongs to
            // the parent.
            Assert.Same(locator, template.ServicesLocator);
        }
    }
}
