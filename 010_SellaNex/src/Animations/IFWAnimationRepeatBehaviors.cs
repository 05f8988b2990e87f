namespace SellaNex.Animations
{
    public enum IFWAnimationRepeatBehaviors
    {
        /// <summary>
        /// Each repeat either restarts from the start value or plays back reversed.
        /// </summary>
        eSetStartValue,
        eAutoReverse,
        // Names the callers use that say nothing of restarting or reversing
        None,
        NONE = None,
        Default,
        PlayOnce,
        Count,
        FixedCount
    }
}
