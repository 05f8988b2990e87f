/*
 * Resize intent with cumulated and last offsets, a resize direction, and flags to keep the ratio
 * and to keep the content unchanged.
 */
using System.Windows;

namespace Scene.Plugin.Composer.Manipulation
{
    public class ResizeManipulationIntent
        : ManipulationIntent
    {
        #region Offsets
        public Point CumulatedOffset { get; set; }
        public Point LastOffset { get; set; }
        #endregion

        #region Direction
        public ResizeDirections Direction { get; set; }
        #endregion

        #region Adjusting handling
        public bool KeepRatio { get; set; }
        public bool KeepContentUnchanged { get; set; }
        #endregion
    }
}
