using InteractivityPanel.Plugin.Composer.ViewModels.TriggerActionsEditor.ActionSelector;
using SellaNex.Composer.ViewModel.Selector;
using SellaNex.Composer.ViewModel.TreeStructure;
using SellaNex.ServicesLocator;
using Xunit;

namespace Program.Tests
{
    // The action editor's local selector, as ActionEditionVM creates it, with the targets column its actions tree
    // fills. Under Mono no tree node can be built (TreeNodeVM's Select command is an IFWCommand, whose constructor
    // names WPF's Application), nor the DesignActionVM a pick creates; so the event a node raises when picked is
    // raised by the column that holds the nodes, and the reset is the event whose handling loads.
    [Collection("PresentationModel")]
    public class ActionSelectorTests
    {
        [Fact]
        public void AResetRaisedInTheSelectorsTree_ReachesTheSelector()
        {
            var selector = new LocalEditableActionSelectorVM(new IFWServicesLocator());
            var column = new NodesListTreeColumnVM(ActionSelectorVM.c_strTargetsColumnTitle, new TreeNodeVM[0]);
            selector.Columns.Add(column);
            bool bResetRequested = false;
            selector.RequestResetAction += (sender, args) => bResetRequested = true;

            column.RaiseEvent(new SelectionResetEventArgs(column));

            Assert.True(bResetRequested);
        }
    }
}
