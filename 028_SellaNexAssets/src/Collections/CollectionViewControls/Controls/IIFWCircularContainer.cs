/*
 * Contract for an item laid out on a circle. It exposes angular size, start position, viewport
 * state and clip state, and UpdateClip reapplies the clipping.
 */
namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    public interface IIFWCircularContainer
    {
        double DesiredAngularSize { get; }
        double ActualAngularSize { get; set; }
        double StartAngularPosition { get; set; }

        bool IsInViewport { get; set; }

        bool IsClipped { get; set; }
        double ClipStartAngle { get; set; }
        double ClipAngularSize { get; set; }

        void UpdateClip();
    }
}
