/*
 * Edits one action by keeping an action selector that is either local-editable or remote-editable,
 * and a menu of target presentations whose current entry decides which kind is used. Two setters
 * drive the logic, and each can change the other. Assigning Action picks the target entry and
 * selector from the action's target. Picking a target entry clears Action and builds a fresh
 * selector for that entry. The two m_bIgnore flags stop these setters from undoing each other. The
 * menu mirrors the presentation service's remote presentation list, and CurrentActionEditor
 * follows the selector's last column.
 */
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.ViewModel.Selector;
using SellaNex.Composer.ViewModel.TreeStructure;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Linq;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// ViewModel class that represents an action edition that can be set at any level
    /// (Control, Model, ...).
    /// The edition returns an action in return that can be specialized as needed.
    /// </summary>
    public class ActionEditionVM : IFWTreeViewModel
    {
        #region members
        /// <summary>
        /// Held under the "AE_DC" reference key while assigned, and passed on to every selector
        /// this class builds or keeps.
        /// </summary>
        protected DesignLocalCompositeVM m_refDesignComposite;
        /// <summary>
        /// Assigning through Action can replace ActionSelector and move CurrentTargetPresentation
        /// before ActionChanged is raised.
        /// </summary>
        protected DesignActionVM m_refAction;
        /// <summary>
        /// Owned through the "AE_AS" reference key. Its reset, select and column events are wired
        /// to this object only while it is the current selector.
        /// </summary>
        protected ActionSelectorVM m_refActionSelector;
        /// <summary>
        /// Derived value, recomputed by UpdateCurrentActionEditor from the selector's last column
        /// whenever the selector or its columns change.
        /// </summary>
        protected IActionEditor m_refCurrentActionEditor;
        /// <summary>
        /// Order kept by the code: the local entry at index 0, remote entries inserted from index
        /// 1, and the add-remote entry last.
        /// </summary>
        protected IFWObservableCollection<TargetMenuEntryVM> m_refTargetPresentationMenuEntries;
        /// <summary>
        /// The entry whose IsSelected is true. HandleCurrentTargetPresentationChanged clears the
        /// flag on the previous entry and sets it on this one.
        /// </summary>
        protected TargetPresentationEntryVM m_refCurrentTargetPresentation;

        /// <summary>
        /// Raised while HandleCurrentTargetPresentationChanged clears Action, so that
        /// HandleActionChanged does not rebuild a selector for the null action.
        /// </summary>
        protected bool m_bIgnoreActionModelChanges;
        /// <summary>
        /// Raised while HandleActionChanged moves the target entry, so that the target handler only
        /// toggles IsSelected and does not clear the action being set.
        /// </summary>
        protected bool m_bIgnoreTargetPresentationChanged;

        /// <summary>
        /// Kept so that removal handling and action handling can fall back to it and test against
        /// it.
        /// </summary>
        protected LocalPresentationEntryVM m_refLocalPresentationEntry;
        protected AddRemotePresentationEntryVM m_refAddRemotePresentationEntry;

        /// <summary>
        /// The presentation service's remote presentation list. It stays null when that service is
        /// absent, and it is set back to null by UnbindFromRemotingService.
        /// </summary>
        protected IFWObservableCollection<RemotePresentationModel> m_lstRemotePresentations;
        #endregion
        #region properties
        /// <summary>
        /// Gets the services locator used to resolve the services.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get;
            protected set;
        }
        public DesignLocalCompositeVM DesignComposite
        {
            get
            {
                return m_refDesignComposite;
            }
            set
            {
                DesignLocalCompositeVM refOldValue = m_refDesignComposite;
                // The reference check makes reassigning the same value a no-op. The handler runs
                // before NotifyPropertyChanged and the typed event, so listeners already see the
                // selector updated. Every setter below uses the same order.
                if (m_refDesignComposite != value)
                {
                    m_refDesignComposite = value;
                    this.HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);
                    NotifyPropertyChanged("DesignComposite");
                    RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;
        /// <summary>
        /// The typed event carries both the old and the new value, so subscribers can detach from
        /// the old composite.
        /// </summary>
        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (DesignCompositeChanged != null)
            {
                DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Assigning null during teardown or target switches reaches HandleActionChanged, which can
        /// then decide whether a local selector is needed.
        /// </summary>
        public DesignActionVM Action
        {
            get
            {
                return m_refAction;
            }
            set
            {
                DesignActionVM refOldValue = m_refAction;
                if (m_refAction != value)
                {
                    m_refAction = value;
                    this.HandleActionChanged(refOldValue, m_refAction);
                    NotifyPropertyChanged("Action");
                    RaiseActionChanged(refOldValue, m_refAction);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignActionVM> ActionChanged;
        protected void RaiseActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (ActionChanged != null)
            {
                ActionChanged(this, new IFWPropertyChangedEventArgs<DesignActionVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Assigning a selector moves every event subscription from the old selector to the new one
        /// and recomputes CurrentActionEditor.
        /// </summary>
        public ActionSelectorVM ActionSelector
        {
            get
            {
                return m_refActionSelector;
            }
            set
            {
                ActionSelectorVM refOldValue = m_refActionSelector;
                if (m_refActionSelector != value)
                {
                    m_refActionSelector = value;
                    this.HandleActionSelectorChanged(refOldValue, m_refActionSelector);
                    NotifyPropertyChanged("ActionSelector");
                    RaiseActionSelectorChanged(refOldValue, m_refActionSelector);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<ActionSelectorVM> ActionSelectorChanged;
        protected void RaiseActionSelectorChanged(ActionSelectorVM refOldValue, ActionSelectorVM refNewValue)
        {
            if (ActionSelectorChanged != null)
            {
                ActionSelectorChanged(this, new IFWPropertyChangedEventArgs<ActionSelectorVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Set by UpdateCurrentActionEditor. It is null when the selector is missing, has no
        /// columns, or its last column is not an editor column.
        /// </summary>
        public IActionEditor CurrentActionEditor
        {
            get
            {
                return m_refCurrentActionEditor;
            }
            set
            {
                IActionEditor refOldValue = m_refCurrentActionEditor;
                if (m_refCurrentActionEditor != value)
                {
                    m_refCurrentActionEditor = value;
                    this.HandleCurrentActionEditorChanged(refOldValue, m_refCurrentActionEditor);
                    NotifyPropertyChanged("CurrentActionEditor");
                    RaiseCurrentActionEditorChanged(refOldValue, m_refCurrentActionEditor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IActionEditor> CurrentActionEditorChanged;
        protected void RaiseCurrentActionEditorChanged(IActionEditor refOldValue, IActionEditor refNewValue)
        {
            if (CurrentActionEditorChanged != null)
            {
                CurrentActionEditorChanged(this, new IFWPropertyChangedEventArgs<IActionEditor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Only the constructor and Dispose assign this collection here. Replacing it runs
        /// HandleTargetPresentationMenuEntriesChanged, which is empty in this class.
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<TargetMenuEntryVM> TargetPresentationMenuEntries
        {
            get
            {
                return m_refTargetPresentationMenuEntries;
            }
            set
            {
                IFWObservableCollection<TargetMenuEntryVM> refOldValue = m_refTargetPresentationMenuEntries;
                if (m_refTargetPresentationMenuEntries != value)
                {
                    m_refTargetPresentationMenuEntries = value;
                    this.HandleTargetPresentationMenuEntriesChanged(refOldValue, m_refTargetPresentationMenuEntries);
                    NotifyPropertyChanged("TargetPresentationMenuEntries");
                    RaiseTargetPresentationMenuEntriesChanged(refOldValue, m_refTargetPresentationMenuEntries);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<TargetMenuEntryVM>> TargetPresentationMenuEntriesChanged;
        protected void RaiseTargetPresentationMenuEntriesChanged(IFWObservableCollection<TargetMenuEntryVM> refOldValue, IFWObservableCollection<TargetMenuEntryVM> refNewValue)
        {
            if (TargetPresentationMenuEntriesChanged != null)
            {
                TargetPresentationMenuEntriesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<TargetMenuEntryVM>>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Setting this from outside, or from a tree selection, clears Action and builds a selector
        /// that matches the entry type, unless m_bIgnoreTargetPresentationChanged is raised.
        /// </summary>
        public TargetPresentationEntryVM CurrentTargetPresentation
        {
            get
            {
                return m_refCurrentTargetPresentation;
            }
            set
            {
                TargetPresentationEntryVM refOldValue = m_refCurrentTargetPresentation;
                if (m_refCurrentTargetPresentation != value)
                {
                    m_refCurrentTargetPresentation = value;
                    this.HandleCurrentTargetPresentationChanged(refOldValue, m_refCurrentTargetPresentation);
                    NotifyPropertyChanged("CurrentTargetPresentation");
                    RaiseCurrentTargetPresentationChanged(refOldValue, m_refCurrentTargetPresentation);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<TargetPresentationEntryVM> CurrentTargetPresentationChanged;
        protected void RaiseCurrentTargetPresentationChanged(TargetPresentationEntryVM refOldValue, TargetPresentationEntryVM refNewValue)
        {
            if (CurrentTargetPresentationChanged != null)
            {
                CurrentTargetPresentationChanged(this, new IFWPropertyChangedEventArgs<TargetPresentationEntryVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region events
        /// <summary>
        /// Forwarded from the current selector's own RequestResetAction. The sender is this object
        /// and the arguments are null.
        /// </summary>
        public event EventHandler RequestResetAction;
        protected void RaiseRequestResetAction()
        {
            if (RequestResetAction != null)
            {
                RequestResetAction(this, null);
            }
        }

        /// <summary>
        /// Forwarded from the current selector. The event argument carries the action the selector
        /// asked to select.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<DesignActionVM>> RequestSelectAction;
        protected void RaiseRequestSelectAction(DesignActionVM refArgument)
        {
            if (RequestSelectAction != null)
            {
                RequestSelectAction(this, new IFWGenericEventArgs<DesignActionVM>(refArgument));
            }
        }
        #endregion
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionEditionVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The ref services locator</param>
        public ActionEditionVM(IIFWServicesLocator refServicesLocator)
        {
            // Assigned first, because the add-remote entry, BindToRemotingService and the later
            // selector all resolve services through it.
            this.ServicesLocator = refServicesLocator;
            TargetPresentationMenuEntries = new IFWObservableCollection<TargetMenuEntryVM>();
            m_refLocalPresentationEntry = new LocalPresentationEntryVM();
            // The local entry goes in first so it sits at index 0. Remote entries are later
            // inserted at index 1, which places them between it and the add-remote entry.
            TargetPresentationMenuEntries.Add(m_refLocalPresentationEntry);
            m_refAddRemotePresentationEntry = new AddRemotePresentationEntryVM(ServicesLocator);
            // Appended before binding. With a service list [A, B], the loop below inserts each at
            // index 1, so the menu ends as Local, B, A, AddRemote.
            TargetPresentationMenuEntries.Add(m_refAddRemotePresentationEntry);
            this.BindToRemotingService();
            // Entry selection and remote-presentation-added tree events reach this object through
            // these handlers. Dispose removes both.
            this.AddTreeEventHandler(TargetPresentationEntryVM.SelectedTreeEvent, new IFWTreeEventHandler(OnTargetEntrySelected));
            this.AddTreeEventHandler(RemotePresentationAddedEventArgs.RemotePresentationAddedTreeEvent, new IFWTreeEventHandler(OnRemotePresentationAdded));
            // Assigned last. Action is still null, so the cleared Action causes no change, and
            // ConfigureLocalActionSelector gives every new instance a local selector with a null
            // composite and action.
            this.CurrentTargetPresentation = m_refLocalPresentationEntry;
        }
        #endregion
        #region private methods
        /// <summary>
        /// Re-raised with this object as sender, so listeners need only subscribe here, not on each
        /// replaced selector.
        /// </summary>
        protected void OnSelectorRequestResetAction(object sender, EventArgs e)
        {
            this.RaiseRequestResetAction();
        }
        protected void OnRequestSelectAction(object sender, IFWGenericEventArgs<DesignActionVM> e)
        {
            this.RaiseRequestSelectAction(e.Param);
        }
        /// <summary>
        /// Only RemotePresentationModel items produce an entry. Inserting at index 1 places the
        /// newest remote entry right after the local one.
        /// </summary>
        protected void OnRemotePresentationItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            RemotePresentationModel refRemotePresentationModel = e.Param as RemotePresentationModel;
            if (refRemotePresentationModel != null)
            {
                RemotePresentationEntryVM newRemotePresentationEntry = new RemotePresentationEntryVM(ServicesLocator, refRemotePresentationModel);
                TargetPresentationMenuEntries.Insert(1, newRemotePresentationEntry);
            }
        }
        /// <summary>
        /// Removes the matching entry from the menu. If it was the current target, switching to the
        /// local entry clears Action and builds a local selector.
        /// </summary>
        protected void OnRemotePresentationItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            RemotePresentationModel refRemotePresentationModel = e.Param as RemotePresentationModel;
            if (refRemotePresentationModel != null)
            {
                RemotePresentationEntryVM refRemoveEntry = this.GetEntryForRemotePresentationModel(refRemotePresentationModel);
                if (refRemoveEntry != null)
                {
                    TargetPresentationMenuEntries.Remove(refRemoveEntry);
                    if (CurrentTargetPresentation == refRemoveEntry)
                    {
                        CurrentTargetPresentation = m_refLocalPresentationEntry;
                    }
                }
            }
        }
        /// <summary>
        /// If the original source is not a TargetPresentationEntryVM, the current target becomes
        /// null, Action is cleared and the selector is left as it was.
        /// </summary>
        protected void OnTargetEntrySelected(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            this.CurrentTargetPresentation = refArgs.OriginalSource as TargetPresentationEntryVM;
        }
        /// <summary>
        /// Makes the entry for the newly added remote presentation current. It does nothing if the
        /// menu holds no matching entry.
        /// </summary>
        protected void OnRemotePresentationAdded(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            RemotePresentationAddedEventArgs remotingAddedPresentationArgs = refArgs as RemotePresentationAddedEventArgs;
            if (remotingAddedPresentationArgs.RemotePresentation != null)
            {
                RemotePresentationEntryVM latestAddedRemotePresentationEntry = GetEntryForRemotePresentationModel(remotingAddedPresentationArgs.RemotePresentation);
                if (latestAddedRemotePresentationEntry != null)
                {
                    this.CurrentTargetPresentation = latestAddedRemotePresentationEntry;
                } 
            }
        }
        #endregion
        #region public local methods
        /// <summary>
        /// Called when the columns of the selector have changed.
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="args">Event arguments</param>
        public void OnActionSelectorColumnsChanged(object sender, IFWPropertyChangedEventArgs<IFWObservableCollection<TreeColumnVM>> args)
        {
            // Handlers move from the replaced columns collection to the new one, so only the live
            // collection drives editor updates. The editor is then recomputed once for the new
            // columns.
            if (args.OldValue != null)
            {
                args.OldValue.ItemAdded -= new EventHandler<IFWGenericEventArgs<object>>(OnActionSelectorColumnsItemAdded);
                args.OldValue.ItemRemoved -= new EventHandler<IFWGenericEventArgs<object>>(OnActionSelectorColumnItemRemoved);
            }
            if (args.NewValue != null)
            {
                args.NewValue.ItemAdded += new EventHandler<IFWGenericEventArgs<object>>(OnActionSelectorColumnsItemAdded);
                args.NewValue.ItemRemoved += new EventHandler<IFWGenericEventArgs<object>>(OnActionSelectorColumnItemRemoved);
            }
            UpdateCurrentActionEditor();
        }
        /// <summary>
        /// Any column added to the selector can change which column is last, so the editor is
        /// recomputed.
        /// </summary>
        protected void OnActionSelectorColumnsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            UpdateCurrentActionEditor();
        }
        /// <summary>
        /// Removing a column can expose a different last column, or leave none, so the editor is
        /// recomputed.
        /// </summary>
        protected void OnActionSelectorColumnItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            UpdateCurrentActionEditor();
        }
        #endregion
        #region protected methods
        /// <summary>
        /// The old composite's "AE_DC" reference is released before the new one is taken. Each
        /// composite therefore holds a reference only while it is current.
        /// </summary>
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("AE_DC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("AE_DC");
            }
            if (ActionSelector != null)
            {
                // Keeps the existing selector on the same composite. Selectors built later copy
                // DesignComposite themselves.
                ActionSelector.DesignComposite = refNewValue;
            }
        }
        protected virtual void HandleActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            // Skipped entirely while HandleCurrentTargetPresentationChanged is clearing the
            // action, and when no interactivity service is registered.
            if (!m_bIgnoreActionModelChanges && ServicesLocator.HasService<IInteractivityService>())
            {
                IInteractivityService refInteractivityService = ServicesLocator.Resolve<IInteractivityService>();
                // A non-null action chooses remote or local mode from its target. A null action
                // only ensures that some selector exists.
                if (refNewValue != null)
                {
                    RemotePresentationModel refAssociatedRemotePresentation = null;
                    // Action already holds refNewValue here, because the setter assigns the field
                    // before calling this handler.
                    if (Action.Target != null && Action.Target is RemoteCompositeModel)
                    {
                        refAssociatedRemotePresentation = (Action.Target as RemoteCompositeModel).RemotePresentation;
                    }

                    // Remote mode: the action's target is a RemoteCompositeModel that carries a
                    // remote presentation.
                    if (refAssociatedRemotePresentation != null)
                    {
                        // The flag brackets the assignment, so the target handler does not clear
                        // the action that was just set.
                        m_bIgnoreTargetPresentationChanged = true;
                        // Becomes null if the menu has no entry for that remote presentation.
                        CurrentTargetPresentation = this.GetEntryForRemotePresentationModel(refAssociatedRemotePresentation);
                        m_bIgnoreTargetPresentationChanged = false;
                        // A new remote selector is built when there is none, when the current one
                        // is local, or when it is remote for a different presentation. For
                        // example, a remote selector on presentation A with an action targeting B
                        // is replaced, while one on B keeps its instance and only receives the new
                        // Action.
                        if (ActionSelector == null || ActionSelector is InteractivityPanel.Plugin.Composer.ViewModels.TriggerActionsEditor.ActionSelector.LocalEditableActionSelectorVM
                            || (ActionSelector is InteractivityPanel.Plugin.Composer.ViewModels.TriggerActionsEditor.ActionSelector.RemoteEditableActionSelectorVM && 
                            (ActionSelector as InteractivityPanel.Plugin.Composer.ViewModels.TriggerActionsEditor.ActionSelector.RemoteEditableActionSelectorVM).RemotePresentation != refAssociatedRemotePresentation))
                        {
                            this.ConfigureRemoteActionSelector(refAssociatedRemotePresentation);
                        }
                        else
                        {
                            (ActionSelector as RemoteActionSelectorVM).Action = Action;
                        }
                    }
                    else
                    {
                        // Local mode: the target is not remote, so the local entry becomes current
                        // without clearing the action.
                        m_bIgnoreTargetPresentationChanged = true;
                        CurrentTargetPresentation = m_refLocalPresentationEntry;
                        m_bIgnoreTargetPresentationChanged = false;
                        // Only a missing selector or a remote one is replaced. An existing local
                        // selector keeps its instance and receives the new Action.
                        if (ActionSelector == null || ActionSelector is InteractivityPanel.Plugin.Composer.ViewModels.TriggerActionsEditor.ActionSelector.RemoteEditableActionSelectorVM)
                        {
                            this.ConfigureLocalActionSelector();
                        }
                        else
                        {
                            (ActionSelector as InteractivityPanel.Plugin.Composer.ViewModels.TriggerActionsEditor.ActionSelector.LocalEditableActionSelectorVM).Action = Action;
                        }
                    }
                }
                else
                {
                    // With a null action, an existing selector keeps its state. Only when none
                    // exists is a local one built, together with the local target.
                    if (ActionSelector == null)
                    {
                        m_bIgnoreTargetPresentationChanged = true;
                        CurrentTargetPresentation = m_refLocalPresentationEntry;
                        m_bIgnoreTargetPresentationChanged = false;
                        this.ConfigureLocalActionSelector();
                    }
                }
            }
        }
        /// <summary>
        /// Handlers are detached from the old selector and its columns before the new selector is
        /// wired, so events reach this object only from the current selector.
        /// </summary>
        protected virtual void HandleActionSelectorChanged(ActionSelectorVM refOldValue, ActionSelectorVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RequestResetAction -= new EventHandler(OnSelectorRequestResetAction);
                refOldValue.RequestSelectAction -= new EventHandler<IFWGenericEventArgs<DesignActionVM>>(OnRequestSelectAction);
                refOldValue.ColumnsChanged -= new IFWPropertyChangedEventHandler<IFWObservableCollection<TreeColumnVM>>(OnActionSelectorColumnsChanged);
                if (refOldValue.Columns != null)
                {
                    refOldValue.Columns.ItemAdded -= new EventHandler<IFWGenericEventArgs<object>>(OnActionSelectorColumnsItemAdded);
                    refOldValue.Columns.ItemRemoved -= new EventHandler<IFWGenericEventArgs<object>>(OnActionSelectorColumnItemRemoved);
                }
            }
            if (refNewValue != null)
            {
                refNewValue.RequestResetAction += new EventHandler(OnSelectorRequestResetAction);
                refNewValue.RequestSelectAction += new EventHandler<IFWGenericEventArgs<DesignActionVM>>(OnRequestSelectAction);
                refNewValue.ColumnsChanged += new IFWPropertyChangedEventHandler<IFWObservableCollection<TreeColumnVM>>(OnActionSelectorColumnsChanged);
                if (refNewValue.Columns != null)
                {
                    refNewValue.Columns.ItemAdded += new EventHandler<IFWGenericEventArgs<object>>(OnActionSelectorColumnsItemAdded);
                    refNewValue.Columns.ItemRemoved += new EventHandler<IFWGenericEventArgs<object>>(OnActionSelectorColumnItemRemoved);
                }
            }
            // Runs even when the new selector is null, which sets CurrentActionEditor to null.
            this.UpdateCurrentActionEditor();
        }
        /// <summary>
        /// Empty hook for subclasses, run before CurrentActionEditorChanged is raised.
        /// </summary>
        protected virtual void HandleCurrentActionEditorChanged(IActionEditor refOldValue, IActionEditor refNewValue)
        {
        }
        /// <summary>
        /// Empty hook for subclasses, run when the whole menu collection is replaced.
        /// </summary>
        protected virtual void HandleTargetPresentationMenuEntriesChanged(IFWObservableCollection<TargetMenuEntryVM> refOldValue, IFWObservableCollection<TargetMenuEntryVM> refNewValue)
        {
        }
        /// <summary>
        /// Keeps IsSelected on the current entry only, whether the change came from the user or
        /// from HandleActionChanged.
        /// </summary>
        protected virtual void HandleCurrentTargetPresentationChanged(TargetPresentationEntryVM refOldValue, TargetPresentationEntryVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.IsSelected = false;
            }
            if (refNewValue != null)
            {
                refNewValue.IsSelected = true;
            }
            // For changes not made by HandleActionChanged: the action is cleared with
            // HandleActionChanged suppressed, then a selector matching the entry type is built.
            if (!m_bIgnoreTargetPresentationChanged)
            {
                m_bIgnoreActionModelChanges = true;
                Action = null;
                m_bIgnoreActionModelChanges = false;
                // A null target, or a type that is neither local nor remote, clears the action and
                // leaves the selector unchanged.
                if (CurrentTargetPresentation is LocalPresentationEntryVM)
                {
                    this.ConfigureLocalActionSelector();
                }
                else if(CurrentTargetPresentation is RemotePresentationEntryVM)
                {
                    this.ConfigureRemoteActionSelector((CurrentTargetPresentation as RemotePresentationEntryVM).RemotePresentation);
                }
            }
        }
        /// <summary>
        /// The editor comes from the selector's last column. Columns [list, editor] yield that
        /// editor's IActionEditor, columns [list] yield null, and an editor that is not an
        /// IActionEditor also yields null.
        /// </summary>
        protected void UpdateCurrentActionEditor()
        {
            if (ActionSelector != null && ActionSelector.Columns != null)
            {
                TreeColumnVM refLastColumn = ActionSelector.Columns.LastOrDefault();
                if (refLastColumn != null && refLastColumn is EditorTreeColumnVM)
                {
                    CurrentActionEditor = (refLastColumn as EditorTreeColumnVM).Editor as IActionEditor;
                }
                else
                {
                    CurrentActionEditor = null;
                }
            }
            else
            {
                CurrentActionEditor = null;
            }
        }
        #endregion
        #region services methods
        /// <summary>
        /// Without an IPresentationService nothing is bound and the menu holds only the local and
        /// add-remote entries.
        /// </summary>
        protected void BindToRemotingService()
        {
            if (ServicesLocator.HasService<IPresentationService>())
            {
                m_lstRemotePresentations = ServicesLocator.Resolve<IPresentationService>().PresentationModel.RemotePresentations;
                // Subscribed before the existing items are copied, so presentations added later
                // also reach the menu through OnRemotePresentationItemAdded.
                m_lstRemotePresentations.ItemAdded += new EventHandler<IFWGenericEventArgs<object>>(OnRemotePresentationItemAdded);
                m_lstRemotePresentations.ItemRemoved += new EventHandler<IFWGenericEventArgs<object>>(OnRemotePresentationItemRemoved);

                // Each existing presentation is inserted at index 1, so the menu lists them in
                // reverse of the service order.
                foreach (RemotePresentationModel refRemotePresentationModel in m_lstRemotePresentations)
                {
                    RemotePresentationEntryVM newRemotePresentationEntry = new RemotePresentationEntryVM(ServicesLocator, refRemotePresentationModel);
                    TargetPresentationMenuEntries.Insert(1, newRemotePresentationEntry);
                }
            }
        }
        /// <summary>
        /// Does nothing when no list was bound. Nulling the list afterwards makes a second call do
        /// nothing as well.
        /// </summary>
        protected void UnbindFromRemotingService()
        {
            // Handlers are detached whenever a remote-presentation list was bound.
            if (m_lstRemotePresentations != null)
            {
                if (m_lstRemotePresentations != null)
                {
                    m_lstRemotePresentations.ItemAdded -= new EventHandler<IFWGenericEventArgs<object>>(OnRemotePresentationItemAdded);
                    m_lstRemotePresentations.ItemRemoved -= new EventHandler<IFWGenericEventArgs<object>>(OnRemotePresentationItemRemoved);
                }
                m_lstRemotePresentations = null;
            }
        }
        #endregion
        #region remoting
        /// <summary>
        /// Matches by reference on RemotePresentation and returns the first match. It returns null
        /// for a null model or when no entry matches.
        /// </summary>
        protected RemotePresentationEntryVM GetEntryForRemotePresentationModel(RemotePresentationModel refRemotePresentation)
        {
            if (refRemotePresentation != null)
            {
                return TargetPresentationMenuEntries
                    .Where(item => item is RemotePresentationEntryVM && (item as RemotePresentationEntryVM).RemotePresentation == refRemotePresentation)
                    .Select(item => item as RemotePresentationEntryVM)
                    .FirstOrDefault();
            }
            return null;
        }
        #endregion
        #region action selector
        /// <summary>
        /// The previous selector's "AE_AS" reference is released, and assigning null through the
        /// setter detaches its handlers before the local selector replaces it.
        /// </summary>
        protected void ConfigureLocalActionSelector()
        {
            if (ActionSelector != null)
            {
                ActionSelector.RemoveReference("AE_AS");
                ActionSelector = null;
            }
            // Assigned before it is configured. The setter's editor update therefore runs first,
            // and later column changes update the editor through the subscribed column handlers.
            ActionSelector = new InteractivityPanel.Plugin.Composer.ViewModels.TriggerActionsEditor.ActionSelector.LocalEditableActionSelectorVM(ServicesLocator);
            ActionSelector.AddReference("AE_AS");
            ActionSelector.DesignComposite = DesignComposite;
            ActionSelector.Action = Action;
        }
        /// <summary>
        /// Replaces any current selector with a remote-editable one bound to the given
        /// presentation.
        /// </summary>
        protected void ConfigureRemoteActionSelector(RemotePresentationModel refRemotePresentationModel)
        {
            if (ActionSelector != null)
            {
                ActionSelector.RemoveReference("AE_AS");
                ActionSelector = null;
            }
            InteractivityPanel.Plugin.Composer.ViewModels.TriggerActionsEditor.ActionSelector.RemoteEditableActionSelectorVM newRemoteEditableActionSelector = new InteractivityPanel.Plugin.Composer.ViewModels.TriggerActionsEditor.ActionSelector.RemoteEditableActionSelectorVM(ServicesLocator);
            // Unlike the local path, this selector is fully configured before it is assigned, so
            // the setter wires it up and computes the editor from its configured state.
            newRemoteEditableActionSelector.AddReference("AE_AS");
            newRemoteEditableActionSelector.RemotePresentation = refRemotePresentationModel;
            newRemoteEditableActionSelector.DesignComposite = DesignComposite;
            newRemoteEditableActionSelector.Action = Action;
            ActionSelector = newRemoteEditableActionSelector;
        }
        #endregion
        #region IFWDisposableObject implementation
        /// <summary>
        /// Releases the references and handlers held by the action edition.
        /// </summary>
        public override void Dispose()
        {
            // Unbound first, so that later service list changes no longer touch the menu during
            // teardown.
            UnbindFromRemotingService();
            // Releases the composite's "AE_DC" reference through HandleDesignCompositeChanged.
            DesignComposite = null;
            // Cleared while the selector still exists, so HandleActionChanged does not build a new
            // local selector.
            Action = null;
            // Drops the "AE_AS" reference, and assigning null detaches this object's handlers from
            // the selector.
            if (ActionSelector != null)
            {
                ActionSelector.RemoveReference("AE_AS");
                ActionSelector = null;
            }

            // The entries are cleared with disposal before the collection is dropped.
            TargetPresentationMenuEntries.ClearDisposingItems();
            TargetPresentationMenuEntries = null;
            // With a null target neither configure branch in
            // HandleCurrentTargetPresentationChanged runs, so no selector is created during
            // teardown.
            CurrentTargetPresentation = null;

            m_refLocalPresentationEntry = null;
            m_refAddRemotePresentationEntry = null;

            // Detaches the two tree handlers registered in the constructor, before the base class
            // disposes.
            this.RemoveTreeEventHandler(TargetPresentationEntryVM.SelectedTreeEvent, new IFWTreeEventHandler(OnTargetEntrySelected));
            this.RemoveTreeEventHandler(RemotePresentationAddedEventArgs.RemotePresentationAddedTreeEvent, new IFWTreeEventHandler(OnRemotePresentationAdded));

            base.Dispose();
        }
        #endregion
    }
}
