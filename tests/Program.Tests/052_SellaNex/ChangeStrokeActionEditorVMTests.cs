/*
 * Checks that ChangeStrokeActionEditorVM follows its stroke and color index arguments. An explicit
 * value sets the index. Another kind of value sets the index to zero, yet the argument keeps that
 * value. The editor is subclassed only to attach argument stubs, and the stubs store what they are
 * given.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator;
using Xunit;

namespace Program.Tests
{
    // The stroke action editor follows its index arguments: an explicit value sets the index, any other value
    // resets it to zero without writing that zero back over the argument.
    public class ChangeStrokeActionEditorVMTests
    {
        private class Argument : DesignActionArgumentVM
        {
            public Argument() : base(null, null, null) { }
            /// <summary>
            /// Storing the value in Value lets the test read back whether the editor wrote its zero
            /// over the argument.
            /// </summary>
            public override void SetValue(DesignValueVM refValue) { Value = refValue; }
            public override ActionArgumentEditor CreateActionArgumentEditor() { return null; }
        }

        private class Editor : ChangeStrokeActionEditorVM
        {
            /// <summary>
            /// The editor is built with the services locator, a display name and an empty string.
            /// </summary>
            public Editor(IFWServicesLocator refServicesLocator) : base(refServicesLocator, "Change stroke", "") { }
            public void Attach(DesignActionArgumentVM refStrokeIndex, DesignActionArgumentVM refColorIndex)
            {
                StrokeIndexArgument = refStrokeIndex;
                ColorIndexArgument = refColorIndex;
            }
        }

        [Fact]
        public void ANonExplicitArgumentValue_ResetsTheIndex_AndStaysOnTheArgument()
        {
            var refServicesLocator = new IFWServicesLocator();
            // The window service is registered in the locator before the editor is built from it.
            refServicesLocator.Add<ITriggerActionWindowService>(new TriggerActionWindowService());
            var refEditor = new Editor(refServicesLocator);
            var refStrokeIndex = new Argument();
            var refColorIndex = new Argument();
            // Explicit values 2 and 3 are set before attaching, so the editor starts away from
            // zero and the later reset to 0 can be seen.
            refStrokeIndex.SetValue(new DesignExplicityValueVM(2));
            refColorIndex.SetValue(new DesignExplicityValueVM(3));
            refEditor.Attach(refStrokeIndex, refColorIndex);

            refStrokeIndex.SetValue(new DesignDefaultValueVM());
            refColorIndex.SetValue(new DesignDefaultValueVM());

            Assert.Equal(0, refEditor.StrokeIndex);
            // The argument still holds the default value, so the reset to 0 was not written back
            // as an explicit value.
            Assert.IsType<DesignDefaultValueVM>(refStrokeIndex.Value);
            Assert.Equal(0, refEditor.ColorIndex);
            Assert.IsType<DesignDefaultValueVM>(refColorIndex.Value);
        }
    }
}
