/*
 * Defines the editor-facing view model for a rectangle shape. It adds a corner radius on top of
 * the generic shape view model. Each of the three radius setters runs the same sequence: capture
 * the old value, ask a virtual validator, store, call a virtual handler, send the property
 * notification, then raise a typed changed event. The default CornerRadius handler writes the same
 * value into RadiusX and RadiusY, so setting it cascades into both. The fill, outline colour and
 * outline thickness actions only forward to the base class. SetCornerRadius does not write the
 * property itself; it builds an animation task aimed at "CornerRadius" and queues it with the task
 * scheduler service.
 */
using System;
using SellaNex.Animations;
using SellaNex.Animations.Tasks;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.Common;
using SellaNex.Assets.Shapes.Contracts;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Shapes.AssetViews
{
    /// <summary>
    /// The class ties itself to IIFWRectangleContract both through the generic base argument and
    /// the ContractType attribute value. Both should name the same contract if either is changed.
    /// </summary>
    [IFWAssetViewDefinition(Name = "DefaultRectangle", ContractType = typeof(IIFWRectangleContract))]
    [IFWComposer(DisplayedName = "Rectangle", IsBrowsable = true)]
    public class IFWDefaultRectangleViewVM : IFWAbstractShapeViewVM<IIFWRectangleContract>
    {
        #region Fields

        /// <summary>
        /// Backing store for CornerRadius, written only by its setter. The 0 to 50 range declared
        /// on the property is attribute metadata; the setter stores any value that passes
        /// ValidateCornerRadiusChange.
        /// </summary>
        protected double m_refCornerRadius;

        /// <summary>
        /// Backing store for RadiusX. It is written by the RadiusX setter, which is reached either
        /// directly or through HandleCornerRadiusChanged.
        /// </summary>
        protected double m_refRadiusX;

        /// <summary>
        /// Backing store for RadiusY. It is written the same two ways as RadiusX, so the two fields
        /// can hold different values if RadiusY is set on its own.
        /// </summary>
        protected double m_refRadiusY;

        #endregion

        #region Properties

        /// <summary>
        /// CornerRadius
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
        [IFWComposer(DisplayedName = "Radius", Category = "Style", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public double CornerRadius
        {
            get
            {
                return this.m_refCornerRadius;
            }
            set
            {
                // The old value is captured before the field is overwritten, so the handler and
                // the event both receive the pair (old, new).
                double refOldValue = this.m_refCornerRadius;

                // When the validator returns false, nothing below runs: the field, the radii, the
                // notification and the event all stay untouched.
                if (this.ValidateCornerRadiusChange(refOldValue, value))
                {
                    this.m_refCornerRadius = value;
                    // The handler runs before this property's own notification. Setting
                    // CornerRadius from 0 to 10 therefore first raises RadiusX (0→10), then
                    // RadiusY (0→10), and only then the CornerRadius notification and
                    // CornerRadiusChanged.
                    this.HandleCornerRadiusChanged(refOldValue, this.m_refCornerRadius);
                    this.NotifyPropertyChanged("CornerRadius");
                    // The typed event is raised after NotifyPropertyChanged. Listeners of either
                    // kind see the field already holding the new value.
                    this.RaiseCornerRadiusChanged(refOldValue, this.m_refCornerRadius);
                }
            }
        }

        /// <summary>
        /// CornerRadius Changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> CornerRadiusChanged;

        protected void RaiseCornerRadiusChanged(double refOldValue, double refNewValue)
        {
            // With no subscribers the event field is null, and the call is skipped.
            if (this.CornerRadiusChanged != null)
            {
                this.CornerRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Uses exact double inequality, unlike the radius validators, which go through
        /// IFWMathHelper.Equal. As a result, assigning NaN again still passes, because NaN != NaN
        /// is true.
        /// </summary>
        protected virtual bool ValidateCornerRadiusChange(double refOldValue, double refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// This is the only link between the corner radius and the two axis radii. An override that
        /// skips these assignments leaves RadiusX and RadiusY unchanged when CornerRadius changes.
        /// </summary>
        protected virtual void HandleCornerRadiusChanged(double refOldValue, double refNewValue)
        {
            // Goes through the public setters, so each axis runs its own validation. If RadiusX
            // already equals the new value, it raises no notification or event.
            this.RadiusX = refNewValue;
            this.RadiusY = refNewValue;
        }

        /// <summary>
        /// RadiusX
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the x-axis radius", DisplayedName = "Radius X", Category = "Style", IsBrowsable = false)]
        public double RadiusX
        {
            get
            {
                return this.m_refRadiusX;
            }
            set
            {
                // The old value is captured before the write, for the handler and for
                // RadiusXChanged.
                double refOldValue = this.m_refRadiusX;

                // Setting RadiusX directly does not update CornerRadius. After CornerRadius = 10
                // followed by RadiusX = 4, CornerRadius still reads 10.
                if (this.ValidateRadiusXChange(refOldValue, value))
                {
                    this.m_refRadiusX = value;
                    // The default handler is empty; it is the hook a subclass overrides to react
                    // before notifications go out.
                    this.HandleRadiusXChanged(refOldValue, this.m_refRadiusX);
                    this.NotifyPropertyChanged("RadiusX");
                    this.RaiseRadiusXChanged(refOldValue, this.m_refRadiusX);
                }
            }
        }

        /// <summary>
        /// RadiusX Changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> RadiusXChanged;

        protected void RaiseRadiusXChanged(double refOldValue, double refNewValue)
        {
            if (this.RadiusXChanged != null)
            {
                // The sender is this view model, and the args carry the old and new values
                // captured by the setter.
                this.RadiusXChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateRadiusXChange(double refOldValue, double refRequestedValue)
        {
            // Treats two values as unchanged when IFWMathHelper.Equal reports them equal. In that
            // case the setter returns without storing.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Empty by default. Unlike HandleCornerRadiusChanged, it drives no other property.
        /// </summary>
        protected virtual void HandleRadiusXChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// RadiusY
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the y-axis radius", DisplayedName = "Radius Y", Category = "Style", IsBrowsable = false)]
        public double RadiusY
        {
            get
            {
                return this.m_refRadiusY;
            }
            set
            {
                // RadiusY mirrors RadiusX step for step, with its own validator, handler and
                // event.
                double refOldValue = this.m_refRadiusY;

                if (this.ValidateRadiusYChange(refOldValue, value))
                {
                    this.m_refRadiusY = value;
                    this.HandleRadiusYChanged(refOldValue, this.m_refRadiusY);
                    this.NotifyPropertyChanged("RadiusY");
                    // Raised last, after the field is stored and NotifyPropertyChanged("RadiusY")
                    // has run.
                    this.RaiseRadiusYChanged(refOldValue, this.m_refRadiusY);
                }
            }
        }

        /// <summary>
        /// RadiusY Changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> RadiusYChanged;

        protected void RaiseRadiusYChanged(double refOldValue, double refNewValue)
        {
            if (this.RadiusYChanged != null)
            {
                this.RadiusYChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Same comparison rule as ValidateRadiusXChange. Overriding one does not affect the other
        /// axis.
        /// </summary>
        protected virtual bool ValidateRadiusYChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Empty by default, so setting RadiusY has no side effect beyond its own notification and
        /// event.
        /// </summary>
        protected virtual void HandleRadiusYChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// SetBackgroundColor
        /// </summary>
        /// <param name="color"></param>
        /// <param name="dDuration"></param>
        /// <param name="eTweeningTypes"></param>
        /// <param name="nRunningCount"></param>
        /// <param name="eRepeatBehavior"></param>
        /// <param name="dDelayBeforeRepeat"></param>
        /// <param name="bResetAtEnd"></param>
        [IFWComposer(Category = "Rectangle", SubCategory = " ", Family = " ", DisplayedName = "Set fill color", Description = "Set fill color.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "BackgroundColor" })]
        [IFWViewModelInterfaceMethod(Description = "Set fill color.")]
        public override void SetBackgroundColor(
            [IFWViewModelInterfaceMethodArgument(Description = "Fill color", DefaultValueResourceName = "DEFAULT_FONT_COLOR", DefaultValueResourceType = typeof(IFWMediaParametersDefaultValues))]
            [IFWComposer(DisplayedName = "Fill color")]
            IFWColor color,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = default(IFWTweeningTypes))]
            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWDefaultValues.REPEAT_BEHAVIOR)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // The body passes every argument through unchanged. What this override adds is the
            // attribute metadata, which gives the action the "Set fill color" label under the
            // Rectangle category.
            base.SetBackgroundColor(color, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        /// <summary>
        /// SetOutlineColor
        /// </summary>
        /// <param name="color"></param>
        /// <param name="dDuration"></param>
        /// <param name="eTweeningTypes"></param>
        /// <param name="nRunningCount"></param>
        /// <param name="eRepeatBehavior"></param>
        /// <param name="dDelayBeforeRepeat"></param>
        /// <param name="bResetAtEnd"></param>
        [IFWComposer(Category = "Rectangle", SubCategory = " ", Family = " ", DisplayedName = "Set outline color", Description = "Set outline color.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Set outline color.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "BorderColor" })]
        public override void SetBorderColor(
            [IFWViewModelInterfaceMethodArgument(Description = "Outline color", DefaultValueResourceName = "DEFAULT_FONT_COLOR", DefaultValueResourceType = typeof(IFWMediaParametersDefaultValues))]
            [IFWComposer(DisplayedName = "Outline color")]
            IFWColor color,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = default(IFWTweeningTypes))]
            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWDefaultValues.REPEAT_BEHAVIOR)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // Forwards unchanged to the base implementation. The attributes mark BorderColor as
            // the property this animated action affects.
            base.SetBorderColor(color, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        /// <summary>
        /// SetOutlineThickness
        /// </summary>
        /// <param name="thickness"></param>
        /// <param name="dDuration"></param>
        /// <param name="eTweeningTypes"></param>
        /// <param name="nRunningCount"></param>
        /// <param name="eRepeatBehavior"></param>
        /// <param name="dDelayBeforeRepeat"></param>
        /// <param name="bResetAtEnd"></param>
        [IFWComposer(Category = "Rectangle", SubCategory = " ", Family = " ", DisplayedName = "Set outline thickness", Description = "Set outline thickness.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Set outline thickness.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "BorderThickness" })]
        public override void SetBorderThickness(
            [IFWViewModelInterfaceMethodArgument(Description = "Outline thickness", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Outline thickness")]
            [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
            double thickness,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = default(IFWTweeningTypes))]
            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWDefaultValues.REPEAT_BEHAVIOR)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // Forwards unchanged. The 0 to 50 constraint on thickness is declared here as
            // metadata; this body applies no check of its own.
            base.SetBorderThickness(thickness, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        /// <summary>
        /// Unlike the three actions above, this method has no base implementation. It animates
        /// CornerRadius through a scheduled task instead of assigning the property.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Set radius.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "CornerRadius" })]
        [IFWComposer(Category = "Rectangle", SubCategory = " ", Family = " ", DisplayedName = "Set radius", Description = "Set radius.", IsBrowsable = true)]
        public void SetCornerRadius(
            [IFWViewModelInterfaceMethodArgument(Description = "Radius", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Radius")]
            [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
            double radius,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = default(IFWTweeningTypes))]
            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWDefaultValues.REPEAT_BEHAVIOR)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // Durations given in seconds are converted to TimeSpan ticks of 100 ns each. The
            // default 0.5 s duration becomes 5,000,000 ticks, and a 0 s repeat delay becomes 0
            // ticks. The target is named by a string literal, so the compiler does not check it
            // against the CornerRadius property.
            IFWDoubleAnimationTask task = new IFWDoubleAnimationTask(
                0L,
                this,
                "CornerRadius",
                radius,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                null,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);

            // The method does no animating itself. It only hands the task to the scheduler service
            // resolved from ServicesLocator, and when the radius changes is up to that service.
            this.ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(task);
        }
        #endregion
    }
}
