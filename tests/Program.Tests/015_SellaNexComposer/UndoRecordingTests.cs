using SellaNex.Composer.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using Xunit;

namespace Program.Tests
{
    // The composer's UndoManager registers on the PresentationModel for the model events each nested model raises on
    // itself, and turns a property change into a ChangeModelPropertyValueActionCell. The UndoManager itself does not
    // run under Mono: its handlers name WPF's Application, so the first event that reaches one fails to compile. The
    // handler here is registered the way it registers its own and builds the cell it builds.
    [Collection("PresentationModel")]
    public class UndoRecordingTests
    {
        [Fact]
        public void ASpaceRename_ReachesAHandlerOnThePresentation_AndItsCellUndoesIt()
        {
            var presentation = new PresentationModel { Name = "P1" };
            var space = new SpaceModel { Name = "S1" };
            presentation.Spaces.Add(space);
            ChangeModelPropertyValueActionCell cell = null;
            presentation.ModelPropertyModified += (IFWTreeViewModel source, ModelPropertyModifiedEventArgs args) =>
                cell = new ChangeModelPropertyValueActionCell(args.Model, args.PropertyName, args.OldValue, args.NewValue);

            space.Name = "S2";

            Assert.NotNull(cell);
            Assert.True(cell.Undo());
            Assert.Equal("S1", space.Name);
        }
    }
}
