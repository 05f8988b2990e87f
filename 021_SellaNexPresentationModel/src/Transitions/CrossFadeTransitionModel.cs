namespace SellaNex.Presentation.Model.Transitions
{
	/// <summary>
	/// Defines 'cross-fade' transition. It is the default one.
	/// </summary>
	public class CrossFadeTransitionModel : TransitionModel
	{
	}
}
