namespace SellaNex.Composer.Common.Perspective {
	/// <summary>
	/// Defines the callback for progress notifications.
	/// </summary>
	/// <param name="dTimeInMs">Current time</param>
	public delegate void ActionPreviewWatcherProgressNotifierDelegate(double dTimeInMs);
	/// <summary>
	/// Defines the callback for completion notifications.
	/// </summary>
	public delegate void ActionPreviewWatcherCompletedNotifierDelegate();
}
