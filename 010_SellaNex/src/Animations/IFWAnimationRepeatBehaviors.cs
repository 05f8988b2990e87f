namespace SellaNex.Animations
{
    public enum IFWAnimationRepeatBehaviors
    {
        /// <summary>
        /// Each repeat either restarts from the start value or plays back reversed.
        /// </summary>
        eSetStartValue,
        eAutoReverse
    }
}
