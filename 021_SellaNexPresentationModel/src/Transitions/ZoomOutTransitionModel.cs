namespace SellaNex.Presentation.Model.Transitions
{
	/// <summary>
	/// Defines 'zoom-out' transition. Not supported.
	/// </summary>
	public class ZoomOutTransitionModel : TransitionModel
	{
	}
}
