namespace SellaNex.Presentation.Model.Transitions
{
	/// <summary>
	/// Defines 'zoom-in' transition. Not supported.
	/// </summary>
	public class ZoomInTransitionModel : TransitionModel
	{
	}
}
