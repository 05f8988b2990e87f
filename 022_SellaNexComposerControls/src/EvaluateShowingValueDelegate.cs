/*
 * Delegate type that takes a candidate bool and returns a bool.
 */
namespace SellaNex.Composer.Controls
{
    public delegate bool EvaluateShowingValueDelegate(bool candidateValue);
}
