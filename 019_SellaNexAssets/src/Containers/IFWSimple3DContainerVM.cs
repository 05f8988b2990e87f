/*
 * Default WPF 3D container that keeps the behavior of IFWAbstractDynamicContainerVM and mostly
 * adds metadata. IsVisible, Opacity and SetOpacity only forward to the base members; what they add
 * is their own attribute sets, which mark them not browsable in the composer and give the
 * SetOpacity arguments displayed names, roles and default values. The constructor starts each
 * instance with the IndirectSynchro content relation, which a subclass may replace in its own
 * constructor, as IFWScrollable3DContainerVM does.
 */
using System.Linq;
using System.ComponentModel;

using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Assets.Containers.Families;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Animations.Tweening;
using SellaNex.Animations;
using SellaNex.Assets.Controller3D;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using SellaNex.Assets.Composites;


namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// This class is derived from <see cref="T:IFWAbstractDynamicContainerVM"/>. It is the default container for a 3D node,
    /// rendered by the WPF 3D renderer.
    /// </summary>
    [IFWComposerAttribute(DisplayedName = "Default", IsBrowsable = false)]
    [IFWContainerDefinition(Name = "Default container for a 3D Node"
        , Family = typeof(IIFWSimple3DContainerFamily)
        , Variation = typeof(IIFWDefaultContainerVariation)
        , Renderer = "WPF 3D")]
    public class IFWSimple3DContainerVM : IFWAbstractDynamicContainerVM, IIFWSimple3DContainerFamily
    {
        /// <summary>
        /// Toggle this asset's visibility.
        /// </summary>
        [IFWComposerAttribute(Description = "Toggle this asset's visibility", DisplayedName = "Visible", Category = "Initial view state", IsBrowsable = false)]
        public override bool IsVisible
        {
            // Both accessors defer to the base property, so the only difference from it is the
            // attribute set above, here with IsBrowsable false.
            get
            {
                return base.IsVisible;
            }
            set
            {
                base.IsVisible = value;
            }
        }

        /// <summary>
        /// Gets or sets the opacity level.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates opacity of the asset", DisplayedName = "Opacity", Category = "Appearance", IsBrowsable = false)]
        public override double Opacity
        {
            // Same pass-through as IsVisible; the extra IFWViewModelInterfaceProperty attribute
            // lists Opacity as a view-model interface property, which IsVisible here does not
            // carry.
            get
            {
                return base.Opacity;
            }
            set
            {
                base.Opacity = value;
            }
        }

        /// <summary>
        /// The content relation is the only state this constructor sets.
        /// </summary>
        public IFWSimple3DContainerVM()
        {
            // This runs before any subclass constructor body, so a subclass that sets its own
            // relation there, such as the scrollable container setting None when unfocused,
            // overwrites this value.
            this.ContainerContentRelation = ContainerContentRelations.IndirectSynchro;
        }

        /// <summary>
        /// Sets the opacity.
        /// </summary>
        /// <param name="dOpacity">The opacity.</param>
        /// <param name="dDuration">The duration.</param>
        /// <param name="eTweeningTypes">The tweening type.</param>
        /// <param name="nRunningCount">The running count.</param>
        /// <param name="eRepeatBehavior">The repeat behavior.</param>
        /// <param name="dDelayBeforeRepeat">The delay before repeat.</param>
        /// <param name="bResetAtEnd">if set to <c>true</c>, resets at end.</param>
        [IFWViewModelInterfaceMethod(Description = "Sets the opacity")]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "Opacity" })]
        [IFWComposer(Category = "Visibility & Effects", SubCategory = "Effects", Family = " ",
            DisplayedName = "Set opacity", Description = "Set opacity of this asset.", IsBrowsable = false)]
        public override void SetOpacity([IFWComposerRangeConstraint(Min = 0.0, Max = 1.0, Precision = 0.01)]
                                        [IFWComposer(DisplayedName = "Opacity")]
                                        [IFWViewModelInterfaceMethodArgument(Description = "Opacity")]
                                        double dOpacity,
                                        [IFWComposer(DisplayedName = "Duration (in seconds)")]
                                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                                        [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
                                        double dDuration,
                                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                                        [IFWComposer(DisplayedName = "Tweening type")]
                                        [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                                        IFWTweeningTypes eTweeningTypes,
                                        [IFWComposer(DisplayedName = "Running count")]
                                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                                        [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
                                        long nRunningCount,
                                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                                        [IFWComposer(DisplayedName = "Repeat behavior")]
                                        [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)]
                                        IFWAnimationRepeatBehaviors eRepeatBehavior,
                                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                                        [IFWComposer(DisplayedName = "Delay before repeat")]
                                        [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
                                        double dDelayBeforeRepeat,
                                        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                                        [IFWComposer(DisplayedName = "Reset at end")]
                                        [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                                        bool bResetAtEnd)
        {
            // All seven arguments reach the base unchanged. The 0.0 to 1.0 range with 0.01
            // precision and the defaults (0.5 seconds, linear tweening, one run, eSetStartValue,
            // no delay, no reset) are attribute metadata only and are neither checked nor applied
            // by this method; ImpactedProperties names Opacity as the property the animated action
            // changes.
            base.SetOpacity(dOpacity, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }
    }
}
