/*
 * Builds the tree of actions a user can pick for a design composite, and keeps two target
 * selectors, one for visuals and one for external assets, in step with InvokeServiceActionTarget.
 * UpdateActionsStructure rebuilds one column holding a no-selection node, category nodes with
 * their action nodes, then the external asset selector and the visual selector. Picking an item in
 * either selector clears the other and writes the item into the invoke target, while a target set
 * from elsewhere is pushed back into the selectors. Three ignore flags, raised around each write,
 * stop these updates from feeding back into one another.
 */
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.ViewModel.TreeStructure;
using SellaNex.Composer.ViewModel.Selector.LocalVisualTarget;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.ViewModel.Selector
{
    public class LocalActionSelectorVM : ActionSelectorVM
    {
        #region VisualTargetSelector Property

        /// <summary>
        /// Backing field; assign through the property so the selection handler and reference move
        /// to the new selector.
        /// </summary>
        protected LocalVisualTargetSelectorNodeVM m_refVisualTargetSelector;

        /// <summary>
        /// Gets or sets the visual target selector
        /// </summary>
        public LocalVisualTargetSelectorNodeVM VisualTargetSelector
        {
            get
            {
                return m_refVisualTargetSelector;
            }
            protected set
            {
                // The old value is captured before assignment so the hook and event get both
                // values; assigning the same instance again does nothing.
                LocalVisualTargetSelectorNodeVM refOldValue = m_refVisualTargetSelector;
                if (m_refVisualTargetSelector != value)
                {
                    m_refVisualTargetSelector = value;

                    // Subscriptions are moved before NotifyPropertyChanged and the event fire, so
                    // listeners see a selector that is already wired.
                    HandleVisualTargetSelectorChanged(refOldValue, m_refVisualTargetSelector);

                    NotifyPropertyChanged("VisualTargetSelector");
                    RaiseVisualTargetSelectorChanged(refOldValue, m_refVisualTargetSelector);
                }
            }
        }

        /// <summary>
        /// Event fired when VisualTargetSelector is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<LocalVisualTargetSelectorNodeVM> VisualTargetSelectorChanged;

        protected void RaiseVisualTargetSelectorChanged(LocalVisualTargetSelectorNodeVM refOldValue, LocalVisualTargetSelectorNodeVM refNewValue)
        {
            if (VisualTargetSelectorChanged != null)
            {
                VisualTargetSelectorChanged(this, new IFWPropertyChangedEventArgs<LocalVisualTargetSelectorNodeVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ExternalAssetTargetSelector Property

        protected LocalExternalAssetTargetSelectorNodeVM m_refExternalAssetTargetSelector;

        /// <summary>
        /// Gets or sets the external asset target selector
        /// </summary>
        public LocalExternalAssetTargetSelectorNodeVM ExternalAssetTargetSelector
        {
            get
            {
                return m_refExternalAssetTargetSelector;
            }
            set
            {
                LocalExternalAssetTargetSelectorNodeVM refOldValue = m_refExternalAssetTargetSelector;
                if (m_refExternalAssetTargetSelector != value)
                {
                    m_refExternalAssetTargetSelector = value;

                    HandleExternalAssetTargetSelectorChanged(refOldValue, m_refExternalAssetTargetSelector);

                    NotifyPropertyChanged("ExternalAssetTargetSelector");
                    RaiseExternalAssetTargetSelectorChanged(refOldValue, m_refExternalAssetTargetSelector);
                }
            }
        }

        /// <summary>
        /// Event fired when ExternalAssetTargetSelector is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<LocalExternalAssetTargetSelectorNodeVM> ExternalAssetTargetSelectorChanged;

        protected void RaiseExternalAssetTargetSelectorChanged(LocalExternalAssetTargetSelectorNodeVM refOldValue, LocalExternalAssetTargetSelectorNodeVM refNewValue)
        {
            if (ExternalAssetTargetSelectorChanged != null)
            {
                ExternalAssetTargetSelectorChanged(this, new IFWPropertyChangedEventArgs<LocalExternalAssetTargetSelectorNodeVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        /// <summary>
        /// Each guard is raised only around one assignment, so the handler or hook it names skips
        /// the change that assignment triggers.
        /// </summary>
        protected bool m_bIgnoreInvokeServiceActionTargetChanges;
        protected bool m_bIgnoreLocalVisualTargetSelectorChanges;
        protected bool m_bIgnoreLocalExternalAssetSelectorChanges;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">Reference to the SDK ServicesLocator (must not be null)</param>
        public LocalActionSelectorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Runs when the visual selector's selected item changes. A non-null pick, unless
        /// suppressed, becomes the new invoke target; when the pick is cleared and the old item was
        /// the current target, the target is cleared too, so an unrelated target is left alone.
        /// </summary>
        protected void OnLocalVisualTargetSelectorSelectedItemChanged(object sender, IFWPropertyChangedEventArgs<AbstractDesignCompositeVM> args)
        {
            if (args.NewValue != null &&
                !m_bIgnoreLocalVisualTargetSelectorChanges)
            {
                // The external asset selector is cleared before the target is written; its handler
                // may then null the target through its else branch, so writing afterwards keeps
                // the new value.
                m_bIgnoreLocalExternalAssetSelectorChanges = true;
                ExternalAssetTargetSelector.SelectedItem = null;
                m_bIgnoreLocalExternalAssetSelectorChanges = false;

                // Suppressing the target hook stops UpdateCompositeSelectorsSelections from
                // pushing the target back into the selectors that produced it; the base hook still
                // runs. A pick that is not a DesignLocalCompositeVM gives a null target.
                m_bIgnoreInvokeServiceActionTargetChanges = true;
                InvokeServiceActionTarget = args.NewValue as DesignLocalCompositeVM;
                m_bIgnoreInvokeServiceActionTargetChanges = false;
            }
            else if (args.OldValue == InvokeServiceActionTarget)
            {
                m_bIgnoreInvokeServiceActionTargetChanges = true;
                InvokeServiceActionTarget = null;
                m_bIgnoreInvokeServiceActionTargetChanges = false;
            }
        }

        /// <summary>
        /// Mirror of the visual handler with the two selectors swapped; the new target is read from
        /// the external selector's current item rather than from args.
        /// </summary>
        protected void OnLocalExternalAssetSelectorSelectedItemChanged(object sender, IFWPropertyChangedEventArgs<AbstractDesignCompositeVM> args)
        {
            if (args.NewValue != null &&
                !m_bIgnoreLocalExternalAssetSelectorChanges)
            {
                m_bIgnoreLocalVisualTargetSelectorChanges = true;
                VisualTargetSelector.SelectedItem = null;
                m_bIgnoreLocalVisualTargetSelectorChanges = false;

                m_bIgnoreInvokeServiceActionTargetChanges = true;
                InvokeServiceActionTarget = ExternalAssetTargetSelector.SelectedItem as DesignLocalCompositeVM;
                m_bIgnoreInvokeServiceActionTargetChanges = false;
            }
            else if (args.OldValue == InvokeServiceActionTarget)
            {
                m_bIgnoreInvokeServiceActionTargetChanges = true;
                InvokeServiceActionTarget = null;
                m_bIgnoreInvokeServiceActionTargetChanges = false;
            }
        }

        #region Methods

        /// <summary>
        /// Selector syncing is skipped only while a selector handler is writing the target; the
        /// base logic runs either way, after the sync.
        /// </summary>
        protected override void HandleInvokeServiceActionTargetChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            if (!m_bIgnoreInvokeServiceActionTargetChanges)
            {
                UpdateCompositeSelectorsSelections();
            }

            base.HandleInvokeServiceActionTargetChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Moves the selected-item handler and the tagged reference from the old selector to the
        /// new one; either side may be null, so setting null only detaches. The tag removed matches
        /// the tag added.
        /// </summary>
        protected virtual void HandleVisualTargetSelectorChanged(LocalVisualTargetSelectorNodeVM refOldValue, LocalVisualTargetSelectorNodeVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.SelectedItemChanged -= OnLocalVisualTargetSelectorSelectedItemChanged;
                refOldValue.RemoveReference("LAS_VTS");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("LAS_VTS");
                refNewValue.SelectedItemChanged += OnLocalVisualTargetSelectorSelectedItemChanged;
            }
        }

        protected virtual void HandleExternalAssetTargetSelectorChanged(LocalExternalAssetTargetSelectorNodeVM refOldValue, LocalExternalAssetTargetSelectorNodeVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.SelectedItemChanged -= OnLocalExternalAssetSelectorSelectedItemChanged;
                refOldValue.RemoveReference("LAS_EATS");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("LAS_EATS");
                refNewValue.SelectedItemChanged += OnLocalExternalAssetSelectorSelectedItemChanged;
            }
        }

        /// <summary>
        /// Rebuilds the whole actions tree. Both selectors are set to null first, which detaches
        /// handlers and drops references on the old ones before new ones are made.
        /// </summary>
        protected override void UpdateActionsStructure()
        {
            NoSelectionNode = null;

            VisualTargetSelector = null;
            ExternalAssetTargetSelector = null;

            Columns.Clear();
            m_refGlobalActionDefinitionToNodes.Clear();

            // The tree is built only when all three services are present; otherwise Columns stays
            // empty, yet the selection update at the end still runs.
            if ((ServicesLocator != null) &&
                ServicesLocator.HasService<IInteractivityService>() &&
                ServicesLocator.HasService<IPresentationService>() &&
                ServicesLocator.HasService<IAttachmentDesignLibrary>())
            {
                IInteractivityService refInteractivityService = ServicesLocator.Resolve<IInteractivityService>();
                IAttachmentDesignLibrary refAttachmentDesignLibrary = ServicesLocator.Resolve<IAttachmentDesignLibrary>();
                IPresentationService refPresentationService = ServicesLocator.Resolve<IPresentationService>();

                IFWObservableCollection<TreeNodeVM> actionsTree = new IFWObservableCollection<TreeNodeVM>();

                Dictionary<string, ActionPathNodeVM> categoriesNodes = new Dictionary<string, ActionPathNodeVM>();

                // Fixed top entries: the no-selection node and two default categories. Registering
                // them in categoriesNodes means actions whose Category matches those names are
                // filed under them instead of getting duplicate nodes.
                NoSelectionNode = new NoSelectionNodeVM();
                actionsTree.Add(NoSelectionNode);

                ActionPathNodeVM refNavigationCategoryNode = new ActionPathNodeVM("Scene-to-Scene Navigation", "NavigationActionIcon", c_strActionsColumnTitle);
                actionsTree.Add(refNavigationCategoryNode);
                categoriesNodes["Scene-to-Scene Navigation"] = refNavigationCategoryNode;

                ActionPathNodeVM overallCategory = new ActionPathNodeVM("Overall Experience", "GeneralActionIcon", c_strActionsColumnTitle);
                actionsTree.Add(overallCategory);
                categoriesNodes["Overall Experience"] = overallCategory;

                // Without a design composite the tree holds only those three entries and neither
                // target selector is created.
                if (DesignComposite != null)
                {
                    foreach (DesignActionDefinitionVM refActionDefinition in refInteractivityService.GetAvailableActions(DesignComposite, true, false))
                    {
                        List<TreeNodeVM> nodesInPath = new List<TreeNodeVM>();

                        // nodesInPath is filled below with the category node, if any, then the
                        // action node; UpdateActionSelection later uses it to select a global
                        // action's whole path.
                        m_refGlobalActionDefinitionToNodes[refActionDefinition as DesignGlobalActionDefinitionVM] = nodesInPath;

                        IFWObservableCollection<TreeNodeVM> refParentCollection = actionsTree;

                        // Example: categories Media, Media, blank. The first creates a Media node,
                        // the second reuses it, and the blank one puts its action directly at the
                        // root with a one-node path.
                        if (!string.IsNullOrWhiteSpace(refActionDefinition.Category))
                        {
                            if (!categoriesNodes.ContainsKey(refActionDefinition.Category))
                            {
                                ActionPathNodeVM newCategory =
                                    new ActionPathNodeVM(refActionDefinition.Category,
                                                         refAttachmentDesignLibrary.GetActionCategoryIcon(refActionDefinition.Category),
                                                         c_strActionsColumnTitle);

                                // New categories always go at the root, since refParentCollection
                                // is still actionsTree at this point.
                                refParentCollection.Add(newCategory);
                                categoriesNodes[refActionDefinition.Category] = newCategory;
                            }

                            ActionPathNodeVM refActionCategoryNode = categoriesNodes[refActionDefinition.Category];

                            refParentCollection = refActionCategoryNode.ChildrenNodes;

                            nodesInPath.Add(refActionCategoryNode);
                        }

                        GenericActionNodeVM refGenericActionNode = new GenericActionNodeVM(refActionDefinition);

                        nodesInPath.Add(refGenericActionNode);

                        refParentCollection.Add(refGenericActionNode);
                    }


                    // The two selectors come after all actions, external assets first; assigning
                    // them through the properties wires their selection handlers.
                    ExternalAssetTargetSelector = new LocalExternalAssetTargetSelectorNodeVM(ServicesLocator);
                    
                    actionsTree.Add(ExternalAssetTargetSelector);


                    VisualTargetSelector = new LocalVisualTargetSelectorNodeVM(ServicesLocator, DesignComposite.Model,
                                                                          SelectorTreeTypes.eActionsTargetSelectorTree);
                    actionsTree.Add(VisualTargetSelector);
                }

                // Everything goes into one column titled with the targets title, while category
                // nodes carry the actions column title.
                Columns.Add(new NodesListTreeColumnVM(c_strTargetsColumnTitle, actionsTree));
            }

            // Runs even when no tree was built, so the current Action is matched again against the
            // new nodes.
            UpdateActionSelection();
        }

        /// <summary>
        /// Returns true when the base matched the selection, or when the fallback below is taken
        /// for a global action with no invoke target, even if no node path was found; otherwise
        /// false.
        /// </summary>
        protected override bool UpdateActionSelection()
        {
            if (!base.UpdateActionSelection())
            {
                if (Action != null && InvokeServiceActionTarget == null && 
                    Action.Definition is DesignGlobalActionDefinitionVM)
                {
                    // The flag is held while the path nodes are selected, category node first then
                    // action node, and cleared before returning.
                    m_bIgnoreActionSelectionChanges = true;
                    var nodesForDefinition = GetNodesForGlobalActionDefinition(Action.Definition as DesignGlobalActionDefinitionVM);

                    if (nodesForDefinition != null)
                    {
                        foreach (TreeNodeVM node in nodesForDefinition)
                        {
                            node.Select.Execute(null);
                        }
                    }

                    m_bIgnoreActionSelectionChanges = false;
                    return true;
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Pushes InvokeServiceActionTarget into the selectors: a local visual sets the visual
        /// selector's TargetModel to its model, a local external asset becomes the asset selector's
        /// selected item, and any other value, null included, clears the selector it does not
        /// match.
        /// </summary>
        protected void UpdateCompositeSelectorsSelections()
        {
            if (VisualTargetSelector != null)
            {
                if (InvokeServiceActionTarget != null &&
                    InvokeServiceActionTarget is DesignLocalVisualVM)
                {
                    VisualTargetSelector.TargetModel = (InvokeServiceActionTarget as DesignLocalVisualVM).Model;
                }
                else
                {
                    VisualTargetSelector.TargetModel = null;
                }
            }

            if(ExternalAssetTargetSelector != null)
            {
                if (InvokeServiceActionTarget != null &&
                    InvokeServiceActionTarget is DesignLocalExternalAssetVM)
                {
                    ExternalAssetTargetSelector.SelectedItem = InvokeServiceActionTarget as DesignLocalExternalAssetVM;
                }
                else
                {
                    ExternalAssetTargetSelector.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Called when disposing
        /// </summary>
        public override void Dispose()
        {
            // Setting both selectors to null runs the change hooks, detaching handlers and
            // releasing references before base disposal.
            VisualTargetSelector = null;
            ExternalAssetTargetSelector = null;

            base.Dispose();
        }
        #endregion
    }
}
