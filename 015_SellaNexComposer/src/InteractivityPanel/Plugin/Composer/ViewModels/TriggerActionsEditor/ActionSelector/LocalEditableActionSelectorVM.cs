/*
 * Extends the local action selector so that, each time the selected action changes and has a
 * definition, an editor for it is shown through DisplayEditor with the current column count. The
 * definition creates the editor, and a MethodActionEditorVM is used when it returns null.
 */
using System;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.ViewModel.Selector;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.SystemCore;

namespace InteractivityPanel.Plugin.Composer.ViewModels.TriggerActionsEditor.ActionSelector
{
    public class LocalEditableActionSelectorVM : LocalActionSelectorVM
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">Reference to the SDK ServicesLocator</param>
        public LocalEditableActionSelectorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        protected override void HandleActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            // Base handling completes first; no editor is shown when the action or its definition
            // is null.
            base.HandleActionChanged(refOldValue, refNewValue);

            if (Action != null && Action.Definition != null)
            {
                IActionEditor refActionEditor = Action.Definition.CreateActionEditor(false);

                if (refActionEditor == null)
                {
                    refActionEditor = new MethodActionEditorVM(ServicesLocator);
                }

                DisplayEditor(Columns.Count, refActionEditor);
            }
        }
    }
}
