using SellaNex.Presentation.Model.Actions;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
	/// <summary>
	/// Navigate target argument reference context
	/// </summary>
	public class NavigateTargetReferenceContext
		: ActionArgumentReferenceContext
	{
		/// <summary>
		/// No state of its own; everything comes from the base action context.
		/// </summary>
		public NavigateTargetReferenceContext(NavigateModel refAction)
			: base(refAction)
		{
		}
	}
}
