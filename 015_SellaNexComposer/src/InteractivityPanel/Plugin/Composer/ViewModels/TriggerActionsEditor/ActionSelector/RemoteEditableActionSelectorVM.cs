/*
 * Extends the remote action selector so that, once an action with a definition is chosen, an
 * editor for that action is shown. If the definition supplies no editor, a method action editor
 * built from the same services locator is used instead.
 */
using System;
using System.Linq;

using SellaNex.Composer.ViewModel.Selector.RemoteTarget;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

using SellaNex.Composer.Common;
using SellaNex.Composer.ViewModel.TreeStructure;
using SellaNex.Composer.ViewModel.Selector;

namespace InteractivityPanel.Plugin.Composer.ViewModels.TriggerActionsEditor.ActionSelector
{
    public class RemoteEditableActionSelectorVM : RemoteActionSelectorVM
    {
        public RemoteEditableActionSelectorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        { }

        protected override void HandleActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            base.HandleActionChanged(refOldValue, refNewValue);

            if ((Action != null) && (Action.Definition != null))
            {
                var refCurrentEditor = Action.Definition.CreateActionEditor(true);
				if(refCurrentEditor == null)
				{
					refCurrentEditor = new MethodActionEditorVM(ServicesLocator);
				}

                // The current column count is passed as the position, so the editor comes after
                // the columns the selector tree has already built.
                DisplayEditor(Columns.Count, refCurrentEditor);
            }
        }
    }
}
