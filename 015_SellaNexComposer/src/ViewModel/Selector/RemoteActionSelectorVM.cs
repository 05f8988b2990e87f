/*
 * Builds the selection tree for actions run against a remote presentation. It is a single column
 * holding a no-selection node, two fixed path nodes, category path nodes that group the remotely
 * callable actions returned by the interactivity service, and a remote target selector node. The
 * structure is rebuilt when RemotePresentation changes or when the update tree event arrives.
 * Picking a generic action creates a design action against the remote presentation and raises the
 * select request. The target selector's selected item sets InvokeServiceActionTarget, and that
 * target's model is pushed back into the selector. m_bIgnoreActionSelectionChanges suppresses that
 * request while a selection is restored in code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Actions;

using SellaNex.Composer.Common;
using SellaNex.Composer.ViewModel.Selector;
using SellaNex.Composer.ViewModel.TreeStructure;
using SellaNex.Composer.ViewModel.Selector.RemoteTarget;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Composer.Contracts.Services;


namespace SellaNex.Composer.ViewModel.Selector
{
    public class RemoteActionSelectorVM : ActionSelectorVM
    {
        #region Properties

        protected RemotePresentationModel m_refRemotePresentation;
        /// <summary>
        /// Assigning the same instance does nothing. For a new instance, the tree is rebuilt
        /// through HandleRemotePresentationChanged before the property notification and the typed
        /// event fire, so listeners already see the new structure.
        /// </summary>
        public RemotePresentationModel RemotePresentation
        {
            get => m_refRemotePresentation;
            set
            {
                RemotePresentationModel refOldValue = m_refRemotePresentation;
                if (m_refRemotePresentation != value)
                {
                    m_refRemotePresentation = value;
                    HandleRemotePresentationChanged(refOldValue, m_refRemotePresentation);
                    NotifyPropertyChanged(nameof(RemotePresentation));
                    RaiseRemotePresentationChanged(refOldValue, m_refRemotePresentation);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<RemotePresentationModel> RemotePresentationChanged;

        protected void RaiseRemotePresentationChanged(RemotePresentationModel refOldValue, RemotePresentationModel refNewValue)
        {
            RemotePresentationChanged?.Invoke(this, new IFWPropertyChangedEventArgs<RemotePresentationModel>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Holds the remote target selector node added as the last entry of the action column; a
        /// new node replaces it on every rebuild.
        /// </summary>
        protected RemoteTargetSelectorNodeVM m_refMethodTargetSelector;
        public RemoteTargetSelectorNodeVM MethodTargetSelector
        {
            get => m_refMethodTargetSelector;
            // Only this class and its subclasses assign it. Every assignment goes through
            // HandleMethodTargetSelectorChanged, so the subscription and reference move from the
            // old node to the new one.
            protected set
            {
                RemoteTargetSelectorNodeVM refOldValue = m_refMethodTargetSelector;
                if (m_refMethodTargetSelector != value)
                {
                    m_refMethodTargetSelector = value;
                    HandleMethodTargetSelectorChanged(refOldValue, m_refMethodTargetSelector);
                    NotifyPropertyChanged(nameof(MethodTargetSelector));
                    RaiseMethodTargetSelectorChanged(refOldValue, m_refMethodTargetSelector);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<RemoteTargetSelectorNodeVM> MethodTargetSelectorChanged;

        protected void RaiseMethodTargetSelectorChanged(RemoteTargetSelectorNodeVM refOldValue, RemoteTargetSelectorNodeVM refNewValue)
        {
            MethodTargetSelectorChanged?.Invoke(this, new IFWPropertyChangedEventArgs<RemoteTargetSelectorNodeVM>(refOldValue, refNewValue));
        }
        #endregion

        #region Constructor

        public RemoteActionSelectorVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
            // A descendant raising the update-available-remote-actions tree event triggers a full
            // rebuild through OnUpdateTreeStructureNeeded; Dispose removes this handler.
            AddTreeEventHandler(RemoteTreeItemVM.UpdateAvailableRemoteActionsTreeEvent, new IFWTreeEventHandler(OnUpdateTreeStructureNeeded));
        }

        #endregion
        #region Methods
        protected override void OnGenericActionSelected(IFWTreeViewModel refSource, GenericActionSelectedEventArgs refArgs)
        {
            if (!m_bIgnoreActionSelectionChanges)
            {
                // Both the action and its design wrapper are created against RemotePresentation.
                // While UpdateActionSelection reselects nodes the flag is set, so no new action is
                // created or requested.
                DesignActionVM refDesignAction = refArgs.ActionDefinition.CreateDesignAction(RemotePresentation, refArgs.ActionDefinition.CreateAction(RemotePresentation));
                RaiseRequestSelectAction(refDesignAction);
            }
        }

        protected void OnUpdateTreeStructureNeeded(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateActionsStructure();
        }

        /// <summary>
        /// A selected item that is not a DesignRemoteCompositeVM, including null, clears the invoke
        /// target.
        /// </summary>
        protected void OnSelectorSelectedItemChanged(object sender, IFWPropertyChangedEventArgs<AbstractDesignCompositeVM> args)
        {
            // InvokeServiceActionTarget takes into account next selector
            InvokeServiceActionTarget = args.NewValue as DesignRemoteCompositeVM;
        }

        protected override void HandleInvokeServiceActionTargetChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            // The selector's TargetModel is synced first; the base class handles the change
            // afterwards.
            UpdateCompositeSelectorsSelections();

            base.HandleInvokeServiceActionTargetChanged(refOldValue, refNewValue);
        }

        protected virtual void HandleRemotePresentationChanged(RemotePresentationModel refOldValue, RemotePresentationModel refNewValue)
        {
            UpdateActionsStructure();
        }

        protected virtual void HandleMethodTargetSelectorChanged(RemoteTargetSelectorNodeVM refOldValue, RemoteTargetSelectorNodeVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.SelectedItemChanged -= this.OnSelectorSelectedItemChanged;
                // Removing both the handler and the reference tag mirrors what was added to the
                // new node, so a replaced selector no longer drives InvokeServiceActionTarget.
                refOldValue.RemoveReference("RAS_MTS");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("RAS_MTS");
                refNewValue.SelectedItemChanged += this.OnSelectorSelectedItemChanged;
            }
        }

        protected override void UpdateActionsStructure()
        {
            // Both are cleared first. Clearing MethodTargetSelector detaches the previous target
            // selector. Clearing NoSelectionNode leaves it null when a required service is
            // missing, which disables the fallback in UpdateActionSelection.
            NoSelectionNode = null;
            MethodTargetSelector = null;

            // Path header : Targets / Actions
            Columns.Clear();
            m_refGlobalActionDefinitionToNodes.Clear();

            // If any of the three services is missing, the column list stays empty, but the
            // selection is still refreshed at the end.
            if (ServicesLocator != null &&
                ServicesLocator.HasService<IInteractivityService>() &&
                ServicesLocator.HasService<IPresentationService>() &&
                ServicesLocator.HasService<IAttachmentDesignLibrary>())
            {
                var tmpService = ServicesLocator.Resolve<IInteractivityService>();
                var refActionIcons = ServicesLocator.Resolve<IAttachmentDesignLibrary>();
                var refPresentationService = ServicesLocator.Resolve<IPresentationService>();

                var refActionsNodes = new IFWObservableCollection<TreeNodeVM>();
                var refActionPathNodes = new Dictionary<String, ActionPathNodeVM>();

                // The root column keeps this order: the no-selection node, the two fixed paths,
                // category paths as they are first met mixed with uncategorized actions in the
                // order they arrive, then the target selector.
                NoSelectionNode = new NoSelectionNodeVM();
                refActionsNodes.Add(NoSelectionNode);

                // Creation of 2 fake path : Overall Experience and Scene-to-Scene Navigation
                ActionPathNodeVM tmpNavigationPath = new ActionPathNodeVM("Scene-to-Scene Navigation", "NavigationActionIcon", c_strActionsColumnTitle);
                refActionsNodes.Add(tmpNavigationPath);
                // The fixed paths are registered by name, so an action whose Category equals one
                // of these names goes under the existing node and no duplicate path is created.
                refActionPathNodes["Scene-to-Scene Navigation"] = tmpNavigationPath;

                ActionPathNodeVM tmpOEPath = new ActionPathNodeVM("Overall Experience", "GeneralActionIcon", c_strActionsColumnTitle);
                refActionsNodes.Add(tmpOEPath);
                refActionPathNodes["Overall Experience"] = tmpOEPath;

                if (DesignComposite != null)
                {
                    var refAvailableActions = tmpService.GetAvailableActions(DesignComposite, true, false);
                    foreach (var refActionDefinition in refAvailableActions)
                    {
                        // Actions that cannot be called remotely are skipped entirely and get no
                        // entry in the map.
                        if (refActionDefinition.CanBeCalledRemotely)
                        {
                            List<TreeNodeVM> tmpCurrentGAListForActionDefinition = new List<TreeNodeVM>();
                            // Each entry lists the nodes that lead to the action, with the path
                            // node first when there is one. UpdateActionSelection uses these
                            // entries to reselect the action.
                            m_refGlobalActionDefinitionToNodes[refActionDefinition as DesignGlobalActionDefinitionVM] = tmpCurrentGAListForActionDefinition;

                            var tmpCurrentNodeCollection = refActionsNodes;
                            // For example, actions A and B in category Media and C with no
                            // category give one Media path node in the root with A and B as its
                            // children, C directly in the root list, and map entries [Media, A],
                            // [Media, B] and [C].
                            if (!string.IsNullOrWhiteSpace(refActionDefinition.Category))
                            {
                                if (!refActionPathNodes.ContainsKey(refActionDefinition.Category))
                                {
                                    // Building the whole path node for that category
                                    ActionPathNodeVM tmpPathNode = new ActionPathNodeVM(refActionDefinition.Category,
                                                                                        refActionIcons.GetActionCategoryIcon(refActionDefinition.Category),
                                                                                        c_strActionsColumnTitle
                                                                                        );
                                    refActionsNodes.Add(tmpPathNode);
                                    refActionPathNodes[refActionDefinition.Category] = tmpPathNode;
                                }
                                ActionPathNodeVM tmpCategoryPathNode = refActionPathNodes[refActionDefinition.Category];

                                tmpCurrentNodeCollection = tmpCategoryPathNode.ChildrenNodes;
                                tmpCurrentGAListForActionDefinition.Add(tmpCategoryPathNode);
                            }

                            GenericActionNodeVM tmpGANode = new GenericActionNodeVM(refActionDefinition);

                            tmpCurrentGAListForActionDefinition.Add(tmpGANode);
                            tmpCurrentNodeCollection.Add(tmpGANode);
                        }
                    }
                }


                // It is assigned through the property, so the new node is subscribed and
                // referenced before it receives the remote presentation.
                MethodTargetSelector = new RemoteTargetSelectorNodeVM(ServicesLocator);
                MethodTargetSelector.CurrentRemotePresentation = RemotePresentation;
                refActionsNodes.Add(MethodTargetSelector);

                // Second column
                Columns.Add(new NodesListTreeColumnVM(c_strTargetsColumnTitle, refActionsNodes));
            }

            // Init selection
            UpdateActionSelection();
        }

        protected override bool UpdateActionSelection()
        {
            // The base search is tried first; the fallback below runs only when the base finds
            // nothing.
            if (!base.UpdateActionSelection())
            {
                // still serach in GA or navigation action
                if (ServicesLocator != null && !m_bIgnoreActionModelChanges && DesignComposite != null && NoSelectionNode != null &&
                    ServicesLocator.HasService<IInteractivityService>())
                {
                    var interactivityService = ServicesLocator.Resolve<IInteractivityService>();
                    // Only global action definitions with no invoke target are matched here.
                    if (Action != null && InvokeServiceActionTarget == null &&  Action.Definition is DesignGlobalActionDefinitionVM)
                    {
                        var tmpCurrentNodeList = GetNodesForGlobalActionDefinition(Action.Definition as DesignGlobalActionDefinitionVM);
                        if (tmpCurrentNodeList != null)
                        {
                            // The flag keeps OnGenericActionSelected from creating a new action
                            // while each recorded node is selected in list order, category path
                            // before action node.
                            m_bIgnoreActionSelectionChanges = true;
                            foreach (var refOwnerNode in tmpCurrentNodeList)
                            {
                                refOwnerNode.Select.Execute(null);
                            }
                            m_bIgnoreActionSelectionChanges = false;
                            return true;
                        }
                    }
                }
                return false;
            }
            return true;
        }
        protected void UpdateCompositeSelectorsSelections()
        {
            if (MethodTargetSelector != null)
            {
                // A remote composite target passes its Model to the selector; any other target, or
                // none, clears TargetModel.
                if (MethodTargetSelector != null && InvokeServiceActionTarget is DesignRemoteCompositeVM)
                {
                    MethodTargetSelector.TargetModel = (InvokeServiceActionTarget as DesignRemoteCompositeVM).Model;
                }
                else
                {
                    MethodTargetSelector.TargetModel = null;
                }
            }
        }

        public override void Dispose()
        {
            // A new delegate over the same instance method compares equal to the one added in the
            // constructor, so this removes that handler.
            base.RemoveTreeEventHandler(RemoteTreeItemVM.UpdateAvailableRemoteActionsTreeEvent, new IFWTreeEventHandler(OnUpdateTreeStructureNeeded));

            // Clearing the property unsubscribes from the selector and removes its reference tag
            // before the base disposal runs.
            MethodTargetSelector = null;

            base.Dispose();
        }
        #endregion
    }
}
