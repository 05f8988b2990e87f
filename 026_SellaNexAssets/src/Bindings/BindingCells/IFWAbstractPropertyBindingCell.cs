/*
 * Base for cells that read one named member of the source. The parameterless base constructor does
 * nothing, so this one stores the name before calling UpdateCellValue and BindToSourceChanges,
 * whose overrides read m_strSourcePropertyName.
 */
#region Imports

using System.Collections.Generic;

using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Assets.Bindings.BindingCells;
using SellaNex.Assets.Visuals;


#endregion

namespace SellaNex.Assets.Bindings.BindingCells 
{
	public abstract class IFWAbstractPropertyBindingCell : IFWAbstractBindingCell
	{
		#region Constructor
		
		public IFWAbstractPropertyBindingCell(
			object refSourceObject,
			string strSourcePropertyName,
			List<string> lstFollowingPropertyPath)
		{
			m_refSourceObject = refSourceObject;
			m_strSourcePropertyName = strSourcePropertyName;
			m_lstFollowingPropertyPath = lstFollowingPropertyPath;
			UpdateCellValue();
			BindToSourceChanges();
		}
		
		#endregion
		
		#region Members
		
		protected string m_strSourcePropertyName = "";
		
		#endregion
		
		#region Methods
		
		public override void Dispose()
		{
			m_strSourcePropertyName = null;
			
			base.Dispose();
		}
		
		#endregion
	}
}
