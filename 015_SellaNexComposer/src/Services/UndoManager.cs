/*
 * Records edits to a presentation model so they can be undone and redone. The manager subscribes
 * to the model's property-change and collection add and remove events. While a recording is open,
 * it turns each undoable event into an action cell on the current UndoableAction. Callers bracket
 * edits with StartPresentationModelActionsRecording and StopPresentationModelActionsRecording, and
 * Stop pushes any non-empty action onto the undo stack. Undo and Redo move actions between the two
 * stacks with m_bIsPerformingUndoRedo raised, so events fired while cells are replayed are not
 * recorded again. Undoable changes made with no recording open clear both stacks whenever a main
 * window exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Common.Interfaces.Services;

using SellaNex.Events;
using SellaNex.Composer.Services;

using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.ComposerExtensions;

namespace SellaNex.Composer.Services
{
    public class UndoManager
    {
        #region Attributes

        /// <summary>
        /// Effective switch checked by every handler and by Start, Stop, Undo and Redo; it stays
        /// false while any DisableUndoManagement call is unmatched.
        /// </summary>
        private bool m_bIsUndoEnabled = true;
        protected PresentationModel m_refPresentation;
        /// <summary>
        /// Action currently collecting cells; it is non-null only between a successful Start and
        /// the Stop that closes it.
        /// </summary>
        protected UndoableAction m_refRecordedAction;
        /// <summary>
        /// The top of this stack is the most recent action; Undo pops from it and Redo pushes back
        /// onto it.
        /// </summary>
        protected Stack<UndoableAction> m_stkUndoActions;
        /// <summary>
        /// Holds undone actions for Redo; it is cleared whenever Stop pushes a new action, so redo
        /// is only possible straight after undos.
        /// </summary>
        protected Stack<UndoableAction> m_stkRedoActions;

        /// <summary>
        /// True only while Undo or Redo runs, so the handlers ignore the model events produced by
        /// replaying cells.
        /// </summary>
        protected bool m_bIsPerformingUndoRedo;
        /// <summary>
        /// Set by Start and cleared by Stop; it stays true when one-record mode makes Stop return
        /// early.
        /// </summary>
        protected bool m_bIsRecordingAction;

        /// <summary>
        /// Nesting depth of DisableUndoManagement calls; for example Disable, Disable, Enable
        /// leaves 1 and undo stays off until a second Enable.
        /// </summary>
        private int m_nUndoDisablingCount;
        /// <summary>
        /// In one-record mode Stop is ignored and further Start calls reuse the open action, so all
        /// edits between the two mode calls become a single undo entry.
        /// </summary>
        private bool m_bIsMergingMultipleRecords;

        #endregion Attributes

        #region Properties

        public bool IsPerformingUndoRedo { get { return m_bIsPerformingUndoRedo; } }

        public bool IsRecordingAction { get { return m_bIsRecordingAction; } }

        #endregion

        #region Events

        /// <summary>
        /// Raised after Stop pushes a new action, after a successful Undo or Redo, and again by
        /// CancelLastAction.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<PresentationModel>> UndoStackModified;

        protected void RaiseUndoStackModified(PresentationModel refPresentation)
        {
            if (UndoStackModified != null)
            {
                UndoStackModified(this, new IFWGenericEventArgs<PresentationModel>(refPresentation));
            }
        }

        #endregion Events

        #region Constructors

        /// <summary>
        /// Subscribes to the model's three change events; Dispose detaches them, and until then the
        /// model's event lists keep this manager reachable.
        /// </summary>
        public UndoManager(PresentationModel refPresentation)
        {
            m_refPresentation = refPresentation;
            m_stkUndoActions = new Stack<UndoableAction>();
            m_stkRedoActions = new Stack<UndoableAction>();

            m_refPresentation.ModelPropertyModified += OnPresentationModelPropertyModified;
            m_refPresentation.ModelCollectionItemAdded += OnPresentationModelCollectionItemAdded;
            m_refPresentation.ModelCollectionItemRemoved += OnPresentationModelCollectionItemRemoved;
        }

        #endregion Constructors

        #region Methods

        #region Event handlers

        protected void OnPresentationModelCollectionItemRemoved(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs)
        {
            // Events touching extension models bypass all of the following, so they are neither
            // recorded nor clear the history.
            if (IsModelEventUndoable(refArgs))
            {
                if (!m_bIsPerformingUndoRedo && m_bIsUndoEnabled)
                {
                    if (m_refRecordedAction != null)
                    {
                        // Stores the owning model, the collection property name, the removed item
                        // and the position it was removed from.
                        RemoveItemFromModelCollectionActionCell refCell = new RemoveItemFromModelCollectionActionCell(refArgs.Model, refArgs.PropertyName, refArgs.ItemRemoved, refArgs.Position);
                        m_refRecordedAction.ActionCells.Add(refCell);
                    }
                    else
                    {
                        // This is an undoable change made with no recording open while undo is
                        // enabled; history is wiped only when a WPF application with a main window
                        // exists, otherwise the stacks are left as they are.
                        if (Application.Current != null && Application.Current.MainWindow != null)
                        {
                            m_stkUndoActions.Clear();
                            m_stkRedoActions.Clear();
                        }
                    }
                }
                // Set for every undoable event, including those skipped during replay or while
                // undo is disabled.
                refArgs.IsPropagating = false;
            }
        }

        /// <summary>
        /// Mirrors the removal handler, recording the added item and its insert position.
        /// </summary>
        private void OnPresentationModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
            if (IsModelEventUndoable(refArgs))
            {
                if (!m_bIsPerformingUndoRedo && m_bIsUndoEnabled)
                {
                    if (m_refRecordedAction != null)
                    {
                        AddItemInModelCollectionActionCell refCell = new AddItemInModelCollectionActionCell(refArgs.Model, refArgs.PropertyName, refArgs.ItemAdded, refArgs.Position);
                        m_refRecordedAction.ActionCells.Add(refCell);
                    }
                    else
                    {
                        if (Application.Current != null && Application.Current.MainWindow != null)
                        {
                            m_stkUndoActions.Clear();
                            m_stkRedoActions.Clear();
                        }
                    }
                }
                refArgs.IsPropagating = false;
            }
        }

        /// <summary>
        /// Mirrors the collection handlers for property changes, keeping both the old and the new
        /// value in the cell.
        /// </summary>
        private void OnPresentationModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            if (IsModelEventUndoable(refArgs))
            {
                if (!m_bIsPerformingUndoRedo && m_bIsUndoEnabled)
                {
                    if (m_refRecordedAction != null)
                    {
                        ChangeModelPropertyValueActionCell refCell = new ChangeModelPropertyValueActionCell(refArgs.Model, refArgs.PropertyName, refArgs.OldValue, refArgs.NewValue);
                        m_refRecordedAction.ActionCells.Add(refCell);
                    }
                    else
                    {

                        if (Application.Current != null && Application.Current.MainWindow != null)
                        {
                            m_stkUndoActions.Clear();
                            m_stkRedoActions.Clear();
                        }
                    }
                }

                refArgs.IsPropagating = false;
            }
        }

        #endregion Event handlers

        /// <summary>
        /// Returns false when a composer-extension or complex-extension-attribute model is the
        /// added or removed item or the owning model; for property changes only the owning model is
        /// checked. Any other EventArgs type counts as undoable.
        /// </summary>
        private bool IsModelEventUndoable(EventArgs refArgs)
        {
            if (refArgs is ModelCollectionItemAddedEventArgs)
            {
                if (refArgs as ModelCollectionItemAddedEventArgs != null)
                    if ((refArgs as ModelCollectionItemAddedEventArgs).ItemAdded is ComposerExtensionModel ||
                        (refArgs as ModelCollectionItemAddedEventArgs).ItemAdded is ComplexExtensionAttributeModel ||
                        (refArgs as ModelCollectionItemAddedEventArgs).Model is ComposerExtensionModel  ||
                        (refArgs as ModelCollectionItemAddedEventArgs).Model is ComplexExtensionAttributeModel)
                        return false;
            }
            else if (refArgs is ModelCollectionItemRemovedEventArgs)
            {
                if (refArgs as ModelCollectionItemRemovedEventArgs != null)
                    if ((refArgs as ModelCollectionItemRemovedEventArgs).ItemRemoved is ComposerExtensionModel ||
                        (refArgs as ModelCollectionItemRemovedEventArgs).ItemRemoved is ComplexExtensionAttributeModel ||
                        (refArgs as ModelCollectionItemRemovedEventArgs).Model is ComposerExtensionModel ||
                        (refArgs as ModelCollectionItemRemovedEventArgs).Model is ComplexExtensionAttributeModel)
                        return false;

            }
            else if(refArgs is ModelPropertyModifiedEventArgs)
            {
                if ((refArgs as ModelPropertyModifiedEventArgs).Model is ComposerExtensionModel ||
                    (refArgs as ModelPropertyModifiedEventArgs).Model is ComplexExtensionAttributeModel)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The flag is set before Start, so if a recording is already open Start still returns true
        /// and the open action is reused.
        /// </summary>
        public void EnableOneRecordMode(string globalDescription)
        {
            m_bIsMergingMultipleRecords = true;
            StartPresentationModelActionsRecording(globalDescription);
        }

        /// <summary>
        /// The flag must be cleared before Stop, because Stop returns false without closing
        /// anything while the flag is set.
        /// </summary>
        public void DisableOneRecordMode(INamedModel afterSelectedAsset)
        {
            m_bIsMergingMultipleRecords = false;
            StopPresentationModelActionsRecording(afterSelectedAsset);
        }

        /// <summary>
        /// Returns false while undo is disabled, during replay, or when a recording is already open
        /// outside one-record mode.
        /// </summary>
        public bool StartPresentationModelActionsRecording(string strDescription, List<AbstractModel> lstSelectionOnUndo = null, bool bAggregateToPreviousRecording = false)
        {
            if (m_bIsUndoEnabled && !m_bIsPerformingUndoRedo)
            {
                if (m_refRecordedAction == null)
                {
                    // Aggregation pops the top action and reopens it, keeping its description and
                    // before-selection and ignoring both arguments; for example, with B on top of
                    // [A, B], new cells are appended to B and Stop pushes B back.
                    if (bAggregateToPreviousRecording && m_stkUndoActions.Count != 0)
                    {
                        m_refRecordedAction = m_stkUndoActions.Pop();
                    }
                    if (m_refRecordedAction == null)
                    {
                        m_refRecordedAction = new UndoableAction(strDescription);
                        if (lstSelectionOnUndo == null)
                        {
                            // Without an explicit list, the selection before the edit is taken
                            // from the selection service if one is registered; otherwise
                            // BeforeSelectedItems keeps its default.
                            if (m_refPresentation != null && m_refPresentation.ServicesLocator != null && m_refPresentation.ServicesLocator.HasService<ISelectionService>())
                            {
                                m_refRecordedAction.BeforeSelectedItems = m_refPresentation.ServicesLocator.Resolve<ISelectionService>().GetSelectedModels();
                            }
                        }
                        else
                        {
                            m_refRecordedAction.BeforeSelectedItems = lstSelectionOnUndo;
                        }
                    }
                    m_bIsRecordingAction = true;
                    return true;
                }
                else if (m_bIsMergingMultipleRecords)
                {
                    m_bIsRecordingAction = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true whenever an open recording is closed, even when it held no cells and was
        /// discarded.
        /// </summary>
        public bool StopPresentationModelActionsRecording(INamedModel afterSelectedAsset)
        {
            if (m_bIsUndoEnabled && !m_bIsPerformingUndoRedo)
            {
                if (m_refRecordedAction != null && m_bIsMergingMultipleRecords)
                {
                    return false;
                }

                if (m_refRecordedAction != null)
                {
                    // An empty action is dropped without touching either stack or raising the
                    // event, so a recording with no undoable changes leaves redo available.
                    if (m_refRecordedAction.ActionCells.Count != 0)
                    {
                        m_stkRedoActions.Clear();
                        m_stkUndoActions.Push(m_refRecordedAction);

                        // The after-selection is assigned to the object already pushed, so the
                        // stacked entry receives it too.
                        if (m_refPresentation != null && m_refPresentation.ServicesLocator != null && m_refPresentation.ServicesLocator.HasService<ISelectionService>())
                        {
                            m_refRecordedAction.AfterSelectedItems = m_refPresentation.ServicesLocator.Resolve<ISelectionService>().GetSelectedModels();
                        }

                        RaiseUndoStackModified(m_refPresentation);
                    }
                    m_refRecordedAction = null;
                    m_bIsRecordingAction = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reports the description of the action Undo would revert, or an empty string with false
        /// when the undo stack is empty.
        /// </summary>
        public bool GetUndoDescription(PresentationModel refPresentation, out string strDescription)
        {
            if (m_stkUndoActions.Count() != 0)
            {
                strDescription = m_stkUndoActions.Peek().Description;
                return true;
            }
            strDescription = "";
            return false;
        }

        public bool GetRedoDescription(PresentationModel refPresentation, out string strDescription)
        {
            if (m_stkRedoActions.Count() != 0)
            {
                strDescription = m_stkRedoActions.Peek().Description;
                return true;
            }
            strDescription = "";
            return false;
        }

        public string GetUndoStackDescription(PresentationModel refPresentation)
        {
            // Stack enumeration runs from top to bottom, so lines list the most recent action
            // first; actions A at 10:00 and B at 10:05 give B's line, then A's.
            List<UndoableAction> lstActions = m_stkUndoActions.ToList();
            string strStack = "";

            foreach (UndoableAction act in lstActions)
            {
                strStack += "[" + act.Time.ToShortTimeString() + "] " + act.Description + "\r\n";
            }
            return strStack;
        }

        public string GetRedoStackDescription(PresentationModel refPresentation)
        {
            List<UndoableAction> lstActions = m_stkRedoActions.ToList();
            string strStack = "";

            foreach (UndoableAction act in lstActions)
            {
                strStack += "[" + act.Time.ToShortTimeString() + "] " + act.Description + "\r\n";
            }
            return strStack;
        }

        /// <summary>
        /// Order of steps: raise the replay flag, pop the action, clear the selection, revert the
        /// action, then on success push it to redo, refresh composites and restore the selection
        /// held before the edit.
        /// </summary>
        public bool Undo()
        {
            if (m_stkUndoActions.Count() != 0 && m_bIsUndoEnabled)
            {
                m_bIsPerformingUndoRedo = true;

                UndoableAction refAction = m_stkUndoActions.Pop();

                if (m_refPresentation.ServicesLocator != null)
                    m_refPresentation.ServicesLocator.Resolve<ISelectionService>().UnselectAll(false);

                if (refAction.Undo())
                {
                    m_stkRedoActions.Push(refAction);

                    if (m_refPresentation.ServicesLocator != null)
                    {
                        m_refPresentation.ServicesLocator.Resolve<IDesignCompositeManager>().RefreshComposites();

                        // If any restored item lies under the currently selected space, no space
                        // change is made. Otherwise the first space ancestor found among the items
                        // is selected first. For example, with S1 selected, item x in S2 sets
                        // space to S2, then item y under S1 resets it to null and stops the loop.
                        if (refAction.BeforeSelectedItems != null)
                        {
                            SpaceModel refSelectedSpace = m_refPresentation.ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
                            SpaceModel space = null;
                            if (refSelectedSpace != null)
                            {

                                foreach (AbstractModel item in refAction.BeforeSelectedItems)
                                {
                                    if (item.IsTreeDescendantOf(refSelectedSpace))
                                    {
                                        space = null;
                                        break;
                                    }
                                    else if (space == null)
                                    {
                                        space = item.FindAncestor<SpaceModel>();
                                    }

                                }
                            }


                            if (space != null)
                            {
                                // The space is selected before the items, and both calls pass true
                                // as the second argument.
                                m_refPresentation.ServicesLocator.Resolve<ISelectionService>().Select(space, true);
                            }

                            m_refPresentation.ServicesLocator.Resolve<ISelectionService>().Select(refAction.BeforeSelectedItems, true);
                        }
                    }

                    // Cleared before the event is raised, so handlers of UndoStackModified observe
                    // normal, non-replay state.
                    m_bIsPerformingUndoRedo = false;
                    RaiseUndoStackModified(m_refPresentation);
                    return true;
                }
                else
                {
                    // A failed revert discards all history on both stacks and returns false.
                    m_stkUndoActions.Clear();
                    m_stkRedoActions.Clear();
                    m_bIsPerformingUndoRedo = false;
                }
            }
            return false;
        }

        /// <summary>
        /// Same sequence as Undo in the other direction, restoring the selection captured when the
        /// action was recorded.
        /// </summary>
        public bool Redo()
        {
            if (m_stkRedoActions.Count() != 0 && m_bIsUndoEnabled)
            {
                m_bIsPerformingUndoRedo = true;

                UndoableAction refAction = m_stkRedoActions.Pop();

                if (m_refPresentation.ServicesLocator != null)
                    m_refPresentation.ServicesLocator.Resolve<ISelectionService>().UnselectAll(false);

                if (refAction.Redo())
                {
                    m_stkUndoActions.Push(refAction);

                    if (m_refPresentation.ServicesLocator != null)
                    {
                        m_refPresentation.ServicesLocator.Resolve<IDesignCompositeManager>().RefreshComposites();

                        if (refAction.AfterSelectedItems != null)
                        {
                            SpaceModel refSelectedSpace = m_refPresentation.ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
                            SpaceModel space = null;

                            if (refSelectedSpace != null)
                            {

                                foreach (AbstractModel item in refAction.AfterSelectedItems)
                                {
                                    if (item.IsTreeDescendantOf(refSelectedSpace))
                                    {
                                        space = null;
                                        break;
                                    }
                                    else if (space == null)
                                    {
                                        space = item.FindAncestor<SpaceModel>();
                                    }

                                }
                            }


                            if (space != null)
                            {
                                m_refPresentation.ServicesLocator.Resolve<ISelectionService>().Select(space, true);
                            }

                            m_refPresentation.ServicesLocator.Resolve<ISelectionService>().Select(refAction.AfterSelectedItems, true);
                        }
                    }


                    m_bIsPerformingUndoRedo = false;
                    RaiseUndoStackModified(m_refPresentation);
                    return true;
                }
                else
                {
                    m_stkUndoActions.Clear();
                    m_stkRedoActions.Clear();
                    m_bIsPerformingUndoRedo = false;
                }
            }
            return false;
        }

        /// <summary>
        /// Empties both stacks without raising UndoStackModified, so listeners are not told of this
        /// reset.
        /// </summary>
        public void ClearUndoRedoStacks()
        {
            if (m_stkUndoActions != null)
            {
                m_stkUndoActions.Clear();
            }

            if (m_stkRedoActions != null)
            {
                m_stkRedoActions.Clear();
            }
        }

        /// <summary>
        /// Each call undoes one Disable; the count is clamped at zero, so an unmatched Enable (0 to
        /// -1 to 0) cannot leave credit that would cancel a later Disable.
        /// </summary>
        public void EnableUndoManagement()
        {
            m_nUndoDisablingCount--;
            if (m_nUndoDisablingCount <= 0)
            {
                m_bIsUndoEnabled = true;
                m_nUndoDisablingCount = 0;
            }
        }

        /// <summary>
        /// Disables immediately regardless of the current count.
        /// </summary>
        public void DisableUndoManagement()
        {
            m_nUndoDisablingCount++;
            m_bIsUndoEnabled = false;
        }

        /// <summary>
        /// Only detaches the model event handlers; the stacks and any open recording are left as
        /// they are.
        /// </summary>
        public void Dispose()
        {
            m_refPresentation.ModelPropertyModified -= OnPresentationModelPropertyModified;
            m_refPresentation.ModelCollectionItemAdded -= OnPresentationModelCollectionItemAdded;
            m_refPresentation.ModelCollectionItemRemoved -= OnPresentationModelCollectionItemRemoved;
        }

        /// <summary>
        /// Reverts the top action and then drops it from the redo stack so it cannot be redone; if
        /// Undo fails, both stacks were already cleared and nothing is popped. The event fires
        /// twice, once inside Undo and once here.
        /// </summary>
        internal void CancelLastAction()
        {
            if (Undo())
            {
                m_stkRedoActions.Pop();
                RaiseUndoStackModified(m_refPresentation);
            }
        }

        #endregion Methods

    }
}
