/*
 * Resolves a path step on an IFWVisualVM by finding the child visual whose Name equals the step,
 * instead of reading a property. It watches the source for a replaced Children collection and
 * watches that collection for added and removed items. The constructor sets the child name before
 * reading, because UpdateCellValue needs it.
 */
#region Imports

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using SellaNex.Assets.Bindings.BindingCells;
using SellaNex.Assets.Visuals;

using SellaNex.Events;

#endregion

namespace SellaNex.Assets.Bindings.BindingCells 
{
	public class IFWVisualBindingCell : IFWAbstractBindingCell
	{
		#region Constructor
		
		public IFWVisualBindingCell(
			object refSourceObject,
			string strVisualChildName,
			List<string> lstFollowingPropertyPath)
		{
			m_refSourceObject = refSourceObject;
			m_strVisualChildName = strVisualChildName;
			m_lstFollowingPropertyPath = lstFollowingPropertyPath;
			UpdateCellValue();
			BindToSourceChanges();
		}
		
		#endregion
		
		#region Members
		
		protected IFWObservableCollection<IFWTreeViewModel> m_refSourceChildren;
		protected string m_strVisualChildName;
		
		#endregion
		
		#region Methods
		
		protected override void BindToSourceChanges()
		{
			IFWVisualVM refSource = m_refSourceObject as IFWVisualVM;
			if (refSource != null)
			{
				refSource.PropertyChanged += OnSourcePropertyChanged;
				BindToSourceChildren();
			}
		}
		
		protected override void UnbindFromSourceChanges()
		{
			UnbindFromSourceChildren();
			
			IFWVisualVM refSource = m_refSourceObject as IFWVisualVM;
			if (refSource != null)
			{
				refSource.PropertyChanged -= OnSourcePropertyChanged;
			}
		}
		
		protected override void UpdateCellValue()
		{
			IFWVisualVM refSource = m_refSourceObject as IFWVisualVM;
			if (refSource != null && refSource.Children != null)
			{
				// The first child with a matching Name wins; no match gives null.
				CellValue = refSource.Children
						.Where(child => (child is IFWVisualVM) && (child as IFWVisualVM).Name == m_strVisualChildName).FirstOrDefault() as IFWVisualVM;
			}
			else
			{
				CellValue = null;
			}
		}
		
		#endregion
		
		#region Protected methods
		
		protected void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A replaced Children collection is rebound before re-reading, so later add and remove
			// events come from the new collection.
			if (e.PropertyName == "Children")
			{
				BindToSourceChildren();
				UpdateCellValue();
			}
		}
		
		protected void OnSourceChildrenItemRemoved(object sender, IFWGenericEventArgs<object> args)
		{
			IFWVisualVM refItem = args.Param as IFWVisualVM;
			if (refItem != null && refItem.Name == m_strVisualChildName)
			{
				// Only a removed child carrying the watched name clears the value; other removals
				// are ignored.
				CellValue = null;
			}
		}
		
		protected void OnSourceChildrenItemAdded(object sender, IFWGenericEventArgs<object> args)
		{
			IFWVisualVM refItem = args.Param as IFWVisualVM;
			if (refItem != null && refItem.Name == m_strVisualChildName)
			{
				// A newly added child with the watched name becomes the value directly, without
				// rescanning Children.
				CellValue = refItem;
			}
		}
		
		protected void BindToSourceChildren()
		{
			// Detaching first keeps handlers from being attached twice or left on a replaced
			// collection.
			UnbindFromSourceChildren();
			
			m_refSourceChildren = (m_refSourceObject as IFWTreeViewModel).Children;
			
			if (m_refSourceChildren != null)
			{
				m_refSourceChildren.ItemAdded += OnSourceChildrenItemAdded;
				m_refSourceChildren.ItemRemoved += OnSourceChildrenItemRemoved;
			}
		}
		
		protected void UnbindFromSourceChildren()
		{
			if (m_refSourceChildren != null)
			{
				m_refSourceChildren.ItemAdded -= OnSourceChildrenItemAdded;
				m_refSourceChildren.ItemRemoved -= OnSourceChildrenItemRemoved;
			}
			
			// Cleared so a later unbind does nothing.
			m_refSourceChildren = null;
		}
		
		#endregion
	}
}
