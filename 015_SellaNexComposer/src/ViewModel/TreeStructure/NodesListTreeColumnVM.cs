/*
 * Holds one column's list of tree nodes and keeps a single selected node among them. The
 * constructor registers a handler for SelectionRequested tree events, and each request makes its
 * candidate the SelectedTreeNode. A node holds a reference tagged "NLTC_NI" while it is in the
 * current Nodes collection. The reference is taken when the collection is assigned or the item is
 * added. It is released when the item is removed, the collection is replaced or the column is
 * disposed.
 */
using System.Collections.Generic;

using SellaNex.SystemCore;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;


namespace SellaNex.Composer.ViewModel.TreeStructure
{
	public class NodesListTreeColumnVM : TreeColumnVM
	{
		#region Nodes

		#region Nodes
		protected IFWObservableCollection<TreeNodeVM>		m_refNodes;
		[IFWRegisterChildrenCollectionAttribute]
		public IFWObservableCollection<TreeNodeVM>		Nodes
		{ 
			get { return m_refNodes; }
			set
			{
				IFWObservableCollection<TreeNodeVM>		oldval	= m_refNodes;
				
				if ( m_refNodes != value )
				{
					m_refNodes	= value;

					HandleNodesChanged( oldval, m_refNodes );
					// Unlike the other properties in these files, the typed NodesChanged event
					// fires before the property-change notification.
					RaiseNodesChanged( oldval, m_refNodes );

					NotifyPropertyChanged( "Nodes" );
				}
			}
		} 
	
		public event IFWPropertyChangedEventHandler<IFWObservableCollection<TreeNodeVM>> NodesChanged = null;
		protected void RaiseNodesChanged( IFWObservableCollection<TreeNodeVM> refOldValue, IFWObservableCollection<TreeNodeVM> refNewValue )
		{
			if ( NodesChanged != null )	NodesChanged( this, new IFWPropertyChangedEventArgs<IFWObservableCollection<TreeNodeVM>>( refOldValue, refNewValue ) );
		}
		#endregion 	// Nodes

		#region SelectedTreeNode
		protected TreeNodeVM m_refSelectedTreeNode;
		public TreeNodeVM SelectedTreeNode
		{
			get { return m_refSelectedTreeNode; }
			set
			{
				TreeNodeVM		oldval	= m_refSelectedTreeNode;

				if ( m_refSelectedTreeNode != value )
				{
					m_refSelectedTreeNode	= value;

					HandleSelectedTreeNodeChanged(oldval,  m_refSelectedTreeNode );
					NotifyPropertyChanged( "SelectedTreeNode" );
					RaiseSelectedTreeNodeChanged(oldval,  m_refSelectedTreeNode );
				}
			}
		}


		public event IFWPropertyChangedEventHandler<TreeNodeVM> SelectedTreeNodeChanged = null;
		protected void  RaiseSelectedTreeNodeChanged( TreeNodeVM refOldValue, TreeNodeVM refNewValue )
		{
			if ( SelectedTreeNodeChanged != null )
				SelectedTreeNodeChanged( this, new IFWPropertyChangedEventArgs<TreeNodeVM>( refOldValue,refNewValue ) );
		}
		#endregion // SelectedTreeNode

		#endregion // Nodes

		#region Constructors
		public NodesListTreeColumnVM()
		{
			// Every other constructor chains here, so the handler is in place before any Nodes are
			// assigned.
			AddTreeEventHandler( SelectionRequestedEventArgs.Event,
				new IFWTreeEventHandler( OnSelectionRequested ) );
		}

		public NodesListTreeColumnVM( IEnumerable<TreeNodeVM> lstNodes )
			: this()
		{
			Nodes	= new IFWObservableCollection<TreeNodeVM>( lstNodes );
		}

		public NodesListTreeColumnVM( string strColumnTitle, IEnumerable<TreeNodeVM> lstNodes )
			: this()
		{
			Title	= strColumnTitle;
			Nodes	= new IFWObservableCollection<TreeNodeVM>( lstNodes );
		}
		#endregion // Constructors


		#region Events handling
		protected void OnSelectionRequested( IFWTreeViewModel refTreeViewModel, IFWTreeEventArgs refEventArgs )
		{
			// The direct cast relies on this handler being registered only for
			// SelectionRequestedEventArgs.Event.
			SelectionRequestedEventArgs		args	= (SelectionRequestedEventArgs)refEventArgs;
			SelectedTreeNode						= args.SelectionCandidate;
		}
		#endregion // Events handling


		#region Event Handlers

		#region Nodes
		/// <summary>
		/// A node leaving the collection is deselected and gives up the reference it took when it
		/// was added.
		/// </summary>
		protected void OnNodeItemRemoved( object sender, IFWGenericEventArgs<object> e )
		{
			( e.Param as TreeNodeVM ).IsSelected = false;
			(e.Param as IFWTreeViewModel).RemoveReference("NLTC_NI");
		}

		protected void OnNodeItemAdded( object sender, IFWGenericEventArgs<object> e )
		{
			(e.Param as IFWTreeViewModel).AddReference("NLTC_NI");
		}
	
		/// <summary>
		/// Subscriptions move from the old collection to the new one, so only additions to and
		/// removals from the current collection adjust references.
		/// </summary>
		protected virtual void HandleNodesChanged( IFWObservableCollection<TreeNodeVM> refOldValue, IFWObservableCollection<TreeNodeVM> refNewValue )
		{
			if ( refOldValue != null )
			{
				refOldValue.ItemAdded		-= OnNodeItemAdded;
				refOldValue.ItemRemoved	-= OnNodeItemRemoved;

				// Releasing here balances the AddReference taken when this collection was assigned
				// or the item was added.
				foreach ( TreeNodeVM item in refOldValue )		item.RemoveReference("NLTC_NI");
			}

			if ( refNewValue != null )
			{
				refNewValue.ItemAdded		+= OnNodeItemAdded;
				refNewValue.ItemRemoved	+= OnNodeItemRemoved;

				foreach ( TreeNodeVM item in refNewValue )		item.AddReference("NLTC_NI");
			}
		}
		#endregion // Nodes

		#region Selected Tree Node
		protected virtual void HandleSelectedTreeNodeChanged(TreeNodeVM refOldValue, TreeNodeVM refNewValue )
		{
			// For example, with nodes A, B and C and A selected, selecting C sets A and B to false
			// and C to true. Selecting null leaves all three false.
			foreach ( TreeNodeVM item in Nodes )
			{
				if ( item != refNewValue )
					item.IsSelected	= false;
			}

			if ( refNewValue != null )
				refNewValue.IsSelected	= true;
		}
		#endregion // Selected Tree Node

		#endregion // Event Handlers

		#region Disposing
		public override void Dispose()
		{
			if ( Nodes != null )
			{
				// Setting Nodes to null runs HandleNodesChanged, which detaches the collection
				// handlers and releases the reference of any node still in the collection.
				Nodes.Clear();
				Nodes = null;
			}

			base.Dispose();
		}
		#endregion // Disposing
	}
}
