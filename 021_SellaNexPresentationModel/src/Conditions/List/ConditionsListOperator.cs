namespace SellaNex.Presentation.Model.Conditions.List
{
	/// <summary>
	/// Condition list operators
	/// </summary>
	public enum ConditionsListOperator
	{
		/// <summary>
		/// Combines a list of conditions: all must hold, or any.
		/// </summary>
		And,
		Or
	}
}
