using SellaNex.Animations;

namespace SellaNex.Assets.Medias.Common
{
    /// <summary>
    /// Default values of action arguments, usable as attribute constants.
    /// </summary>
    public static class IFWDefaultValues
    {
        /// <summary>
        /// Default repeat behavior of animated actions, as in the base shape view.
        /// </summary>
        public const IFWAnimationRepeatBehaviors REPEAT_BEHAVIOR = IFWAnimationRepeatBehaviors.eAutoReverse;
    }
}
