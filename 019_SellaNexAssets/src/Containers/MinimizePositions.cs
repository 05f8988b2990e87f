/*
 * Chooses where a container goes when it is minimized.
 */
using SellaNex.Attributes;

namespace SellaNex.Assets.Containers
{
    public enum MinimizePositions
    {
        /// <summary>
        /// The fixed-position choice is hidden from the composer; only the current-position and
        /// initial-position choices are offered.
        /// </summary>
        [IFWComposer(DisplayedName = "Minimize to fixed position", IsBrowsable = false)]
        MinimizeToFixedPosition,
        [IFWComposer(DisplayedName = "Minimize to current position", IsBrowsable = true)]
        MinimizeToCurrentPosition,
        [IFWComposer(DisplayedName = "Minimize to initial position", IsBrowsable = true)]
        MinimizeToInitialPosition
    }
}
