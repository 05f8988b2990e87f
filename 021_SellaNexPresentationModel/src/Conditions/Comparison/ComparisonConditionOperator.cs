/*
 * Fourteen comparison operators: six equality and ordering tests, then eight containment, prefix,
 * suffix and match tests paired with their negations.
 */
namespace SellaNex.Presentation.Model.Conditions.Comparison
{
	/// <summary>
	/// Comparison operators
	/// </summary>
	public enum ComparisonConditionOperator
	{
		Equal,
		NotEqual,
		LessThan,
		LessThanOrEqual,
		GreaterThan,
		GreaterThanOrEqual,
		Contains,
		DoesNotContain,
		StartsWith,
		DoesNotStartWith,
		EndsWith,
		DoesNotEndWith,
		Matches,
		DoesNotMatch
	}
}
