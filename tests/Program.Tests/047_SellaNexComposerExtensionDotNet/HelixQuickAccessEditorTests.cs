/*
 * Checks that HelixQuickAccessEditorVM.Initialize picks, from the view's named value editors, the
 * one whose definition is named Depth, and exposes it as DepthEditor. NamedDefinition and
 * NamedView are minimal subclasses that let the test create instances of those base types.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extension.DotNet.QuickAccess.Collections;
using SellaNex.SystemCore;
using Xunit;

namespace Program.Tests
{
    public class HelixQuickAccessEditorTests
    {
        private class NamedDefinition : DesignNamedValueDefinitionVM
        {
        }

        private class NamedView : NamedValueViewVM
        {
            /// <summary>
            /// Empty because the test never changes selection.
            /// </summary>
            protected override void UpdateIsSelected()
            {
            }
        }

        [Fact]
        public void Initialize_FindsTheDepthEditorOfTheView()
        {
            var refDepthEditor = new NamedView { Definition = new NamedDefinition { Name = "Depth" } };
            var refView = new PropertiesViewVM(null, new IFWObservableCollection<NamedValueViewVM> { refDepthEditor });

            var refHelix = new HelixQuickAccessEditorVM();
            refHelix.Initialize(null, refView, default(PropertiesManagerTypes));

            // Must be the very instance placed in the view, not another editor with the same name.
            Assert.Same(refDepthEditor, refHelix.DepthEditor);
        }
    }
}
