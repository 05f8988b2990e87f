/*
 * Terminal cell for an empty path at the root. Its value is the source object itself, set once,
 * and it watches nothing because there is no member to follow.
 */
#region Imports


using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Assets.Bindings.BindingCells;
using SellaNex.Assets.Visuals;

#endregion

namespace SellaNex.Assets.Bindings.BindingCells 
{
	public class IFWSourceBindingCell : IFWAbstractBindingCell
	{
		#region Constructor
		
		/// <summary>
		/// A null path makes GetFinalValue return CellValue directly.
		/// </summary>
		public IFWSourceBindingCell(object refSourceObject)
			: base(refSourceObject, null)
		{

		}
		
		#endregion
		
		#region Methods
		
		protected override void BindToSourceChanges() { }
		
		protected override void UnbindFromSourceChanges() { }
		
		protected override void UpdateCellValue()
		{
			CellValue = m_refSourceObject;
		}
		
		#endregion
	}
}
