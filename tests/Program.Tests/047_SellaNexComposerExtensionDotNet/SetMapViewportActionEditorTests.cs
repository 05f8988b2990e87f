using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extension.DotNet.Actions;
using SellaNex.ServicesLocator;
using SellaNex.SystemCore;
using Xunit;

namespace Program.Tests
{
    // The map viewport action editor keeps its viewport and its argument editors in step both ways; an editor
    // item may hold no editor (the class checks for that when it subscribes).
    public class SetMapViewportActionEditorTests
    {
        private class Argument : DesignActionArgumentVM
        {
            public Argument() : base(null, null, null) { }
            public override void SetValue(DesignValueVM refValue) { }
            public override ActionArgumentEditor CreateActionArgumentEditor() { return null; }
        }

        [Fact]
        public void AnItemWithoutEditor_IsSkippedInBothSyncDirections()
        {
            var refServicesLocator = new IFWServicesLocator();
            refServicesLocator.Add<ITriggerActionWindowService>(new TriggerActionWindowService());
            var refEditorVM = new SetMapViewportActionEditorVM(refServicesLocator);
            var refArguments = new IFWObservableCollection<DesignActionArgumentVM>();
            var refEditors = new IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM>(refArguments, null, refArgument => new NamedValueViewForEditionVM(), null);
            refArguments.Add(new Argument());

            // Attaching the editors pulls their values into the viewport.
            refEditorVM.Editors = refEditors;
            // A viewport change is pushed back to the editors.
            refEditorVM.Viewport.Latitude = 10;

            Assert.Equal(10, refEditorVM.Viewport.Latitude);
        }
    }
}
