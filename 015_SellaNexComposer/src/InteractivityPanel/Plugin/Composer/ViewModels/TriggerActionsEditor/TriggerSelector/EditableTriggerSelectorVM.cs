/*
 * Extends the trigger selector so that, after the base class syncs the node selection for a new
 * trigger, it shows an editor column for that trigger.
 */
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.ViewModel.Selector;
using SellaNex.Composer.Common.ViewModels.TriggerEditors;
using SellaNex.ServicesLocator.Interfaces;

namespace InteractivityPanel.Plugin.Composer.ViewModels.TriggerActionsEditor.TriggerSelector
{
    public class EditableTriggerSelectorVM : TriggerSelectorVM
    {
        #region CONSTRUCTORS
        public EditableTriggerSelectorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion
        #region METHODS
        /// <summary>
        /// The editor comes from the trigger definition's CreateTriggerEditor, or
        /// DefaultTriggerEditorVM when that returns null. The current column count is passed to
        /// DisplayEditor. No editor is shown when there is no trigger, no definition, or no Columns
        /// collection.
        /// </summary>
        protected override void HandleTriggerChanged(SellaNex.Composer.Common.DesignTriggerVM refOldValue, SellaNex.Composer.Common.DesignTriggerVM refNewValue)
        {
            base.HandleTriggerChanged(refOldValue, refNewValue);

            if (Trigger != null && Trigger.Definition != null)
            {
                ITriggerEditor refEditor = Trigger.Definition.CreateTriggerEditor();
                if (refEditor == null)
                    refEditor = new DefaultTriggerEditorVM(ServicesLocator);

                if (Columns != null)
                    DisplayEditor(Columns.Count, refEditor);
            }
        }
        #endregion
    }
}
