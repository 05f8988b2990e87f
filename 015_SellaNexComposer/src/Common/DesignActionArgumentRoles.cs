namespace SellaNex.Composer.Common {

	#region DesignActionArgumentRoles
	/// <summary>
	/// Defines design action argument roles.
	/// Those roles determine the kind of control (which edits value) being injected when argument is displayed in trigger/action view.
	/// </summary>
    public enum DesignActionArgumentRoles {
		/// <summary>
		/// No role hes been set on this argument.
		/// </summary>
		eNone,

		/// <summary>
		/// Argument role is a Delay.
		/// </summary>
		eDelay,

		/// <summary>
		/// Argument role is a Duration.
		/// </summary>
		eDuration,

		/// <summary>
		/// Argument role is an easing tweening.
		/// </summary>
		eTweening,

		/// <summary>
		/// Argument role is an animation's running count.
		/// </summary>
		eRunningCount,

		/// <summary>
		/// Argument role is an animation's repeat behavior.
		/// </summary>
		eRepeatBehavior,

		/// <summary>
		/// Argument role in an animation's delay before the repetition.
		/// </summary>
		eDelayBeforeRepeat,

		/// <summary>
		/// Argument role is an animation's should go back to initial state at the end.
		/// </summary>
		eResetAtEnd,

		/// <summary>
		/// Argument is an animation argument.
		/// </summary>
		eAnimationArgument
	}
	#endregion
}
