namespace SellaNex.Presentation.Model.Transitions
{
	/// <summary>
	/// Defines a 'blackfade' transition (do not use). Not supported.
	/// </summary>
	public class BlackFadeTransitionModel : TransitionModel
	{
	}
}
