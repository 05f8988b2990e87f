/*
 * Contract for transitions exposing a settable X and Y position as doubles.
 */
namespace SellaNex.Presentation.Transitions.ScreenTransitions.Interfaces
{
    public interface IPositionableTransition
    {
        double X { get; set; }

        double Y { get; set; }
    }
}
