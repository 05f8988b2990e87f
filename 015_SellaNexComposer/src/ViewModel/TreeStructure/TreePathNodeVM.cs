using System;
using System.Linq;

using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Composer.ViewModel.TreeStructure
{
    /// <summary>
    /// Represents a node in the tree navigation structure
    /// 
    /// Children nodes are specified by ChildrenNodes,
    ///      the list of children the UI is aware of
    /// </summary>
    public class TreePathNodeVM : TreeNodeVM , ILabelledNode
    {
        /// <summary>
        /// Text used to describe the node
        /// </summary>
        protected string m_refLabel;
        /// <summary>
        /// Kept in step with PathItemName by HandlePathItemNameChanged, so setting PathItemName
        /// overwrites any label set directly. Setting it directly afterwards keeps the new value
        /// until PathItemName changes again.
        /// </summary>
        public string Label
        {
            get { return m_refLabel; }
            set
            {
                // Check if label actually changed.
                string oldValue = m_refLabel;
                if (m_refLabel != value)
                {
                    // Update and propagate. 
                    m_refLabel = value;
                    this.NotifyPropertyChanged("Label");

                    // Raised after NotifyPropertyChanged, so bindings already see the new label
                    // when LabelChanged handlers run.
                    RaiseLabelChanged(oldValue, m_refLabel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> LabelChanged;
        protected void RaiseLabelChanged(string refOldValue, string refNewValue) { if (LabelChanged != null) { LabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue)); } }
        /// <summary>
        /// Name of the TreePath item
        /// </summary>
        protected string m_refPathItemName;
        public string PathItemName
        {
            get { return m_refPathItemName; }
            set
            {
                // Check if name actually changed.
                string oldValue = m_refPathItemName;
                if (m_refPathItemName != value)
                {
                    // Update and propagate. 
                    m_refPathItemName = value;
                    // Runs before the PathItemName notification, so Label is already updated (and
                    // its own events raised) by the time PathItemName listeners are told.
                    HandlePathItemNameChanged(oldValue, m_refPathItemName);
                    this.NotifyPropertyChanged("PathItemName");

                    RaisePathItemNameChanged(oldValue, m_refPathItemName);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> PathItemNameChanged;
        protected void RaisePathItemNameChanged(string refOldValue, string refNewValue) { if (PathItemNameChanged != null) { PathItemNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue)); } }
        /// <summary>
        /// Icon of the TreePath item
        /// </summary>
        protected string m_refPathItemIcon;
        public string PathItemIcon
        {
            get { return m_refPathItemIcon; }
            set
            {
                // Check if icon actually changed.
                string oldValue = m_refPathItemIcon;
                if (m_refPathItemIcon != value)
                {
                    // Update and propagate. 
                    m_refPathItemIcon = value;
                    HandlePathItemIconChanged(oldValue, m_refPathItemIcon);
                    this.NotifyPropertyChanged("PathItemIcon");

                    RaisePathItemIconChanged(oldValue, m_refPathItemIcon);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> PathItemIconChanged;
        protected void RaisePathItemIconChanged(string refOldValue, string refNewValue) { if (PathItemIconChanged != null) { PathItemIconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue)); } }
        /// <summary>
        /// Title of the column of the TreePath item
        /// </summary>
        protected string m_refColumnTitle;
        /// <summary>
        /// Unlike the other properties, this has no ColumnTitleChanged event; only
        /// NotifyPropertyChanged reports a change.
        /// </summary>
        public string ColumnTitle
        {
            get { return m_refColumnTitle; }
            set
            {
                // Check if title actually changed.
                if (m_refColumnTitle != value)
                {
                    // Update and propagate. 
                    m_refColumnTitle = value;
                    this.NotifyPropertyChanged("ColumnTitle");
                }
            }
        }
        /// <summary>
        /// Children Nodes of the TreePath item
        /// </summary>
        protected IFWObservableCollection<TreeNodeVM> m_refChildrenNodes;
        /// <summary>
        /// Every node held in this collection carries a "TPN_CN" reference that is added on insert
        /// and removed on removal or replacement. Code that swaps the collection must go through
        /// this setter to keep those counts balanced.
        /// </summary>
        public IFWObservableCollection<TreeNodeVM> ChildrenNodes
        {
            get { return m_refChildrenNodes; }
            set
            {
                // Check if collection actually changed.
                IFWObservableCollection<TreeNodeVM> oldValue = m_refChildrenNodes;
                if (m_refChildrenNodes != value)
                {
                    // Update and propagate. 
                    m_refChildrenNodes = value;
                    // Called before listeners are notified, so the old items have already released
                    // their references and the new ones hold theirs when the change is observed.
                    HandleChildrenNodesChanged(oldValue, m_refChildrenNodes);
                    this.NotifyPropertyChanged("ChildrenNodes");

                    RaiseChildrenNodesChanged(oldValue, m_refChildrenNodes);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<TreeNodeVM>> ChildrenNodesChanged;
        protected void RaiseChildrenNodesChanged(IFWObservableCollection<TreeNodeVM> refOldValue,
                                          IFWObservableCollection<TreeNodeVM> refNewValue) { if (ChildrenNodesChanged != null) { ChildrenNodesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<TreeNodeVM>>(refOldValue, refNewValue)); } }
        /// <summary>
        /// Creates new Instance of TreePathNodeVM.
        /// </summary>
        public TreePathNodeVM(string strPathItemName, string strPathItemIcon, string strColumnTitle = null)
        {
            // The setters run from the constructor, so Label is filled from strPathItemName here
            // and LabelChanged fires if it is not null.
            PathItemName = strPathItemName;
            PathItemIcon = strPathItemIcon;
            ColumnTitle = strColumnTitle;
            // Assigned through the setter so that item handlers are attached; after this,
            // ChildrenNodes is only null once Dispose has run.
            ChildrenNodes = new IFWObservableCollection<TreeNodeVM>();
        }
        /// <summary>
        /// Event handler called when an element of ChildrenNodes is removed.
        /// </summary>
        protected void OnChildrenNodesItemRemoved(object sender, Events.IFWGenericEventArgs<Object> e)
        {
            (e.Param as TreeNodeVM).RemoveReference("TPN_CN");
        }
        /// <summary>
        /// Event handler called when an element of ChildrenNodes is added.
        /// </summary>
        protected void OnChildrenNodesItemAdded(object sender, Events.IFWGenericEventArgs<Object> e)
        {
            (e.Param as TreeNodeVM).AddReference("TPN_CN");
        }
        /// <summary>
        /// Handles attached event handlers to ChildrenNodes.
        /// </summary>
        protected virtual void HandleChildrenNodesChanged(IFWObservableCollection<TreeNodeVM> refOldValue,
                                                          IFWObservableCollection<TreeNodeVM> refNewValue)
        {
            // If old ChildrenNodes exists, raise the reverse action on its elements
            if (refOldValue != null)
            {
                // Releases the reference each old child took, so a child moved to another node or
                // dropped is not still counted as held here.
                foreach (var treeNodeVM in refOldValue)
                {
                    treeNodeVM.RemoveReference("TPN_CN");
                }
                // detach events from old ChildrenNodes
                refOldValue.ItemRemoved -= OnChildrenNodesItemRemoved;
                // Detached so that later edits to a collection this node no longer owns do not
                // touch reference counts.
                refOldValue.ItemAdded -= OnChildrenNodesItemAdded;
            }
            // If new ChildrenNodes exists, raise the corresponding action on its elements and attach events
            if (refNewValue != null)
            {
                // attach events to new ChildrenNodes
                refNewValue.ItemRemoved += OnChildrenNodesItemRemoved;
                // Handlers are attached before existing items are counted; each item present at
                // assignment gets exactly one AddReference.
                refNewValue.ItemAdded += OnChildrenNodesItemAdded;
                foreach (var treeNodeVM in refNewValue)
                {
                    treeNodeVM.AddReference("TPN_CN");
                }
            }
        }
        /// <summary>
        /// Handles attached event handlers to PathItemName, change Label value according to PathItemName.
        /// </summary>
        protected virtual void HandlePathItemNameChanged(string refOldValue, string refNewValue)
        {
            // Uses the property, not refNewValue; both hold the same value here because the field
            // is set before this call.
            Label = PathItemName;
        }
        /// <summary>
        /// Handles attached event handlers to PathItemIcon.
        /// </summary>
        protected virtual void HandlePathItemIconChanged(string refOldValue, string refNewValue)
        {
        }
        /// <summary>
        /// Only selection (true) asks the view to show a column; deselection raises nothing from
        /// this class.
        /// </summary>
        protected override void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsSelectedChanged(refOldValue, refNewValue);
            if (refNewValue == true)
            {
                // ColumnTitle may be null when the constructor was given none.
                RaiseDisplayChildrenNodesRequested(ColumnTitle, ChildrenNodes);
            }
        }

        public override void Dispose()
        {
            // Clearing first fires ItemRemoved for each child and drops its "TPN_CN" reference.
            // Setting the property to null then only detaches handlers, because the collection is
            // already empty. Swapping these two lines would make the children lose their reference
            // inside HandleChildrenNodesChanged instead. Calling Dispose a second time would
            // throw, because ChildrenNodes is null by then.
            ChildrenNodes.Clear();
            ChildrenNodes = null;
            base.Dispose();
        }
    }
}
