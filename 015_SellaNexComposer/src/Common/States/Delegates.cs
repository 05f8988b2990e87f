using SellaNex.Composer.Common.States.Arguments;

namespace SellaNex.Composer.Common.States {
	/// <summary>
	/// Defines the callback to call when a switch state request has been done.
	/// </summary>
	/// <param name="sender">State which requested the switch</param>
	/// <param name="args">Additional information for switching state process.</param>
	public delegate void SwitchStateRequestedEventHandler(ComposerState sender, SwitchStateRequestedEventArgs args);
}
