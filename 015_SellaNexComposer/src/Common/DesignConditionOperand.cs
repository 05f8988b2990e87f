namespace SellaNex.Composer.Common {

	#region DesignConditionOperand
	/// <summary>
	/// Defines operands for design conditions.
	/// </summary>
    public enum DesignConditionOperand {
		/// <summary>
		/// Define the left operand in operation.
		/// </summary>
		eLeft,

		/// <summary>
		/// Define the right operand in an operation.
		/// </summary>
		eRight
	}
	#endregion
}
