/*
 * Checks that Initialize on the scratch card section editor picks its brush editors from the
 * properties view it is given. It matches them by the names BrushSize and BrushHarshness on each
 * view's definition.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extension.DotNet.Sections;
using SellaNex.SystemCore;
using Xunit;

namespace Program.Tests
{
    public class ScratchCardSectionEditorTests
    {
        private class NamedDefinition : DesignNamedValueDefinitionVM
        {
        }

        private class NamedView : NamedValueViewVM
        {
            /// <summary>
            /// Left empty, because the test only needs each view's Definition.
            /// </summary>
            protected override void UpdateIsSelected()
            {
            }
        }

        [Fact]
        public void Initialize_FindsTheBrushEditorsOfTheView()
        {
            var refSizeEditor = new NamedView { Definition = new NamedDefinition { Name = "BrushSize" } };
            var refHarshnessEditor = new NamedView { Definition = new NamedDefinition { Name = "BrushHarshness" } };
            var refView = new PropertiesViewVM(null, new IFWObservableCollection<NamedValueViewVM> { refSizeEditor, refHarshnessEditor });

            var refSection = new ScratchCardSectionEditorVM();
            // The other arguments are null and a default manager type; only the view takes part in
            // the lookup.
            refSection.Initialize(null, refView, default(PropertiesManagerTypes));

            // Same checks for the very instances put in the view, not equal copies.
            Assert.Same(refSizeEditor, refSection.BrushSizeEditor);
            Assert.Same(refHarshnessEditor, refSection.BrushHarshnessEditor);
        }
    }
}
