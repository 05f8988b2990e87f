/*
 * Manages a row of tree columns in which each column shows either a list of child nodes or an
 * editor, and opening something from one column replaces every column to its right. The
 * constructor routes tree events raised by columns to handlers here. Those handlers find the
 * source column's index in Columns and insert a new nodes-list or editor column just after it,
 * dropping the columns that followed. Columns is the only source of truth: replacing it, or adding
 * or removing an item, reapplies the TrS_C reference and calls UpdateColumnPositions. That method
 * rebuilds FirstColumn, RemainingColumns and each column's position and count. Subclasses
 * customise new columns through the Initialize hooks and can turn off automatic selection of a new
 * list's first node.
 */
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.SystemCore;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Composer.ViewModel.TreeStructure
{
    public abstract class TreeStructureVM : IFWTreeViewModel
    {
        #region Properties

        /// <summary>
        /// Defaults to true, so a new nodes-list column selects its first node unless a subclass
        /// turns this off through the protected setter.
        /// </summary>
        protected bool m_refAutoSelectFirstNodesColumnItem = true;

        public bool AutoSelectFirstNodesColumnItem
        {
            get { return m_refAutoSelectFirstNodesColumnItem; }
            protected set
            {
                if (m_refAutoSelectFirstNodesColumnItem != value)
                {
                    m_refAutoSelectFirstNodesColumnItem = value;
                    NotifyPropertyChanged("AutoSelectFirstNodesColumnItem");
                }
            }
        }

        /// <summary>
        /// Backing store for Columns, the ordered list that FirstColumn and RemainingColumns are
        /// derived from; replace it through the Columns setter so event handlers and TrS_C
        /// references move with it.
        /// </summary>
        protected IFWObservableCollection<TreeColumnVM> m_refColumns;
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<TreeColumnVM> Columns
        {
            get { return m_refColumns; }
            set
            {
                // The old value is captured before assignment so HandleColumnsChanged can unhook
                // it. That handler runs before ColumnsChanged and PropertyChanged, so listeners
                // already see the rebuilt FirstColumn and RemainingColumns. Assigning the same
                // instance does nothing.
                IFWObservableCollection<TreeColumnVM> refOldValue = m_refColumns;
                if (m_refColumns != value)
                {
                    m_refColumns = value;
                    HandleColumnsChanged(refOldValue, m_refColumns);
                    RaiseColumnsChanged(refOldValue, m_refColumns);
                    NotifyPropertyChanged("Columns");
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<TreeColumnVM>> ColumnsChanged;

        protected void RaiseColumnsChanged(IFWObservableCollection<TreeColumnVM> refOldValue, IFWObservableCollection<TreeColumnVM> refNewValue)
        {
            // ColumnsChanged is raised with the old and new collections, and only when a handler
            // is attached.
            if (ColumnsChanged != null)
            {
                IFWPropertyChangedEventArgs<IFWObservableCollection<TreeColumnVM>>
                    refEventArgs = new IFWPropertyChangedEventArgs<IFWObservableCollection<TreeColumnVM>>(refOldValue, refNewValue);
                ColumnsChanged(this, refEventArgs);
            }
        }

        /// <summary>
        /// Derived by UpdateColumnPositions as Columns[0], or null when Columns is empty or null.
        /// </summary>
        protected TreeColumnVM m_refFirstColumn;
        public TreeColumnVM FirstColumn
        {
            get { return m_refFirstColumn; }
            set
            {
                TreeColumnVM refOldValue = m_refFirstColumn;
                if (m_refFirstColumn != value)
                {
                    m_refFirstColumn = value;
                    HandleFirstColumnChanged(refOldValue, m_refFirstColumn);
                    RaiseFirstColumnChanged(refOldValue, m_refFirstColumn);
                    NotifyPropertyChanged("FirstColumn");
                }
            }
        }

        public event IFWPropertyChangedEventHandler<TreeColumnVM> FirstColumnChanged;

        protected void RaiseFirstColumnChanged(TreeColumnVM refOldValue, TreeColumnVM refNewValue)
        {
            if (FirstColumnChanged != null)
            {
                IFWPropertyChangedEventArgs<TreeColumnVM>
                    refEventArgs = new IFWPropertyChangedEventArgs<TreeColumnVM>(refOldValue, refNewValue);
                FirstColumnChanged(this, refEventArgs);
            }
        }

        /// <summary>
        /// Holds Columns without its first item and is refilled by UpdateColumnPositions; it must
        /// be non-null before that method runs, since it calls Clear on it.
        /// </summary>
        protected IFWObservableCollection<TreeColumnVM> m_refRemainingColumns;
        public IFWObservableCollection<TreeColumnVM> RemainingColumns
        {
            get { return m_refRemainingColumns; }
            set
            {
                IFWObservableCollection<TreeColumnVM> refOldValue = m_refRemainingColumns;
                if (m_refRemainingColumns != value)
                {
                    m_refRemainingColumns = value;
                    HandleRemainingColumnsChanged(refOldValue, m_refRemainingColumns);
                    RaiseRemainingColumnsChanged(refOldValue, m_refRemainingColumns);
                    NotifyPropertyChanged("RemainingColumns");
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<TreeColumnVM>> RemainingColumnsChanged;

        protected void RaiseRemainingColumnsChanged(IFWObservableCollection<TreeColumnVM> refOldValue, IFWObservableCollection<TreeColumnVM> refNewValue)
        {
            if (RemainingColumnsChanged != null)
            {
                IFWPropertyChangedEventArgs<IFWObservableCollection<TreeColumnVM>>
                    refEventArgs = new IFWPropertyChangedEventArgs<IFWObservableCollection<TreeColumnVM>>(refOldValue, refNewValue);
                RemainingColumnsChanged(this, refEventArgs);
            }
        }

        #endregion Properties

        #region Constructors

        public TreeStructureVM()
        {
            // Initializes the properties to their default values
            FirstColumn = null;
            // RemainingColumns is created before Columns because the Columns setter ends in
            // UpdateColumnPositions, which clears RemainingColumns and would fail on null.
            RemainingColumns = new IFWObservableCollection<TreeColumnVM>();
            Columns = new IFWObservableCollection<TreeColumnVM>();

            // Register some tree events
            AddTreeEventHandler(DisplayChildrenNodesRequestedEventArgs.Event, new IFWTreeEventHandler(OnDisplayChildrenNodesRequested));
            // Dispose removes these handlers using new delegates for the same instance methods,
            // which compare equal to the ones registered here.
            AddTreeEventHandler(DisplayEditorRequestedEventArgs.Event, new IFWTreeEventHandler(OnDisplayEditorRequested));
            AddTreeEventHandler(RemoveFollowingColumnsRequestedEventArgs.Event, new IFWTreeEventHandler(OnRemoveFollowingColumnsRequested));
        }

        #endregion Constructors

        #region Event handling methods

        // This event handler is called when children nodes are requested to be displayed.
        protected virtual void OnDisplayChildrenNodesRequested(IFWTreeViewModel refTreeViewModel, IFWTreeEventArgs refEventArgs)
        {
            // The cast relies on the constructor registering this handler for the
            // DisplayChildrenNodesRequested event.
            DisplayChildrenNodesRequestedEventArgs refTreeEventArgs = (DisplayChildrenNodesRequestedEventArgs)refEventArgs;

            if ((refTreeEventArgs.Source != null) && (refTreeEventArgs.Source is TreeColumnVM))
            {
                TreeColumnVM refCurrentColumn = refTreeEventArgs.Source as TreeColumnVM;
                // The target index is one past the source column. With Columns [A, B, C] and a
                // request from A, index 1 replaces B and C with the new list, giving [A, new]. A
                // source missing from Columns gives IndexOf -1, so index 0 clears every column and
                // the new list becomes the only one.
                DisplayChildrenNodes(Columns.IndexOf(refCurrentColumn) + 1, refTreeEventArgs.ColumnTitle, refTreeEventArgs.ChildrenNodes);
            }
        }

        protected virtual void OnDisplayEditorRequested(IFWTreeViewModel refTreeViewModel, IFWTreeEventArgs refEventArgs)
        {
            DisplayEditorRequestedEventArgs refTreeEventArgs = (DisplayEditorRequestedEventArgs)refEventArgs;

            if ((refTreeEventArgs.Source != null) && (refTreeEventArgs.Source is TreeColumnVM))
            {
                TreeColumnVM refCurrentColumn = refTreeEventArgs.Source as TreeColumnVM;
                // Uses the same index rule as child nodes: the editor column goes right after the
                // source column and every column after it is dropped.
                DisplayEditor(Columns.IndexOf(refCurrentColumn) + 1, refTreeEventArgs.Editor);
            }
        }

        protected void OnRemoveFollowingColumnsRequested(IFWTreeViewModel refTreeViewModel, IFWTreeEventArgs refEventArgs)
        {
            TreeColumnVM refColumn = refEventArgs.Source as TreeColumnVM;
            // Columns after the source are removed, while the source column itself stays.
            RemoveColumnsAfter(refColumn);
        }

        protected virtual void OnColumnItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            IFWTreeViewModel refTreeViewModel = e.Param as IFWTreeViewModel;
            // Releases the TrS_C reference the column got when it joined Columns, then renumbers
            // the columns that remain.
            refTreeViewModel.RemoveReference("TrS_C");

            UpdateColumnPositions();
        }

        protected virtual void OnColumnItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            IFWTreeViewModel refTreeViewModel = e.Param as IFWTreeViewModel;
            // While a column is in Columns it holds a TrS_C reference. The reference is dropped by
            // OnColumnItemRemoved or when the whole collection is replaced.
            refTreeViewModel.AddReference("TrS_C");

            UpdateColumnPositions();
        }

        #endregion Event handling methods

        #region Event handling helper methods

        protected virtual void HandleColumnsChanged(IFWObservableCollection<TreeColumnVM> refOldValue, IFWObservableCollection<TreeColumnVM> refNewValue)
        {
            if (refOldValue != null)
            {
                // Unhooking the old collection keeps its later add and remove events from changing
                // this object's positions.
                refOldValue.ItemAdded -= OnColumnItemAdded;
                refOldValue.ItemRemoved -= OnColumnItemRemoved;
                // Removes internal references to the Columns collection
                foreach (TreeColumnVM refCurrentColumn in refOldValue)
                {
                    refCurrentColumn.RemoveReference("TrS_C");
                }
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnColumnItemAdded;
                refNewValue.ItemRemoved += OnColumnItemRemoved;
                // Adds internal references to the Columns collection
                foreach (TreeColumnVM refCurrentColumn in refNewValue)
                {
                    refCurrentColumn.AddReference("TrS_C");
                }
            }

            // Recomputes derived state even when the new collection is null, which leaves
            // FirstColumn null and RemainingColumns empty.
            UpdateColumnPositions();
        }

        protected virtual void HandleFirstColumnChanged(TreeColumnVM refOldValue, TreeColumnVM refNewValue)
        {
        }

        protected virtual void HandleRemainingColumnsChanged(IFWObservableCollection<TreeColumnVM> refOldValue, IFWObservableCollection<TreeColumnVM> refNewValue)
        {
        }

        // Inserts a new column after the specified column
        protected void InsertColumnAfter(TreeColumnVM refColumn, TreeColumnVM refNewColumn)
        {
            int nSourceColumnIndex = Columns.IndexOf(refColumn);

            // If refColumn is not in Columns, nothing is removed or added. Otherwise everything
            // after it is dropped and the new column appended, so [A, B, C] after A gives [A,
            // new].
            if (nSourceColumnIndex != -1)
            {
                RemoveColumnsAfter(refColumn);
                Columns.Add(refNewColumn);
            }
        }

        // Inserts a new column at the specified index
        protected void InsertColumnAt(int nIndex, TreeColumnVM refNewColumn)
        {
            // Trims from the end until exactly nIndex columns remain, so nIndex is expected to lie
            // between 0 and the current count; 0 clears every column.
            while (Columns.Count() != nIndex)
            {
                Columns.RemoveAt(Columns.Count() - 1);
            }

            Columns.Add(refNewColumn);
        }

        // Removes the columns located after the specified column
        protected void RemoveColumnsAfter(TreeColumnVM refColumn)
        {
            int nSourceColumnIndex = Columns.IndexOf(refColumn);

            if (nSourceColumnIndex != -1)
            {
                // Keeps indexes 0 to the source index. With [A, B, C, D] and refColumn B (index
                // 1), D and then C are removed, leaving [A, B].
                while (Columns.Count() != nSourceColumnIndex + 1)
                {
                    Columns.RemoveAt(Columns.Count() - 1);
                }
            }
        }

        protected virtual void InitializeNodesListTreeColumn(NodesListTreeColumnVM refColumn)
        {
        }

        protected virtual void InitializeEditorTreeColumn(EditorTreeColumnVM refColumn)
        {
        }

        // Updates property columns of every columns regarding thier actual position
        protected void UpdateColumnPositions()
        {
            // Rebuilds from a blank state. Even when the first column is unchanged, FirstColumn
            // goes to null and back, so FirstColumnChanged listeners see two changes.
            FirstColumn = null;
            RemainingColumns.Clear();

            if (Columns != null)
            {
                int nColumnsCount = Columns.Count();

                if (nColumnsCount > 0)
                {
                    for (int nColumnIndex = 0; nColumnIndex < nColumnsCount; ++nColumnIndex)
                    {
                        // Positions are 1-based: three columns get 1, 2 and 3, and each gets
                        // ColumnsCount 3.
                        TreeColumnVM p_refCurrentColumn = Columns[nColumnIndex];

                        // Updates the column position
                        p_refCurrentColumn.Position = nColumnIndex + 1;

                        // Updates the column count
                        p_refCurrentColumn.ColumnsCount = nColumnsCount;

                        // Updates the FirstCol and RolCols
                        if (nColumnIndex == 0)
                        {
                            FirstColumn = p_refCurrentColumn;
                        }
                        else
                        {
                            RemainingColumns.Add(p_refCurrentColumn);
                        }
                    }
                }
            }
        }

        protected virtual void DisplayChildrenNodes(int nColumn, string strColumnTitle, IEnumerable<TreeNodeVM> lstNodes)
        {
            NodesListTreeColumnVM refNodesListColumn = new NodesListTreeColumnVM(strColumnTitle, lstNodes);
            // The hook runs before insertion, so a subclass configures the column before it joins
            // Columns and receives its position.
            InitializeNodesListTreeColumn(refNodesListColumn);
            InsertColumnAt(nColumn, refNodesListColumn);

            // Auto-select first node
            if ((refNodesListColumn.Nodes.Count() > 0) && (AutoSelectFirstNodesColumnItem))
            {
                // Runs after the column is in Columns and invokes the first node's Select command
                // with a null parameter; an empty node list selects nothing.
                refNodesListColumn.Nodes[0].Select.Execute(null);
            }
        }

        protected virtual void DisplayEditor(int nIndex, ICustomEditor refEditor)
        {
            EditorTreeColumnVM refEditorColumn = new EditorTreeColumnVM(refEditor);
            // As with node lists, the subclass hook configures the editor column before
            // InsertColumnAt trims Columns and appends it.
            InitializeEditorTreeColumn(refEditorColumn);
            InsertColumnAt(nIndex, refEditorColumn);
        }

        #endregion Event handling helper methods

        public override void Dispose()
        {
            RemoveTreeEventHandler(DisplayChildrenNodesRequestedEventArgs.Event, new IFWTreeEventHandler(OnDisplayChildrenNodesRequested));
            RemoveTreeEventHandler(DisplayEditorRequestedEventArgs.Event, new IFWTreeEventHandler(OnDisplayEditorRequested));
            RemoveTreeEventHandler(RemoveFollowingColumnsRequestedEventArgs.Event, new IFWTreeEventHandler(OnRemoveFollowingColumnsRequested));

            // The collection is emptied first. Setting Columns to null then unhooks its events
            // through HandleColumnsChanged and resets FirstColumn and RemainingColumns before the
            // base class disposes.
            Columns.Clear();
            Columns = null;

            base.Dispose();
        }
    }
}
