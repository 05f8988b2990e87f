/*
 * Move intent with two settable point offsets, a cumulated one and a last one.
 */
using System.Windows;

namespace Scene.Plugin.Composer.Manipulation
{
    public class MoveManipulationIntent
        : ManipulationIntent
    {
        #region Offsets        
        public Point CumulatedOffset { get; set; }
        public Point LastOffset { get; set; }
        #endregion
    }
}
