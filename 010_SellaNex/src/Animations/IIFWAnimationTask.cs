/*
 * Declares an interface that exposes only a read-only object Target.
 */
namespace SellaNex.Animations
{
    public interface IIFWAnimationTask
    {
        object Target { get; }
    }
}
