using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.ViewModel.TreeStructure;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Composer.ViewModel.Selector
{
    /// <summary>
    /// View model of a selector of an experience action.
    /// </summary>
    public abstract class ActionSelectorVM : TreeStructureVM
    {
        #region Constants

        /// <summary>
        /// Title of the action targets column.
        /// </summary>
        public const string c_strTargetsColumnTitle = "Action target";

        /// <summary>
        /// Title of the action categories column.
        /// </summary>
        public const string c_strCategoriesColumnTitle = "Action category";

        /// <summary>
        /// Title of the actions column.
        /// </summary>
        public const string c_strActionsColumnTitle = "Action";

        /// <summary>
        /// Title of the editor column when the action has no argument.
        /// </summary>
        public const string c_strNoArgumentEditorColumnTitle = "Description";

        /// <summary>
        /// Title of the editor column when the action has arguments.
        /// </summary>
        public const string c_strArgumentEditorColumnTitle = "Parameter(s)";

        #endregion

        #region Properties

        #region Data context local composite
        /// <summary>
        /// Gets/sets the local composite to use as data context of this view model.
        /// </summary>
        public DesignLocalCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            set
            {
                // The old value is captured before the assignment so the handler and the event
                // both receive it.
                var refOldValue = m_refDesignComposite;
                if (m_refDesignComposite != value)
                {
                    m_refDesignComposite = value;
                    // The handler runs before the notification and the event, so listeners see
                    // references and tree state already updated.
                    this.HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);
                    this.NotifyPropertyChanged("DesignComposite");
                    this.RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
                }
            }
        }
        #endregion

        #region Data context experience action
        /// <summary>
        /// Gets/sets the experience action to use as data context of this view model.
        /// </summary>
        public DesignActionVM Action
        {
            get { return m_refAction; }
            set
            {
                // The old action is kept for HandleActionChanged and ActionChanged.
                var refOldValue = m_refAction;
                if (m_refAction != value)
                {
                    m_refAction = value;
                    // Selection is resynced before listeners are told about the change.
                    this.HandleActionChanged(refOldValue, m_refAction);
                    this.NotifyPropertyChanged(c_strActionsColumnTitle);
                    this.RaiseActionChanged(refOldValue, m_refAction);
                }
            }
        }
        #endregion

        #region No selection node property
        /// <summary>
        /// Gets/sets the node which represents the absence of action selection.
        /// </summary>
        public NoSelectionNodeVM NoSelectionNode
        {
            get { return m_refNoSelectionNode; }
            set
            {
                // The old node is passed on so its "ASe_NSN" reference can be released.
                var refOldValue = m_refNoSelectionNode;
                if (m_refNoSelectionNode != value)
                {
                    m_refNoSelectionNode = value;
                    this.HandleNoSelectionNodeChanged(refOldValue, m_refNoSelectionNode);
                    this.NotifyPropertyChanged("NoSelectionNode");
                    this.RaiseNoSelectionNodeChanged(refOldValue, m_refNoSelectionNode);
                }
            }
        }
        #endregion

        #region Invoke service actions target
        /// <summary>
        /// Gets/sets the Invoke Service actions Targets.
        /// </summary>
        public AbstractDesignCompositeVM InvokeServiceActionTarget
        {
            get { return m_refInvokeServiceActionTarget; }
            set
            {
                // The old target is passed on so its "ASe_ISAcT" reference can be released.
                var refOldValue = m_refInvokeServiceActionTarget;
                if (m_refInvokeServiceActionTarget != value)
                {
                    m_refInvokeServiceActionTarget = value;
                    // The available actions are rebuilt for the new target before the change is
                    // announced.
                    this.HandleInvokeServiceActionTargetChanged(refOldValue, m_refInvokeServiceActionTarget);
                    this.NotifyPropertyChanged("InvokeServiceActionTarget");
                    this.RaiseInvokeServiceActionTargetChanged(refOldValue, m_refInvokeServiceActionTarget);
                }
            }
        }
        #endregion

        #region Services

        /// <summary>
        /// Services locator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        #endregion

        #endregion

        #region Events

        #region Data context events

        /// <summary>
        /// Event raised when the local composite to use as data context of this view model has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;

        /// <summary>
        /// Event raised when the experience action to use as data context of this view model has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignActionVM> ActionChanged;

        /// <summary>
        /// Event raised when the node which represents the absence of action selection has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NoSelectionNodeVM> NoSelectionNodeChanged;

        /// <summary>
        /// Event raised when the Invoke Service actions Target has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> InvokeServiceActionTargetChanged;

        #endregion

        #region Selection reset/Action selection request event

        /// <summary>
        /// Event raised when the current action selection must been reset.
        /// </summary>
        public event EventHandler RequestResetAction;

        /// <summary>
        /// Event raised when the an action selection is requested. 
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<DesignActionVM>> RequestSelectAction;

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Local composite to use as data context of this view model.
        /// </summary>
        protected DesignLocalCompositeVM m_refDesignComposite;

        /// <summary>
        /// Action which this selector must handle.
        /// </summary>
        protected DesignActionVM m_refAction;

        /// <summary>
        /// Node which represents the absence of action selection.
        /// </summary>
        protected NoSelectionNodeVM m_refNoSelectionNode;

        /// <summary>
        /// Selected invoke service actions target.
        /// </summary>
        protected AbstractDesignCompositeVM m_refInvokeServiceActionTarget;

        /// <summary>
        /// Indicates whether action model changes must be ignored.
        /// </summary>
        protected bool m_bIgnoreActionModelChanges;

        /// <summary>
        /// Indicates whether action selection changes must be ignored.
        /// </summary>
        protected bool m_bIgnoreActionSelectionChanges;

        /// <summary>
        /// Association between a global experience action design info and its tree nodes collection. 
        /// </summary>
        protected Dictionary<DesignGlobalActionDefinitionVM, List<TreeNodeVM>> m_refGlobalActionDefinitionToNodes = new Dictionary<DesignGlobalActionDefinitionVM, List<TreeNodeVM>>();

        /// <summary>
        /// Association between the design info of an invoke service experience target action and its action tree nodes collection.
        /// </summary>
        protected Dictionary<DesignActionDefinitionVM, List<TreeNodeVM>> m_refInvokeServiceTargetActionsDesignInfosToNodes = new Dictionary<DesignActionDefinitionVM, List<TreeNodeVM>>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">Services locator.</param>
        public ActionSelectorVM(IIFWServicesLocator refServicesLocator)
        {
            // The locator may be null. Building the action structure checks for it before
            // resolving services.
            this.ServicesLocator = refServicesLocator;

            // Initialize selector properties
            this.AutoSelectFirstNodesColumnItem = false;

            // Add tree communication events handlers
            this.AddTreeEventHandler(SelectionResetEventArgs.Event, new IFWTreeEventHandler<SelectionResetEventArgs>(this.OnSelectionReset));
            this.AddTreeEventHandler(GenericActionSelectedEventArgs.Event, new IFWTreeEventHandler<GenericActionSelectedEventArgs>(this.OnGenericActionSelected));
            this.AddTreeEventHandler(InvokeServiceActionSelectedEventArgs.Event, new IFWTreeEventHandler<InvokeServiceActionSelectedEventArgs>(this.OnInvokeServiceActionSelected));
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Handles received selection reset events.
        /// </summary>
        /// <param name="refSource">Sender.</param>
        /// <param name="refArgs">Event information.</param>
        protected void OnSelectionReset(IFWTreeViewModel refSource, SelectionResetEventArgs refArgs)
        {
            // Resets caused by selecting in code are ignored while the flag is set.
            if (!m_bIgnoreActionSelectionChanges)
                this.RaiseRequestResetAction();
        }

        /// <summary>
        /// Handles received generic action selection events.
        /// </summary>
        /// <param name="refSource">Sender.</param>
        /// <param name="refArgs">Event information.</param>
        protected virtual void OnGenericActionSelected(IFWTreeViewModel refSource, GenericActionSelectedEventArgs refArgs)
        {
            // Selections made in code are ignored while the flag is set. Only user picks create a
            // new action.
            if (!m_bIgnoreActionSelectionChanges)
            {
                // Generic actions are created without a target model, so null is passed both for
                // the design action and for the underlying action.
                DesignActionVM refNewAction = refArgs.ActionDefinition.CreateDesignAction(null, refArgs.ActionDefinition.CreateAction(null));
                RaiseRequestSelectAction(refNewAction);
            }
        }
        /// <summary>
        /// Handles received invoke service action selection events.
        /// </summary>
        /// <param name="refSource">Sender.</param>
        /// <param name="refArgs">Event information.</param>
        protected void OnInvokeServiceActionSelected(IFWTreeViewModel refSource, InvokeServiceActionSelectedEventArgs refArgs)
        {
            if (!m_bIgnoreActionSelectionChanges)
            {
                // The target is treated as remote when it is a DesignRemoteCompositeVM, and
                // otherwise as local.
                if (refArgs.Target is DesignRemoteCompositeVM)
                {
                    AbstractModel refModel = (refArgs.Target as DesignRemoteCompositeVM).Model;
                    // The design action and its model action are both built on the target's model.
                    DesignActionVM refNewAction = refArgs.ActionDefinition.CreateDesignAction(refModel, refArgs.ActionDefinition.CreateAction(refModel));
                    RaiseRequestSelectAction(refNewAction);
                }
                else
                {
                    // Both branches create and request the action the same way. They differ only
                    // in the type the model is read from.
                    AbstractModel refModel = (refArgs.Target as DesignLocalCompositeVM).Model;
                    DesignActionVM refNewAction = refArgs.ActionDefinition.CreateDesignAction(refModel, refArgs.ActionDefinition.CreateAction(refModel));
                    RaiseRequestSelectAction(refNewAction);
                }
            }
        }

        #endregion

        #region ViewModel event raisers

        /// <summary>
        /// Raises the event DesignCompositeChanged
        /// </summary>
        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (this.DesignCompositeChanged != null)
                this.DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Raises the event ActionChanged
        /// </summary>
        protected void RaiseActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (this.ActionChanged != null)
                this.ActionChanged(this, new IFWPropertyChangedEventArgs<DesignActionVM>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Raises the event NoSelectionNodeChanged.
        /// </summary>
        /// <param name="refOldValue">Old node.</param>
        /// <param name="refNewValue">New node.</param>
        protected void RaiseNoSelectionNodeChanged(
            NoSelectionNodeVM refOldValue,
            NoSelectionNodeVM refNewValue)
        {
            if (this.NoSelectionNodeChanged != null)
                this.NoSelectionNodeChanged(this, new IFWPropertyChangedEventArgs<NoSelectionNodeVM>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Raises the event InvokeServiceActionTargetChanged.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseInvokeServiceActionTargetChanged(
            AbstractDesignCompositeVM refOldValue,
            AbstractDesignCompositeVM refNewValue)
        {
            if (this.InvokeServiceActionTargetChanged != null)
                this.InvokeServiceActionTargetChanged(this, new IFWPropertyChangedEventArgs<AbstractDesignCompositeVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Raises the event RequestResetAction.
        /// </summary>
        protected void RaiseRequestResetAction()
        {
            // The event arguments are null.
            if (this.RequestResetAction != null)
                this.RequestResetAction(this, null);
        }


        /// <summary>
        /// Raises the event RequestSelectAction.
        /// </summary>
        /// <param name="refArgument">Argument.</param>
        protected void RaiseRequestSelectAction(DesignActionVM refArgument)
        {
            // The request is raised only when a handler is attached. Handlers are expected to
            // assign the new action to Action.
            if (this.RequestSelectAction != null)
                this.RequestSelectAction(this, new IFWGenericEventArgs<DesignActionVM>(refArgument));
        }

        #endregion

        #region Hierarchy displaying methods

        /// <summary>
        /// Updates actions list (creates and displays tree nodes).
        /// </summary>
        protected abstract void UpdateActionsStructure();

        #endregion

        #region ViewModel event handlers

        /// <summary>
        /// Handles changed values for DesignComposite property.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            // Update design composite references
            if (refOldValue != null)
                refOldValue.RemoveReference("ASe_DC");
            // Each holder key is added and removed in pairs, so switching composites moves the
            // "ASe_DC" reference from the old one to the new one.
            if (refNewValue != null)
                refNewValue.AddReference("ASe_DC");

            // Update action list
            this.UpdateActionsStructure();

            // Update selection
            if (this.NoSelectionNode != null)
                this.NoSelectionNode.Select.Execute(null);
            // The tree is rebuilt first, then reset to the no-selection node, and only then is the
            // current action's selection applied again. Applying the selection earlier would
            // target nodes that are about to be replaced.
            this.UpdateActionSelection();
        }

        /// <summary>
        /// Handles changed values for Action property.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            // Changing Action only resyncs the tree. It does not rebuild the list of actions.
            this.UpdateActionSelection();
        }

        /// <summary>
        /// Handles changed values for NoSelectionNode property.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleNoSelectionNodeChanged(
            NoSelectionNodeVM refOldValue,
            NoSelectionNodeVM refNewValue)
        {
            // Update model reference
            if (refOldValue != null)
                refOldValue.RemoveReference("ASe_NSN");
            // This reference under "ASe_NSN" is held for as long as the node is assigned, and
            // released when it is replaced or cleared.
            if (refNewValue != null)
                refNewValue.AddReference("ASe_NSN");
        }

        /// <summary>
        /// Handles changed values for InvokeServiceActionTarget property.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleInvokeServiceActionTargetChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            // Update composite reference
            if (refOldValue != null)
                refOldValue.RemoveReference("ASe_ISAcT");
            // The reference under "ASe_ISAcT" follows the property value.
            if (refNewValue != null)
                refNewValue.AddReference("ASe_ISAcT");

            // Update available actions for target
            this.UpdateInvokeServiceActionTargetActionsStructure();

            // A target change only retargets the action when both a target and an action are set.
            if (InvokeServiceActionTarget != null && Action != null)
            {
                // GetTarget takes a reference on the returned target under the key "ASe_GTar".
                // That reference is released at the end of this block, so every path that gets a
                // non-null target must reach that release.
                AbstractDesignCompositeVM target = Action.GetTarget("ASe_GTar");

                if (target != null)
                {
                    // actionTarget and InvokeServiceTarget are not the same
                    if (target != InvokeServiceActionTarget)
                    {
                        // Prevent issue after serialize and deserialize
                        if (!(Action.Definition is DesignGlobalActionDefinitionVM))
                        {
                            // Keep a reference on the current action while the request is raised.
                            // A RequestSelectAction handler may replace Action and release the old
                            // one while the loop still reads its Model.
                            DesignActionVM refCurrentAction = Action;
                            refCurrentAction.AddReference("ASe_CurAct");

                            // When the action's own target differs from the newly chosen target,
                            // look for an equivalent action definition on the new target. Then ask
                            // for a fresh action bound to that target's model.
                            foreach (DesignActionDefinitionVM refDesignAction in InvokeServiceActionTarget.Definition.Actions)
                            {
                                if (refDesignAction.IsMatchingAction(refCurrentAction.Model))
                                {
                                    AbstractModel refModel = null;
                                    
                                    if (InvokeServiceActionTarget is DesignLocalCompositeVM)
                                        refModel = (InvokeServiceActionTarget as DesignLocalCompositeVM).Model;
                                    else if (InvokeServiceActionTarget is DesignRemoteCompositeVM)
                                        refModel = (InvokeServiceActionTarget as DesignRemoteCompositeVM).Model;
                                    
                                    DesignActionVM refNewAction = refDesignAction.CreateDesignAction(refModel, refDesignAction.CreateAction(refModel));
                                    RaiseRequestSelectAction(refNewAction);
                                    // Only the first matching definition is used, so at most one
                                    // selection request is raised for each target change.
                                    break;
                                }
                            }

                            // This balances the "ASe_CurAct" reference taken before the loop,
                            // whether or not a match was found.
                            refCurrentAction.RemoveReference("ASe_CurAct");
                        }
                    }
                    // This releases the "ASe_GTar" reference taken by GetTarget, including when
                    // the target equals InvokeServiceActionTarget.
                    target.RemoveReference("ASe_GTar");
                }
            }
        }

        /// <summary>
        /// Initializes the specified column.
        /// This method must be called fo each new column, just after its creation.
        /// </summary>
        /// <param name="refColumn">Column to initialize.</param>
        protected override void InitializeEditorTreeColumn(EditorTreeColumnVM refColumn)
        {
            // Call base method (mandatory) !
            base.InitializeEditorTreeColumn(refColumn);

            // Initialize editor
            if (refColumn.Editor != null)
            {
                // Any editor that does not implement IActionEditor throws, and so does a null
                // editor.
                if (refColumn.Editor is IActionEditor)
                {
                    // Pass the action to its editor
                    (refColumn.Editor as IActionEditor).Initialize(this.DesignComposite, this.Action);

                    // The editor is initialised with the current DesignComposite and Action. The
                    // title is left as it was when the action has no definition.
                    if (this.Action.Definition != null)
                    {
                        // With no arguments the editor column is titled "Description". A null
                        // Arguments collection falls to "Parameter(s)".
                        if (this.Action.Definition.Arguments != null && this.Action.Definition.Arguments.Count() == 0)
                            refColumn.Title = c_strNoArgumentEditorColumnTitle;
                        else
                            refColumn.Title = c_strArgumentEditorColumnTitle;
                    }
                }
                else
                {
                    // Error ! A action editor is awaited !
                    throw new Exception("Invalid editor for Action : A Action editor is awaited !");
                }
            }
            else
            {
                // Error ! A action editor is awaited !
                throw new Exception("Invalid editor for Action : NULL isn't a valid editor reference !");
            }
        }
        /// <summary>
        /// Requests the displaying of children nodes for the specified node.
        /// </summary>
        /// <param name="refTreeViewModel">Associated tree view model.</param>
        /// <param name="refEventArgs">New children nodes list information.</param>
        protected override void OnDisplayChildrenNodesRequested(IFWTreeViewModel refTreeViewModel, IFWTreeEventArgs refEventArgs)
        {
            // Call base method (mandatory) !
            base.OnDisplayChildrenNodesRequested(refTreeViewModel, refEventArgs);

            // Only the last column is checked, since it is the one just shown by the base call.
            TreeColumnVM refColumn = this.Columns.LastOrDefault();
            if (refColumn != null && refColumn is NodesListTreeColumnVM)
            {
                // A newly shown column with exactly one node gets that node selected
                // automatically, which opens the next level without a click.
                if ((refColumn as NodesListTreeColumnVM).Nodes.Count() == 1)
                    (refColumn as NodesListTreeColumnVM).Nodes[0].Select.Execute(null);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Updates available actions for current invoke service action target.
        /// </summary>
        protected void UpdateInvokeServiceActionTargetActionsStructure()
        {
            // The map is cleared first so that nodes from a previous target are never found. If
            // the target is null or a service is missing, the map stays empty.
            m_refInvokeServiceTargetActionsDesignInfosToNodes.Clear();

            if (this.InvokeServiceActionTarget != null)
            {
                // Without the locator or either service, the map stays empty and
                // DisplayChildrenNodes is not called.
                if (this.ServicesLocator != null && this.ServicesLocator.HasService<IInteractivityService>() && this.ServicesLocator.HasService<IAttachmentDesignLibrary>())
                {
                    IInteractivityService refInteractivityService = this.ServicesLocator.Resolve<IInteractivityService>();
                    IAttachmentDesignLibrary refDesignLibrary = this.ServicesLocator.Resolve<IAttachmentDesignLibrary>();

                    // Create empty nodes tree column
                    IFWObservableCollection<TreeNodeVM> refActionNodes = new IFWObservableCollection<TreeNodeVM>();

                    // Create empty parent categories container
                    Dictionary<String, ActionPathNodeVM> refActionCategoryNodes = new Dictionary<String, ActionPathNodeVM>();

                    // Create action nodes
                    List<DesignActionDefinitionVM> refActions = refInteractivityService.GetAvailableActions(this.InvokeServiceActionTarget, false, true);
                    // The call passes false and true as its two flags.
                    foreach (DesignActionDefinitionVM refActionDefinition in refActions)
                    {
                        // Create new tree nodes list which will be filled with this action node and its parent categories nodes (optional)
                        List<TreeNodeVM> refLinkedNodes = new List<TreeNodeVM>();
                        // There is one entry per action definition. If the service returns the
                        // same definition twice, the later nodes replace the earlier ones.
                        this.m_refInvokeServiceTargetActionsDesignInfosToNodes[refActionDefinition] = refLinkedNodes;

                        // Default parent nodes collection : tree column nodes
                        IFWObservableCollection<TreeNodeVM> refNodesParent = refActionNodes;

                        // Create an extended path node for nodes with specified category
                        if (!String.IsNullOrWhiteSpace(refActionDefinition.Category))
                        {
                            // Actions are grouped by category name. The category node takes its
                            // icon from the first action seen in that category.
                            if (!refActionCategoryNodes.ContainsKey(refActionDefinition.Category))
                            {
                                // Create new action path node for category
                                ActionPathNodeVM refNewActionPathNode = new ActionPathNodeVM(
                                    refActionDefinition.Category,
                                    refActionDefinition.Icon,
                                    ActionSelectorVM.c_strActionsColumnTitle);
                                // Category nodes sit at the top level next to uncategorised
                                // actions, in the order they are first met.
                                refActionNodes.Add(refNewActionPathNode);

                                // Associate category to node
                                refActionCategoryNodes[refActionDefinition.Category] = refNewActionPathNode;
                            }

                            // Initialize nodes parent to action category node
                            ActionPathNodeVM refParentCategoryNode = refActionCategoryNodes[refActionDefinition.Category];
                            // Actions with a category go under that category node instead of the
                            // column root.
                            refNodesParent = refParentCategoryNode.ChildrenNodes;

                            // Add to nodes list
                            refLinkedNodes.Add(refParentCategoryNode);
                        }

                        // Create action node
                        InvokeServiceActionNodeVM refActionNode = new InvokeServiceActionNodeVM(refActionDefinition, this.InvokeServiceActionTarget);
                        // The action node is added after its category node, which sets the order
                        // that UpdateActionSelection selects them in.
                        refLinkedNodes.Add(refActionNode);

                        // Add to nodes list
                        refNodesParent.Add(refActionNode);
                    }

                    // Set #1 node column with created nodes
                    this.DisplayChildrenNodes(1, ActionSelectorVM.c_strCategoriesColumnTitle, refActionNodes);

                    // Select automatically first element
                    if (refActionNodes.Count() == 1 && this.Action == null)
                        refActionNodes.First().Select.Execute(null);
                }
            }
        }

        /// <summary>
        /// Updates tree collapsed state according to the current action selection.
        /// </summary>
        /// <returns>Updating status : True -> Success, False -> Failed.</returns>
        protected virtual bool UpdateActionSelection()
        {
            if (this.Action != null)
            {
                // Search active target for service invoke action.
                this.InvokeServiceActionTarget = this.Action.GetTarget("AcSe_UpAcSe");

                // Search design nodes
                if (this.InvokeServiceActionTarget != null)
                {
                    // GetTarget added an "AcSe_UpAcSe" reference, and the property setter holds
                    // its own reference. This extra one is dropped straight away.
                    this.InvokeServiceActionTarget.RemoveReference("AcSe_UpAcSe");
                    // The returned list holds the category node, when there is one, before the
                    // action node. Selecting the list in order opens the columns along the path.
                    List<TreeNodeVM> refNodes = this.GetNodesForInvokeServiceActionDefinition(this.Action.Definition);

                    // Select nodes
                    if (refNodes != null)
                    {
                        // While the flag is set, the selection handlers raise no requests. Without
                        // it, selecting nodes in code would send RequestSelectAction and loop back
                        // into Action.
                        m_bIgnoreActionSelectionChanges = true;
                        foreach (TreeNodeVM refNode in refNodes)
                            refNode.Select.Execute(null);
                        m_bIgnoreActionSelectionChanges = false;

                        // True only when the nodes for the current action were found and selected.
                        return true;
                    }
                    else
                        IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator, "Warning : No design infos was found for the given action model. No item is selected", IFWLogPriority.Medium);
                }
            }
            else if (this.Action == null && this.NoSelectionNode != null)
            {
                // Selecting the no-selection node in code must not raise RequestResetAction, which
                // would clear Action again.
                m_bIgnoreActionSelectionChanges = true;
                this.NoSelectionNode.Select.Execute(null);
                m_bIgnoreActionSelectionChanges = false;

                return true;
            }

            // Reached when Action has no target, when no nodes match its definition, or when there
            // is neither an action nor a no-selection node.
            return false;
        }

        /// <summary>
        /// Gets the nodes associated to the specified action.
        /// </summary>
        /// <param name="refActionDefinition">Target action definition.</param>
        /// <returns>Associated nodes, NULL if not found.</returns>
        protected List<TreeNodeVM> GetNodesForInvokeServiceActionDefinition(DesignActionDefinitionVM refActionDefinition)
        {
            // The map is null after Dispose, and lookups then return null.
            if (m_refInvokeServiceTargetActionsDesignInfosToNodes == null) return null;

            // Matching uses AreTheSame rather than the dictionary key, so an equivalent definition
            // instance is found too.
            foreach (var pair in m_refInvokeServiceTargetActionsDesignInfosToNodes)
                if (pair.Key.AreTheSame(refActionDefinition) == true)
                {
                    return m_refInvokeServiceTargetActionsDesignInfosToNodes[pair.Key];
                }

            return null;
        }

        /// <summary>
        /// Gets the nodes associated to the specified action.
        /// </summary>
        /// <param name="refActionDefinition">Target action definition.</param>
        /// <returns>Associated nodes, NULL if not found.</returns>
        protected List<TreeNodeVM> GetNodesForGlobalActionDefinition(DesignGlobalActionDefinitionVM refActionDefinition)
        {
            // Global definitions are matched with AreTheSame as well, in enumeration order.
            foreach (var pair in m_refGlobalActionDefinitionToNodes)
                if (pair.Key.AreTheSame(refActionDefinition) == true)
                {
                    return m_refGlobalActionDefinitionToNodes[pair.Key];
                }

            return null;
        }

        #endregion

        #region Dispose methods

        /// <summary>
        /// Release the resources used by this view model child classes.
        /// </summary>
        public override void Dispose()
        {
            // Remove tree communication events handlers
            this.RemoveTreeEventHandler(SelectionResetEventArgs.Event, new IFWTreeEventHandler<SelectionResetEventArgs>(this.OnSelectionReset));
            this.RemoveTreeEventHandler(InvokeServiceActionSelectedEventArgs.Event, new IFWTreeEventHandler<InvokeServiceActionSelectedEventArgs>(this.OnInvokeServiceActionSelected));

            // Release data contexts
            this.NoSelectionNode = null;
            // Assigning null runs the change handlers, which release the references this selector
            // holds.
            this.DesignComposite = null;
            this.Action = null;
            // Clearing the target last also clears its node map through the change handler.
            this.InvokeServiceActionTarget = null;

            // Release dictionnaries
            m_refGlobalActionDefinitionToNodes.Clear();
            // After Dispose both maps are null. GetNodesForGlobalActionDefinition does not check
            // for null.
            m_refGlobalActionDefinitionToNodes = null;
            m_refInvokeServiceTargetActionsDesignInfosToNodes.Clear();
            m_refInvokeServiceTargetActionsDesignInfosToNodes = null;


            // The base class is disposed after the references and maps are released.
            base.Dispose();
        }

        #endregion
    }
}
