namespace SellaNex.Attributes
{
    ///<summary>Defines how a specific parameter of a ICompositable should be handled by a composer visualizer</summary>
    public enum IFWComposerParameterRoles
    {
        ///<summary>Parameter is considered as common</summary>
        eNone,

        ///<summary>Parameter represent the duration of an animation</summary>
        eDuration,

        ///<summary>Parameter represent the behavior of an animation</summary>
        eTweening,

        ///<summary>Parameter represent the iteration count of an animation</summary>
        eRunningCount,

        ///<summary>Parameter represent the reverting/restarting behavior of an animation</summary>
        eRepeatBehavior,

        ///<summary>Parameter represent the delay to wait before an animation starts</summary>
        eDelayBeforeRepeat,

        ///<summary>Parameter represent the behavior of the animation when it is stopped</summary>
        eResetAtEnd,

        ///<summary>Parameter represent an argument for the upcoming animation</summary>
        eAnimationArgument
    }
}
