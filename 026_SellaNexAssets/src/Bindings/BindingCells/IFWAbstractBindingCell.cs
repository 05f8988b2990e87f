/*
 * A binding path is resolved as a chain of cells. PrepareBindingCell takes the first name of a
 * property path, picks a cell kind for it and hands the rest of the path to that cell. Each cell
 * reads its CellValue from its source object. Whenever that value changes, the cell rebuilds its
 * following cell from the new value and the remaining path, and disposes the old one.
 * FinalValueChanged is relayed up the chain from any cell whose value changes, and GetFinalValue
 * walks down the chain to the last cell's value.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Assets.Bindings.BindingCells;
using SellaNex.Assets.Visuals;

#endregion

namespace SellaNex.Assets.Bindings.BindingCells 
{
	public abstract class IFWAbstractBindingCell : IFWDisposableObject
	{
		#region Constructor
		
		/// <summary>
		/// Lets subclasses store their own fields first and then call UpdateCellValue and
		/// BindToSourceChanges themselves, since those overrides may need fields this constructor
		/// does not know about.
		/// </summary>
		protected IFWAbstractBindingCell() { }
		
		protected IFWAbstractBindingCell(
			object refSourceObject,
			List<string> lstFollowingPropertyPath)
		{
			m_refSourceObject = refSourceObject;
			m_lstFollowingPropertyPath = lstFollowingPropertyPath;
			// These are virtual calls from a base constructor, so the subclass overrides run
			// before the subclass constructor body. Reading the value first also builds the
			// following cells before any source subscription exists.
			UpdateCellValue();
			BindToSourceChanges();
		}
		
		#endregion
		
		#region Abstract methods
		
		protected abstract void BindToSourceChanges();
		
		protected abstract void UnbindFromSourceChanges();
		
		protected abstract void UpdateCellValue();
		
		#endregion
		
		#region Properties - CellValue
		
		protected object m_refCellValue;
		
		public object CellValue
		{
			get
			{ return m_refCellValue; }
			
			set
			{
				object refOldValue = m_refCellValue;
				// Object != compares references, so a boxed value equal to the old one still
				// counts as a change and rebuilds the chain.
				if (m_refCellValue != value)
				{
					m_refCellValue = value;
					// The chain is rebuilt and FinalValueChanged raised before CellValueChanged
					// listeners run.
					HandleCellValueChanged(refOldValue, m_refCellValue);
					RaiseCellValueChanged(refOldValue, m_refCellValue);
				}
			}
		}
		
		#endregion
		
		#region Events - CellValue
		
		public event IFWPropertyChangedEventHandler<object> CellValueChanged;
		protected void RaiseCellValueChanged(object refOldValue, object refNewValue)
		{
			if (CellValueChanged != null)
			{
				CellValueChanged(
						this,
						new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
			}
		}
		
		#endregion
		
		#region Properties - FollowingBindingCell
		
		protected IFWAbstractBindingCell m_refFollowingBindingCell;
		
		public IFWAbstractBindingCell FollowingBindingCell
		{
			get
			{ return m_refFollowingBindingCell; }
			protected set
			{
				IFWAbstractBindingCell refOldValue = m_refFollowingBindingCell;
				if (m_refFollowingBindingCell != value)
				{
					m_refFollowingBindingCell = value;
					HandleFollowingBindingCellChanged(refOldValue, m_refFollowingBindingCell);
					RaiseFollowingBindingCellChanged(refOldValue, m_refFollowingBindingCell);
				}
			}
		}
		
		#endregion
		
		#region Events - FollowingBindingCell
		
		public event IFWPropertyChangedEventHandler<IFWAbstractBindingCell> FollowingBindingCellChanged;
		protected void RaiseFollowingBindingCellChanged(IFWAbstractBindingCell refOldValue, IFWAbstractBindingCell refNewValue)
		{
			if (FollowingBindingCellChanged != null)
			{
				FollowingBindingCellChanged(
						this,
						new IFWPropertyChangedEventArgs<IFWAbstractBindingCell>(refOldValue, refNewValue));
			}
		}
		
		#endregion
		
		#region Event - FinalValueChanged
		
		public event System.EventHandler FinalValueChanged;
		protected void RaiseFinalValueChanged()
		{
			if (FinalValueChanged != null)
			{
				FinalValueChanged(
						this,
						new System.EventArgs());
			}
		}
		
		#endregion
		
		#region Members
		
		protected object m_refSourceObject;
		
		#endregion
		
		#region Protected members
		
		/// <summary>
		/// Names still to resolve after this cell's own step. A null or empty list marks this cell
		/// as the last in the chain.
		/// </summary>
		protected List<string> m_lstFollowingPropertyPath = new List<string>();
		
		protected void OnFollowingBindingCellFinalValueChanged(object sender, System.EventArgs e)
		{
			RaiseFinalValueChanged();
		}
		
		protected virtual void HandleCellValueChanged(object refOldValue, object refNewValue)
		{
			UpdateFollowingBindingCells();
			RaiseFinalValueChanged();
		}
		
		/// <summary>
		/// Each cell owns its following cell: a replaced cell is unhooked and disposed, and the new
		/// one is hooked so its final-value changes bubble up through this cell.
		/// </summary>
		protected virtual void HandleFollowingBindingCellChanged(IFWAbstractBindingCell refOldValue, IFWAbstractBindingCell refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.FinalValueChanged -= OnFollowingBindingCellFinalValueChanged;
				refOldValue.Dispose();
			}
			
			if (refNewValue != null)
			{
				refNewValue.FinalValueChanged += OnFollowingBindingCellFinalValueChanged;
			}
		}
		
		/// <summary>
		/// Passing true makes an empty remaining path yield null instead of a source cell. Example:
		/// for path ["A","B"], the root cell reads A with ["B"] left, then builds a cell reading B
		/// from A's value with nothing left, and that cell builds none.
		/// </summary>
		protected void UpdateFollowingBindingCells()
		{
			FollowingBindingCell = PrepareBindingCell(CellValue, m_lstFollowingPropertyPath, true);
		}
		
		#endregion
		
		#region Methods
		
		/// <summary>
		/// When path remains but no following cell exists, because this cell's value was null, the
		/// result is null.
		/// </summary>
		public object GetFinalValue()
		{
			if (m_lstFollowingPropertyPath == null || m_lstFollowingPropertyPath.Count() == 0)
			{
				return CellValue;
			}
			else if (FollowingBindingCell != null)
			{
				return FollowingBindingCell.GetFinalValue();
			}
			
			return null;
		}
		
		/// <summary>
		/// Unbinding must happen while m_refSourceObject is still set. Clearing
		/// FollowingBindingCell disposes the rest of the chain recursively through
		/// HandleFollowingBindingCellChanged.
		/// </summary>
		public override void Dispose()
		{
			UnbindFromSourceChanges();

			FollowingBindingCell = null;

			m_refSourceObject = null;

			base.Dispose();
		}
		
		#endregion
		
		#region Static methods
		
		/// <summary>
		/// On an IFWVisualVM source, these names are read as ordinary properties instead of being
		/// looked up as child visuals by name.
		/// </summary>
		protected static readonly string[] s_lstVisualPropertyNameException = {
			// property of IFWVisualVM accessible outside source domain
			"BindingContext",
			"Uri",
			"DomainComponent",
			"View",
			"AssetView",
			"CollectionView",
			"ContainerInterface",
			"Name",
			"IsVisible"
		};
		
		/// <summary>
		/// A null source gives null. Otherwise a name containing "[" gives an array cell, an
		/// IFWVisualVM source with a name outside the list above gives a visual child cell, and
		/// anything else gives a property cell. An empty path gives a source cell only at the root.
		/// </summary>
		public static IFWAbstractBindingCell PrepareBindingCell(object refSource, List<string> lstPropertyPath, bool bIsFollowingCell = false)
		{
			if (refSource == null)
			{
				return null;
			}
			
			if (lstPropertyPath != null && lstPropertyPath.Count() > 0)
			{
				string strPropertyName = lstPropertyPath[0];
				
				// Works on a copy so RemoveAt does not shorten the caller's list.
				var lstFollowingPropertyPath = new List<string>(lstPropertyPath);
				lstFollowingPropertyPath.RemoveAt(0);
				
				if (strPropertyName.Contains("["))
				{
					return new IFWArrayPropertyBindingCell(refSource, strPropertyName, lstFollowingPropertyPath);
				}
				else if (
					refSource is IFWVisualVM &&
					!s_lstVisualPropertyNameException.Contains(strPropertyName))
				{
					return new IFWVisualBindingCell(refSource, strPropertyName, lstFollowingPropertyPath);
				}
				else
				{
					return new IFWPropertyBindingCell(refSource, strPropertyName, lstFollowingPropertyPath);
				}
			}
			else if (!bIsFollowingCell)
			{
				return new IFWSourceBindingCell(refSource);
			}
			
			return null;
		}
		
		#endregion
	}
}
