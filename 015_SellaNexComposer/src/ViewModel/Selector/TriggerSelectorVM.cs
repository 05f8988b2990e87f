/*
 * Shows the triggers offered by a design composite's definition as a tree of category nodes and
 * trigger nodes, and keeps the selected nodes in step with the composite's current trigger.
 * Setting DesignComposite moves listeners to the new definition, clears Trigger and rebuilds the
 * tree. Later definition replacement, initialization or trigger-collection events rebuild the tree
 * again. Picking a trigger node runs OnTriggerSelected, which changes or adds the trigger on the
 * composite inside an undo action. Setting Trigger reselects the matching nodes. Two flags stop
 * these paths from re-entering each other: one while the selector assigns Trigger itself, one
 * while it selects nodes programmatically.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.ViewModel.TreeStructure;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace SellaNex.Composer.ViewModel.Selector
{
    public class TriggerSelectorVM : TreeStructureVM
    {
        #region ATTRIBUTES

        public const string c_strCategoriesColumnTitle = "Trigger category";
        public const string c_strTriggersColumnTitle = "Trigger";
        /// <summary>
        /// Used as the editor column title when the trigger definition has an empty argument list.
        /// The next constant is used otherwise.
        /// </summary>
        public const string c_strNoArgumentEditorColumnTitle = "Description";
        public const string c_strArgumentEditorColumnTitle = "Parameter(s)";
        #endregion

        #region CONSTRUCTORS
        public TriggerSelectorVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;

            AddTreeEventHandler(TriggerSelectedEventArgs.Event, new IFWTreeEventHandler<TriggerSelectedEventArgs>(OnTriggerSelected));
        }
        #endregion
        
        #region PROPERTIES

        public IIFWServicesLocator ServicesLocator { get; protected set; }

        protected DesignLocalCompositeVM m_refDesignComposite;
        /// <summary>
        /// The setter first rewires listeners, clears Trigger and rebuilds the tree through
        /// HandleDesignCompositeChanged, then notifies. DesignCompositeChanged subscribers
        /// therefore already see the rebuilt tree.
        /// </summary>
        public DesignLocalCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            set
            {
                DesignLocalCompositeVM refOldValue = m_refDesignComposite;
                if (m_refDesignComposite != value)
                {
                    m_refDesignComposite = value;

                    HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);

                    NotifyPropertyChanged("DesignComposite");

                    RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;
        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (DesignCompositeChanged != null)
                DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
        }

        protected DesignTriggerVM m_refTrigger;
        /// <summary>
        /// HandleTriggerChanged runs before the notifications, so node selection (and, in
        /// subclasses, the editor column) is updated before listeners react.
        /// </summary>
        public DesignTriggerVM Trigger
        {
            get { return m_refTrigger; }
            set
            {
                DesignTriggerVM refOldValue = m_refTrigger;
                if (m_refTrigger != value)
                {
                    m_refTrigger = value;

                    HandleTriggerChanged(refOldValue, m_refTrigger);

                    // The constant's value is "Trigger", the same as this property's name, so this
                    // raises the change notification for Trigger.
                    NotifyPropertyChanged(c_strTriggersColumnTitle);

                    RaiseTriggerChanged(refOldValue, m_refTrigger);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignTriggerVM> TriggerChanged;
        protected void RaiseTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (TriggerChanged != null)
                TriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// True while OnTriggerSelected replaces or adds the trigger. Listeners can use it to tell
        /// selector-driven trigger changes apart from other ones.
        /// </summary>
        protected bool m_refIsTriggerChanging;
        public bool IsTriggerChanging
        {
            get { return m_refIsTriggerChanging; }
            set
            {
                bool refOldValue = m_refIsTriggerChanging;
                if (m_refIsTriggerChanging != value)
                {
                    m_refIsTriggerChanging = value;

                    HandleIsTriggerChangingChanged(refOldValue, m_refIsTriggerChanging);

                    NotifyPropertyChanged("IsTriggerChanging");

                    RaiseIsTriggerChangingChanged(refOldValue, m_refIsTriggerChanging);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsTriggerChangingChanged;
        protected void RaiseIsTriggerChangingChanged(bool refOldValue, bool refNewValue)
        {
            if (IsTriggerChangingChanged != null)
                IsTriggerChangingChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// While true, UpdateTriggerSelection returns at once. It is set around the selector's own
        /// Trigger assignments, where the clicked node is already selected.
        /// </summary>
        protected bool m_bIgnoreTriggerChanges;
        /// <summary>
        /// While true, OnTriggerSelected ignores tree selection events. It is set while nodes are
        /// selected or cleared in code, so that doing so does not replace the trigger.
        /// </summary>
        protected bool m_bIgnoreTriggerSelectionChanges;
        
        /// <summary>
        /// Maps each trigger definition to the nodes that must be selected to show it: its category
        /// path node if it has one, then its trigger node. The map is rebuilt with the tree.
        /// </summary>
        protected Dictionary<DesignTriggerDefinitionVM, List<TreeNodeVM>> m_mapDesignTriggerDefinitionsToNodes = new Dictionary<DesignTriggerDefinitionVM, List<TreeNodeVM>>();
        #endregion

        #region METHODS

        /// <summary>
        /// Moves the initialization and trigger-collection listeners from the old definition to the
        /// new one. It then rebuilds the tree without auto-selecting a trigger.
        /// </summary>
        protected void OnCompositeDefinitionChanged(object sender, IFWPropertyChangedEventArgs<DesignCompositeDefinitionVM> args)
        {
            if (args.OldValue != null)
            {
                args.OldValue.IsInitializedChanged -= OnIsInitializedChanged;
                args.OldValue.Triggers.CollectionChanged -= OnAvailableTriggersCollectionChanged;
            }
            if (args.NewValue != null)
            {
                args.NewValue.Triggers.CollectionChanged += OnAvailableTriggersCollectionChanged;
                args.NewValue.IsInitializedChanged += OnIsInitializedChanged;
            }

            UpdateTriggersStructure(false);
        }
        protected void OnIsInitializedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateTriggersStructure(false);
        }
        protected void OnAvailableTriggersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateTriggersStructure(false);
        }

        /// <summary>
        /// This runs when the user picks a trigger node in the tree, and it requires
        /// DesignComposite to be set.
        /// </summary>
        protected void OnTriggerSelected(IFWTreeViewModel refSource, TriggerSelectedEventArgs refArgs)
        {
            if (m_bIgnoreTriggerSelectionChanges)
                return;
            
            DesignTriggerDefinitionVM refNewTriggerDefinition = refArgs.TriggerDefinition;

            // Recording starts and stops here only if no action is already being recorded. A pick
            // made during an outer recorded action joins that action instead of ending it.
            bool bIsRecordingAction = UndoHelper.IsRecordingAction(this.ServicesLocator);
            if (!bIsRecordingAction)
                UndoHelper.TryStartActionRecording(this.ServicesLocator, "A new trigger");

            // An existing trigger is replaced through ChangeTrigger; otherwise a new one is added.
            // In both branches the flags make the Trigger setter skip reselection.
            if (Trigger != null)
            {
                m_bIgnoreTriggerChanges = true;
                IsTriggerChanging = true;

                Trigger = DesignComposite.ChangeTrigger(Trigger, refNewTriggerDefinition);

                IsTriggerChanging = false;
                m_bIgnoreTriggerChanges = false;
            }
            else
            {
                m_bIgnoreTriggerChanges = true;
                IsTriggerChanging = true;

                Trigger = DesignComposite.AddTrigger(refNewTriggerDefinition);

                IsTriggerChanging = false;
                m_bIgnoreTriggerChanges = false;
            }

            if (!bIsRecordingAction)
                UndoHelper.TryStopActionRecording(this.ServicesLocator);
        }
        /// <summary>
        /// The old composite loses its listeners and its "TS_DC" reference, and the new one gains
        /// both. Setting Trigger to null afterwards runs the trigger-change path before the tree is
        /// rebuilt.
        /// </summary>
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                if (refOldValue.Definition != null)
                {
                    refOldValue.Definition.IsInitializedChanged -= OnIsInitializedChanged;
                    refOldValue.Definition.Triggers.CollectionChanged -= OnAvailableTriggersCollectionChanged;
                }
                refOldValue.DefinitionChanged -= OnCompositeDefinitionChanged;

                refOldValue.RemoveReference("TS_DC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("TS_DC");

                refNewValue.DefinitionChanged += OnCompositeDefinitionChanged;
                if (refNewValue.Definition != null)
                {
                    refNewValue.Definition.Triggers.CollectionChanged += OnAvailableTriggersCollectionChanged;
                    refNewValue.Definition.IsInitializedChanged += OnIsInitializedChanged;
                }
            }

            Trigger = null;

            UpdateTriggersStructure(false);
        }
        protected virtual void HandleTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            UpdateTriggerSelection();
        }
        protected virtual void HandleIsTriggerChangingChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Clears the columns and the node map. The tree is rebuilt only when the design library
        /// service is registered and the composite's definition exists and is initialized;
        /// otherwise Columns stays empty. Definitions are walked in order, and the first definition
        /// of each non-blank category creates that category's path node using its own Icon.
        /// Example: A and B in "Mouse" and C with no category give root nodes [Mouse{A,B}, C], with
        /// A→[Mouse, A], B→[Mouse, B] and C→[C].
        /// </summary>
        protected void UpdateTriggersStructure(bool bSelectFirstTrigger = true)
        {
            Columns.Clear();

            m_mapDesignTriggerDefinitionsToNodes.Clear();

            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IAttachmentDesignLibrary>() && DesignComposite != null && DesignComposite.Definition != null && DesignComposite.Definition.IsInitialized)
            {
                IAttachmentDesignLibrary refDesignLibraryService = this.ServicesLocator.Resolve<IAttachmentDesignLibrary>();

                IFWObservableCollection<TreeNodeVM> tTriggerNodes = new IFWObservableCollection<TreeNodeVM>();

                Dictionary<string, TriggerPathNodeVM> mapCategoryPathNodes = new Dictionary<string, TriggerPathNodeVM>();

                if (DesignComposite != null && DesignComposite.Definition != null)
                {
                    List<DesignTriggerDefinitionVM> lTriggerDefinitions = DesignComposite.Definition.Triggers.ToList();
                    foreach (DesignTriggerDefinitionVM refTriggerDefinition in lTriggerDefinitions)
                    {
                        List<TreeNodeVM> lDrivenNodes = new List<TreeNodeVM>();
                        m_mapDesignTriggerDefinitionsToNodes[refTriggerDefinition] = lDrivenNodes;

                        IFWObservableCollection<TreeNodeVM> tDestinationNodes = tTriggerNodes;

                        if (!string.IsNullOrWhiteSpace(refTriggerDefinition.Category))
                        {
                            if (!mapCategoryPathNodes.ContainsKey(refTriggerDefinition.Category))
                            {
                                string strCategoryIcon = refTriggerDefinition.Icon;
                                TriggerPathNodeVM refNewPathNode = new TriggerPathNodeVM(refTriggerDefinition.Category, strCategoryIcon, c_strTriggersColumnTitle);
                                tDestinationNodes.Add(refNewPathNode);
                                mapCategoryPathNodes[refTriggerDefinition.Category] = refNewPathNode;
                            }
                            TriggerPathNodeVM refCategoryPathNode = mapCategoryPathNodes[refTriggerDefinition.Category];
                            tDestinationNodes = refCategoryPathNode.ChildrenNodes;

                            lDrivenNodes.Add(refCategoryPathNode);
                        }

                        TriggerNodeVM refTriggerNode = new TriggerNodeVM(refTriggerDefinition)
                        {
                            TriggerIcon = refDesignLibraryService.GetTriggerCategoryIcon(refTriggerDefinition.Category)
                        };
                        lDrivenNodes.Add(refTriggerNode);
                        tDestinationNodes.Add(refTriggerNode);
                    }
                }

                Columns.Add(new NodesListTreeColumnVM(c_strCategoriesColumnTitle, tTriggerNodes));

                // Auto-selection happens only when there is exactly one root node and no current
                // trigger. That single root node may be a category path node.
                if (bSelectFirstTrigger && tTriggerNodes.Count() == 1 && Trigger == null)
                    tTriggerNodes.First().Select.Execute(null);
            }

            // This runs even when no tree was built, so the selection state matches the current
            // Trigger.
            UpdateTriggerSelection();
        }
        /// <summary>
        /// Does nothing when there is no services locator, when the selector is assigning Trigger
        /// itself, or when there is no composite.
        /// </summary>
        protected void UpdateTriggerSelection()
        {
            if (this.ServicesLocator == null || m_bIgnoreTriggerChanges || DesignComposite == null)
                return;

            if (Trigger != null)
            {
                m_bIgnoreTriggerSelectionChanges = true;
                // The first column's selection is cleared first. If the trigger's definition is
                // not in the map, the tree is left with nothing selected.
                if (Columns != null && Columns.Count > 0 && Columns[0] is NodesListTreeColumnVM)
                    (Columns[0] as NodesListTreeColumnVM).SelectedTreeNode = null;

                List<TreeNodeVM> lDrivenNodes = GetNodesForTriggerDefinition(Trigger.Definition);
                if (lDrivenNodes != null)
                {
                    // Auto-selection of a column's first item is turned off so that selecting the
                    // category node does not pick a different child. The driven nodes are then
                    // selected in map order: category first, then trigger.
                    AutoSelectFirstNodesColumnItem = false;
                    foreach (TreeNodeVM refNode in lDrivenNodes)
                        refNode.Select.Execute(null);
                    AutoSelectFirstNodesColumnItem = true;
                }
                m_bIgnoreTriggerSelectionChanges = false;
            }
            else
            {
                if (Columns.Count() != 0 && Columns[0] is NodesListTreeColumnVM)
                {
                    m_bIgnoreTriggerSelectionChanges = true;
                    (Columns[0] as NodesListTreeColumnVM).SelectedTreeNode = null;
                    m_bIgnoreTriggerSelectionChanges = false;
                }
            }
        }

        /// <summary>
        /// A null editor, or one that does not implement ITriggerEditor, throws. A valid editor is
        /// initialized with the current composite and trigger.
        /// </summary>
        protected override void InitializeEditorTreeColumn(EditorTreeColumnVM refColumn)
        {
            base.InitializeEditorTreeColumn(refColumn);
            
            if (refColumn.Editor != null)
            {
                if (refColumn.Editor is ITriggerEditor)
                {
                    (refColumn.Editor as ITriggerEditor).Initialize(DesignComposite, Trigger); ;
                    if (Trigger.Definition != null)
                    {
                        // The title is "Description" only for a non-null, empty argument list. A
                        // null argument list gets the parameters title.
                        if (Trigger.Definition.Arguments != null && Trigger.Definition.Arguments.Count() == 0)
                            refColumn.Title = c_strNoArgumentEditorColumnTitle;
                        else
                            refColumn.Title = c_strArgumentEditorColumnTitle;
                    }
                }
                else throw new Exception(string.Format("Invalid editor for trigger : A trigger editor is awaited !"));
            }
            else throw new Exception(string.Format("Invalid editor for trigger : NULL isn't a valid editor reference !"));
        }

        /// <summary>
        /// Matches definitions with AreTheSame rather than dictionary key lookup, so a different
        /// instance that describes the same definition still finds its nodes. The scan is linear,
        /// returns the first match, and gives null when nothing matches.
        /// </summary>
        protected List<TreeNodeVM> GetNodesForTriggerDefinition(DesignTriggerDefinitionVM refTriggerDefinition)
        {
            foreach (DesignTriggerDefinitionVM refDefinition in m_mapDesignTriggerDefinitionsToNodes.Keys)
            {
                if (refDefinition.AreTheSame(refTriggerDefinition))
                    return m_mapDesignTriggerDefinitionsToNodes[refDefinition];
            }
            return null;
        }
        #endregion

        #region IDISPOSABLE MEMBERS
        public override void Dispose()
        {
            // Clearing DesignComposite below unsubscribes from the definition, releases the
            // "TS_DC" reference, clears Trigger and empties the tree before the base class
            // disposes.
            RemoveTreeEventHandler(TriggerSelectedEventArgs.Event, new IFWTreeEventHandler<TriggerSelectedEventArgs>(OnTriggerSelected));

            DesignComposite = null;
            Trigger = null;

            m_mapDesignTriggerDefinitionsToNodes.Clear();

            base.Dispose();
        }
        #endregion
    }
}
