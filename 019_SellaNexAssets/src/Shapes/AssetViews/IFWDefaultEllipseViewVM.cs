/*
 * Describes a default ellipse view entirely through metadata around an inherited shape view model.
 * The class attributes register it under the view name "DefaultEllipse" for the
 * IIFWEllipseContract contract and show it in the composer as "Ellipse". None of the three
 * overrides adds logic of its own. Each one carries attributes that label the method and its
 * arguments, supply defaults, give composer roles such as duration or tweening, and name the
 * property the animated action changes. It then hands every argument unchanged to
 * IFWAbstractShapeViewVM, so the actual fill, outline and animation work lives in the base class.
 */
using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.Common;
using SellaNex.Assets.Shapes.Contracts;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Shapes.AssetViews
{
    /// <summary>
    /// <c>Vue</c> de <c>l'Asset</c> de base pour une Forme de type Ellipse
    /// </summary>
    [IFWAssetViewDefinition(Name = "DefaultEllipse", ContractType = typeof(IIFWEllipseContract))]
    [IFWComposer(DisplayedName = "Ellipse", IsBrowsable = true)]
    public class IFWDefaultEllipseViewVM : IFWAbstractShapeViewVM<IIFWEllipseContract>
    {
        /// <summary>
        /// <see cref="IIFWBasicShapeContract.SetBackgroundColor"/>
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Set fill color.")]
        [IFWComposerAnimatedAction(ImpactedProperties=new[] { "BackgroundColor" })]
        [IFWComposer(Category = "Ellipse", SubCategory = " ", Family = " ", DisplayedName = "Set fill color",
            Description = "Set fill color.", IsBrowsable = true)]
        public override void SetBackgroundColor([IFWViewModelInterfaceMethodArgument(Description = "Fill color", DefaultValueResourceName="DEFAULT_FONT_COLOR", DefaultValueResourceType = typeof(IFWMediaParametersDefaultValues))] [IFWComposer(DisplayedName = "Fill color")] IFWColor color,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)] [IFWComposer(DisplayedName = "Duration (in seconds)")] double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)] [IFWComposer(DisplayedName = "Tweening type")] IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)] [IFWComposer(DisplayedName = "Running count")] long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)] [IFWComposer(DisplayedName = "Repeat behavior")] IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)] [IFWComposer(DisplayedName = "Delay before repeat")] double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)] [IFWComposer(DisplayedName = "Reset at end")] bool bResetAtEnd)
        {
            // The fill color default comes from the DEFAULT_FONT_COLOR resource of
            // IFWMediaParametersDefaultValues, the same resource the outline color uses. The
            // animation arguments default to 0.5 seconds, linear tweening, one run, auto-reverse,
            // no delay before repeat and no reset at end. Arguments are passed by position in the
            // base signature's order. Duration and delay are both doubles, so swapping them would
            // still compile but exchange the timing values. "BackgroundColor" in
            // ImpactedProperties is a plain string, so renaming the property does not update it.
            base.SetBackgroundColor(color, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        /// <summary>
        /// <see cref="IIFWBasicShapeContract.SetBorderColor"/>
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Set outline color.")]
        [IFWComposerAnimatedAction(ImpactedProperties=new[] { "BorderColor" })]
        [IFWComposer(Category = "Ellipse", SubCategory = " ", Family = " ", DisplayedName = "Set outline color",
            Description = "Set outline color.", IsBrowsable = true)]
        public override void SetBorderColor(
            [IFWViewModelInterfaceMethodArgument(Description = "Outline color", DefaultValueResourceName="DEFAULT_FONT_COLOR", DefaultValueResourceType = typeof(IFWMediaParametersDefaultValues))] [IFWComposer(DisplayedName = "Outline color")] IFWColor color,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)] [IFWComposer(DisplayedName = "Duration (in seconds)")] double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]  [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)] [IFWComposer(DisplayedName = "Tweening type")] IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]  [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)] [IFWComposer(DisplayedName = "Running count")] long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)] [IFWComposer(DisplayedName = "Repeat behavior")] IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)] [IFWComposer(DisplayedName = "Delay before repeat")] double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)] [IFWComposer(DisplayedName = "Reset at end")] bool bResetAtEnd)
        {
            // Repeats the fill override with the outline label and "BorderColor" as the impacted
            // property. The defaults are the same, including the color resource and the 0.5-second
            // linear auto-reversing animation. If the base signature gains, loses or reorders a
            // parameter, this argument list and its attributes must be changed by hand to match.
            // Otherwise the override no longer matches and the forwarding call breaks. The
            // impacted-property string is likewise not checked by the compiler.
            base.SetBorderColor(color, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        /// <summary>
        /// <see cref="IIFWBasicShapeContract.SetBorderThickness"/>
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Set outline thickness.")]
        [IFWComposerAnimatedAction(ImpactedProperties=new[] { "BorderThickness" })]
        [IFWComposer(Category = "Ellipse", SubCategory = " ", Family = " ", DisplayedName = "Set outline thickness",
            Description = "Set outline thickness.", IsBrowsable = true)]
        public override void SetBorderThickness(
            [IFWComposerRangeConstraint(Min = 0, Max=50, Precision=1)] [IFWComposer(DisplayedName = "Outline thickness")] [IFWViewModelInterfaceMethodArgument(Description = "Outline thickness", DefaultValue = 0)] double thickness,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)] [IFWComposer(DisplayedName = "Duration (in seconds)")] double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)] [IFWComposer(DisplayedName = "Tweening type")] IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)] [IFWComposer(DisplayedName = "Running count")] long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)] [IFWComposer(DisplayedName = "Repeat behavior")] IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)] [IFWComposer(DisplayedName = "Delay before repeat")] double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)] [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)] [IFWComposer(DisplayedName = "Reset at end")] bool bResetAtEnd)
        {
            // The thickness argument declares a composer range of 0 to 50 with precision 1 and a
            // default of 0. The override does not check that range itself: a direct call with,
            // say, 80 passes 80 straight to the base unchanged. Any limit therefore applies only
            // where the range attribute is read. The remaining animation defaults and the
            // positional forwarding match the two color setters above, and "BorderThickness" is
            // again an unchecked string naming the affected property.
            base.SetBorderThickness(thickness, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }
    }
}
