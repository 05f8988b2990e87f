/*
 * An abstract view-model base for shapes that extends IFWAssetViewVM<T> with style settings:
 * outline thickness and color, fill color, a flat/volume switch and a set of shadow parameters,
 * each tagged with composer and view-model interface attributes. Every property setter runs the
 * same pipeline: a virtual Validate…Change check, the field store, a virtual Handle…Changed hook,
 * NotifyPropertyChanged with the property name, then a typed …Changed event carrying old and new
 * values. HandleFlatChanged is the only hook with a body; it keeps both volume visibilities equal
 * to the negation of Flat. Three action methods do not assign properties; they build an animation
 * task that names its target property as a string and queue it on the scheduler service from
 * ServicesLocator.
 */
using System;
using SellaNex.Animations;
using SellaNex.Animations.Tasks;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Medias.Common;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Shapes.AssetViews
{
    /// <summary>
    /// The generic constraint requires T to be a reference type implementing IIFWContract, and T is
    /// passed unchanged to the IFWAssetViewVM&lt;T&gt; base.
    /// </summary>
    [IFWGestureDefinition(Name = "Circle", DisplayedName = "Circle",
        Description = "",
        HasSpecifications = false, Category = "Gestures")]
    public abstract class IFWAbstractShapeViewVM<T> : IFWAssetViewVM<T>
        where T : class, IIFWContract
    {
        #region BorderThickness

        /// <summary>
        /// Starts at the double default of zero, so a new shape has a zero outline thickness.
        /// Because the field is protected, a derived class that writes it directly skips
        /// validation, the hook, the notification and the event.
        /// </summary>
        protected double m_refBorderThickness;

        /// <summary>
        /// The range constraint is composer metadata only; the setter below never clamps, so
        /// assigning 80 stores 80 as long as validation accepts the change.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
        [IFWComposerAttribute(Description = "Indicates the thickness of the border", DisplayedName = "Outline thickness", Category = "Style", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public double BorderThickness
        {
            get { return m_refBorderThickness; }
            // Steps run in a fixed order: validate, store, hook, notify, raise. The hook runs
            // after the store so code inside it reads the new value. It runs before the
            // notification, so any properties it changes announce themselves before this one does.
            set
            {
                // The old value is captured before the field is overwritten, because the hook and
                // the typed event both need the previous value.
                double refOldValue = m_refBorderThickness;

                // When validation returns false, nothing happens: no store, no hook, no
                // notification and no event. Assigning the current value is therefore silent.
                if (ValidateBorderThicknessChange(refOldValue, value))
                {
                    m_refBorderThickness = value;
                    HandleBorderThicknessChanged(refOldValue, m_refBorderThickness);
                    // This string must match the property name exactly. Renaming the property
                    // without updating it leaves bound listeners waiting for a name that is never
                    // raised.
                    NotifyPropertyChanged("BorderThickness");
                    // The typed event fires last, after generic property-changed listeners have
                    // already been notified.
                    RaiseBorderThicknessChanged(refOldValue, m_refBorderThickness);
                }
            }
        }

        /// <summary>
        /// Subscribers get an IFWPropertyChangedEventArgs&lt;double&gt; holding the old and the new
        /// thickness.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> BorderThicknessChanged;

        /// <summary>
        /// Handlers are invoked only when at least one is subscribed; with none attached, no
        /// event-args object is allocated.
        /// </summary>
        protected void RaiseBorderThicknessChanged(double refOldValue, double refNewValue)
        {
            if (BorderThicknessChanged != null)
            {
                BorderThicknessChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Unlike ShadowDepth, ShadowBlurRadius and ShadowOpacity, which compare with exact !=,
        /// this check asks SellaNex.Maths.IFWMathHelper.Equal. A requested value that the helper
        /// judges equal to the current one is ignored. Overrides can also reject values for other
        /// reasons.
        /// </summary>
        protected virtual bool ValidateBorderThicknessChange(double refOldValue, double refRequestedValue)
        {
            return !SellaNex.Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// This is an empty extension point, called after the store and before notification. A
        /// derived class reacting to thickness changes overrides it rather than the setter.
        /// </summary>
        protected virtual void HandleBorderThicknessChanged(double refOldValue, double refNewValue)
        {

        }

        #endregion

        #region BorderColor
        /// <summary>
        /// The default outline color is built from a hex string. Each view model constructs its own
        /// IFWColor instance here rather than sharing one.
        /// </summary>
        protected IFWColor m_refBorderColor = new IFWColor("#FF000000");

        [IFWComposerAttribute(Description = "Indicates the border color of the shape", DisplayedName = "Outline color", Category = "Style", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public IFWColor BorderColor
        {
            get { return m_refBorderColor; }
            set
            {
                IFWColor refOldValue = m_refBorderColor;

                // If the same IFWColor instance is mutated and assigned back, old and new are the
                // same object, so whether this counts as a change depends on IFWColor's !=
                // operator.
                if (ValidateBorderColorChange(refOldValue, value))
                {
                    m_refBorderColor = value;
                    HandleBorderColorChanged(refOldValue, m_refBorderColor);
                    NotifyPropertyChanged("BorderColor");
                    RaiseBorderColorChanged(refOldValue, m_refBorderColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> BorderColorChanged;

        protected void RaiseBorderColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (BorderColorChanged != null)
            {
                BorderColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateBorderColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // The result depends on how IFWColor defines !=. If the operator is not overloaded,
            // this is reference comparison, so two separately built colors with equal components
            // still count as a change.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleBorderColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {

        }

        #endregion

        #region BackgroundColor

        /// <summary>
        /// The default fill color is built from a hex string, again as a separate instance per view
        /// model.
        /// </summary>
        protected IFWColor m_refBackgroundColor = new IFWColor("#66666666");

        [IFWComposerAttribute(Description = "Indicates the fill color of the shape", DisplayedName = "Fill color", Category = "Style", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public IFWColor BackgroundColor
        {
            get { return m_refBackgroundColor; }
            set
            {
                IFWColor refOldValue = m_refBackgroundColor;

                if (ValidateBackgroundColorChange(refOldValue, value))
                {
                    m_refBackgroundColor = value;
                    HandleBackgroundColorChanged(refOldValue, m_refBackgroundColor);
                    NotifyPropertyChanged("BackgroundColor");
                    RaiseBackgroundColorChanged(refOldValue, m_refBackgroundColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged;

        protected void RaiseBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (BackgroundColorChanged != null)
            {
                BackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This uses the same != rule as BorderColor, so the same reference-versus-value caveat
        /// applies to fill colors.
        /// </summary>
        protected virtual bool ValidateBackgroundColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }

        #endregion

        #region Flat

        /// <summary>
        /// Flat starts true while both volume fields start false, which already matches the rule
        /// HandleFlatChanged keeps (volume visible == !Flat). Field initializers do not run the
        /// hook, so that starting agreement rests on these defaults alone.
        /// </summary>
        protected bool m_refFlat = true;

        [IFWComposerAttribute(DisplayedName = "Flat", Category = "Style", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public bool Flat
        {
            get { return m_refFlat; }
            set
            {
                bool refOldValue = m_refFlat;

                // Trace: Flat is true and false is assigned. Validation passes (true != false),
                // the field becomes false, and HandleFlatChanged sets both volume flags to true,
                // each through its own setter. Only then are "Flat" and FlatChanged raised.
                if (ValidateFlatChange(refOldValue, value))
                {
                    m_refFlat = value;
                    HandleFlatChanged(refOldValue, m_refFlat);
                    NotifyPropertyChanged("Flat");
                    RaiseFlatChanged(refOldValue, m_refFlat);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> FlatChanged;

        protected void RaiseFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (FlatChanged != null)
            {
                FlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateFlatChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Both volume visibilities are driven from Flat: a flat shape hides both volumes, and a
        /// non-flat shape shows both. Overriding this hook without calling base breaks that
        /// coupling.
        /// </summary>
        protected virtual void HandleFlatChanged(bool refOldValue, bool refNewValue)
        {
            // Each assignment goes through the full IsVolume1Visible setter, so its notification
            // and typed event fire inside Flat's setter, ahead of Flat's own notification. If the
            // volume flag already equals !Flat, its validation rejects the assignment and nothing
            // is raised for it.
            IsVolume1Visible = !refNewValue;
            IsVolume2Visible = !refNewValue;
        }

        #endregion

        #region Volume1Visibility
        /// <summary>
        /// Writing this field directly bypasses the Flat coupling and the change notifications.
        /// Going through IsVolume1Visible keeps listeners informed.
        /// </summary>
        protected bool m_refIsVolume1Visible;

        /// <summary>
        /// This property is hidden from composer browsing (IsBrowsable is false) but still marked
        /// as a view-model interface property. In this class its only writer is HandleFlatChanged.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates whether the Volume 1 is visible", DisplayedName = "Volume 1 visibility", Category = "Style", IsBrowsable = false)]
        public bool IsVolume1Visible
        {
            get { return m_refIsVolume1Visible; }
            set
            {
                bool refOldValue = m_refIsVolume1Visible;

                if (ValidateIsVolume1VisibleChange(refOldValue, value))
                {
                    m_refIsVolume1Visible = value;
                    HandleIsVolume1VisibleChanged(refOldValue, m_refIsVolume1Visible);
                    NotifyPropertyChanged("IsVolume1Visible");
                    RaiseIsVolume1VisibleChanged(refOldValue, m_refIsVolume1Visible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsVolume1VisibleChanged;

        protected void RaiseIsVolume1VisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsVolume1VisibleChanged != null)
            {
                IsVolume1VisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsVolume1VisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsVolume1VisibleChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region Volume2Visibility
        /// <summary>
        /// This field is the second volume flag and is kept in step with the first by
        /// HandleFlatChanged. It starts false, matching Flat's true default.
        /// </summary>
        protected bool m_refIsVolume2Visible;

        /// <summary>
        /// Like the first volume flag, it is not browsable in the composer and is set from
        /// HandleFlatChanged.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates whether volume 2 is visible", DisplayedName = "Volume 2 visibility", Category = "Style", IsBrowsable = false)]
        public bool IsVolume2Visible
        {
            get { return m_refIsVolume2Visible; }
            set
            {
                bool refOldValue = m_refIsVolume2Visible;

                if (ValidateIsVolume2VisibleChange(refOldValue, value))
                {
                    m_refIsVolume2Visible = value;
                    HandleIsVolume2VisibleChanged(refOldValue, m_refIsVolume2Visible);
                    NotifyPropertyChanged("IsVolume2Visible");
                    RaiseIsVolume2VisibleChanged(refOldValue, m_refIsVolume2Visible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsVolume2VisibleChanged;

        protected void RaiseIsVolume2VisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsVolume2VisibleChanged != null)
            {
                IsVolume2VisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsVolume2VisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsVolume2VisibleChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region ShadowVisibility

        /// <summary>
        /// The shadow starts hidden (the bool default). The depth, blur, color, direction and
        /// opacity below keep their values whether or not it is shown.
        /// </summary>
        protected bool m_refIsShadowVisible;

        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Shadow", Category = "Style", IsBrowsable = true)]
        public bool IsShadowVisible
        {
            get { return m_refIsShadowVisible; }
            set
            {
                bool refOldValue = m_refIsShadowVisible;

                if (ValidateIsShadowVisibleChange(refOldValue, value))
                {
                    m_refIsShadowVisible = value;
                    HandleIsShadowVisibleChanged(refOldValue, m_refIsShadowVisible);
                    NotifyPropertyChanged("IsShadowVisible");
                    RaiseIsShadowVisibleChanged(refOldValue, m_refIsShadowVisible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsShadowVisibleChanged;

        protected void RaiseIsShadowVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsShadowVisibleChanged != null)
            {
                IsShadowVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsShadowVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsShadowVisibleChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region ShadowDepth

        /// <summary>
        /// The default depth of 10 lies inside the 0 to 50 composer range declared on the property.
        /// </summary>
        protected double m_refShadowDepth = 10;

        /// <summary>
        /// As with BorderThickness, the range constraint is not enforced by the setter. This shadow
        /// setting, like the ones after it, is not browsable in the composer.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
        [IFWComposerAttribute(Description = "Indicates the depth of shadow projection", DisplayedName = "Shadow depth", Category = "Style", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public double ShadowDepth
        {
            get { return m_refShadowDepth; }
            set
            {
                double refOldValue = m_refShadowDepth;

                if (ValidateShadowDepthChange(refOldValue, value))
                {
                    m_refShadowDepth = value;
                    HandleShadowDepthChanged(refOldValue, m_refShadowDepth);
                    NotifyPropertyChanged("ShadowDepth");
                    RaiseShadowDepthChanged(refOldValue, m_refShadowDepth);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ShadowDepthChanged;

        protected void RaiseShadowDepthChanged(double refOldValue, double refNewValue)
        {
            if (ShadowDepthChanged != null)
            {
                ShadowDepthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This uses exact floating-point comparison, so any bit-level difference, however small,
        /// counts as a change and fires notifications.
        /// </summary>
        protected virtual bool ValidateShadowDepthChange(double refOldValue, double refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleShadowDepthChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region ShadowBlurRadius

        /// <summary>
        /// The default blur radius of 10 sits inside the declared 0 to 200 range, which the setter
        /// does not enforce.
        /// </summary>
        protected double m_refShadowBlurRadius = 10;

        [IFWComposerRangeConstraint(Min = 0, Max = 200, Precision = 1)]
        [IFWComposerAttribute(Description = "Indicates the blur radius for shadow effect", DisplayedName = "Shadow blur radius", Category = "Style", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public double ShadowBlurRadius
        {
            get { return m_refShadowBlurRadius; }
            set
            {
                double refOldValue = m_refShadowBlurRadius;

                if (ValidateShadowBlurRadiusChange(refOldValue, value))
                {
                    m_refShadowBlurRadius = value;
                    HandleShadowBlurRadiusChanged(refOldValue, m_refShadowBlurRadius);
                    NotifyPropertyChanged("ShadowBlurRadius");
                    RaiseShadowBlurRadiusChanged(refOldValue, m_refShadowBlurRadius);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ShadowBlurRadiusChanged;

        protected void RaiseShadowBlurRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ShadowBlurRadiusChanged != null)
            {
                ShadowBlurRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateShadowBlurRadiusChange(double refOldValue, double refRequestedValue)
        {
            // This uses exact != comparison like ShadowDepth, not the helper used by
            // BorderThickness and ShadowDirection.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleShadowBlurRadiusChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region ShadowColor

        /// <summary>
        /// The shadow color default is built from a hex string, as a separate instance per view
        /// model. It is compared with IFWColor's != like the other colors.
        /// </summary>
        protected IFWColor m_refShadowColor = new IFWColor("#FF000000");

        [IFWComposerAttribute(Description = "Indicates the color of the shadow", DisplayedName = "Shadow color", Category = "Style", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public IFWColor ShadowColor
        {
            get { return m_refShadowColor; }
            set
            {
                IFWColor refOldValue = m_refShadowColor;

                if (ValidateShadowColorChange(refOldValue, value))
                {
                    m_refShadowColor = value;
                    HandleShadowColorChanged(refOldValue, m_refShadowColor);
                    NotifyPropertyChanged("ShadowColor");
                    RaiseShadowColorChanged(refOldValue, m_refShadowColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> ShadowColorChanged;

        protected void RaiseShadowColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ShadowColorChanged != null)
            {
                ShadowColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateShadowColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleShadowColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }
        #endregion

        #region ShadowDirection

        /// <summary>
        /// The default is 315, within the declared 0 to 360 range. Values outside that range are
        /// stored unchanged by the setter.
        /// </summary>
        protected double m_refShadowDirection = 315;

        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates the angular direction of the shadow projection", DisplayedName = "Shadow direction", Category = "Style", IsBrowsable = false)]
        [IFWComposerRangeConstraint(Min = 0, Max = 360, Precision = 1)]
        public double ShadowDirection
        {
            get { return m_refShadowDirection; }
            set
            {
                double refOldValue = m_refShadowDirection;

                if (ValidateShadowDirectionChange(refOldValue, value))
                {
                    m_refShadowDirection = value;
                    HandleShadowDirectionChanged(refOldValue, m_refShadowDirection);
                    NotifyPropertyChanged("ShadowDirection");
                    RaiseShadowDirectionChanged(refOldValue, m_refShadowDirection);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ShadowDirectionChanged;

        protected void RaiseShadowDirectionChanged(double refOldValue, double refNewValue)
        {
            if (ShadowDirectionChanged != null)
            {
                ShadowDirectionChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateShadowDirectionChange(double refOldValue, double refRequestedValue)
        {
            // Like BorderThickness, direction changes are filtered through IFWMathHelper.Equal
            // rather than exact !=.
            return !SellaNex.Maths.IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        protected virtual void HandleShadowDirectionChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region ShadowOpacity
        /// <summary>
        /// The default opacity of 1 is the upper end of the declared 0 to 1 range, which has a
        /// precision of 0.1.
        /// </summary>
        protected double m_refShadowOpacity = 1;

        [IFWComposerRangeConstraint(Min = 0, Max = 1, Precision = 0.1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates the shadow opacity", DisplayedName = "Shadow opacity", Category = "Style", IsBrowsable = false)]
        public double ShadowOpacity
        {
            get { return m_refShadowOpacity; }
            set
            {
                double refOldValue = m_refShadowOpacity;

                if (ValidateShadowOpacityChange(refOldValue, value))
                {
                    m_refShadowOpacity = value;
                    HandleShadowOpacityChanged(refOldValue, m_refShadowOpacity);
                    NotifyPropertyChanged("ShadowOpacity");
                    RaiseShadowOpacityChanged(refOldValue, m_refShadowOpacity);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ShadowOpacityChanged;

        protected void RaiseShadowOpacityChanged(double refOldValue, double refNewValue)
        {
            if (ShadowOpacityChanged != null)
            {
                ShadowOpacityChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateShadowOpacityChange(double refOldValue, double refRequestedValue)
        {
            // This uses exact comparison, so an opacity of 0.3 and an accumulated 0.1+0.1+0.1 are
            // treated as different values and the assignment fires notifications.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleShadowOpacityChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region Actions

        /// <summary>
        /// ImpactedProperties names the property the queued task animates. It must stay in step
        /// with the string passed to the task below and with the real property name.
        /// </summary>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "BackgroundColor" })]
        [IFWViewModelInterfaceMethod(Description = "Set fill color.")]
        [IFWComposerAttribute(Category = "Style", SubCategory =" ", Family = " ", DisplayedName = "Set fill color", Description = "Set fill color.", IsBrowsable = true)]
        public virtual void SetBackgroundColor(
            [IFWComposerAttribute(DisplayedName = "Fill color")]
            [IFWViewModelInterfaceMethodArgument(Description = "Fill color", DefaultValueResourceName = "DEFAULT_FONT_COLOR", DefaultValueResourceType = typeof(IFWMediaParametersDefaultValues))]
            IFWColor color,
            [IFWComposerAttribute(DisplayedName = "Duration (in seconds)")]
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = .5)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,
            [IFWComposerAttribute(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            IFWTweeningTypes eTweeningTypes,
            [IFWComposerAttribute(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            long nRunningCount,
            [IFWComposerAttribute(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWComposerAttribute(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            double dDelayBeforeRepeat,
            [IFWComposerAttribute(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            bool bResetAtEnd
            )
        {
            // A null color schedules nothing and raises nothing; the call returns silently.
            if (color != null)
            {
                // The duration and repeat delay are converted from seconds to TimeSpan ticks of
                // 100 ns each. The 0.5 default becomes 5,000,000 ticks and a delay of 0 becomes 0.
                // A NaN duration makes TimeSpan.FromSeconds throw before any task exists. The
                // target is named by the "BackgroundColor" string, so renaming the property
                // requires changing this literal.
                var task = new IFWColorAnimationTask(0, this, "BackgroundColor", color, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
                // The scheduler is resolved from ServicesLocator on every call. The method returns
                // as soon as the task is queued and does not wait for the color to change.
                ServicesLocator.Resolve<SellaNex.Animations.IIFWTasksSchedulerService>().AddTask(task);
            }
        }

        /// <summary>
        /// This mirrors SetBackgroundColor but targets "BorderColor"; its argument defaults and
        /// repeat behavior are identical.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Set outline color.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "BorderColor" })]
        [IFWComposerAttribute(Category = "Style", SubCategory =" ", Family = " ", DisplayedName = "Set outline color", Description = "Set outline color.", IsBrowsable = true)]
        public virtual void SetBorderColor(
            [IFWViewModelInterfaceMethodArgument(Description = "Outline color", DefaultValueResourceName = "DEFAULT_FONT_COLOR", DefaultValueResourceType = typeof(IFWMediaParametersDefaultValues))]
            [IFWComposerAttribute(DisplayedName = "Outline color")]
            IFWColor color,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = .5)]
            [IFWComposerAttribute(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,
            [IFWComposerAttribute(DisplayedName = "Tweening type")]
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWComposerAttribute(DisplayedName = "Running count")]
            long nRunningCount,
            [IFWComposerAttribute(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWComposerAttribute(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            double dDelayBeforeRepeat,
            [IFWComposerAttribute(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            bool bResetAtEnd
            )
        {
            // As with the fill action, a null color is ignored without scheduling anything.
            if (color != null)
            {
                // The tick conversion works the same way as in the fill action: 2 seconds gives
                // 20,000,000 ticks. The "BorderColor" literal must match the property name.
                var task = new IFWColorAnimationTask(0, this, "BorderColor", color, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
                ServicesLocator.Resolve<SellaNex.Animations.IIFWTasksSchedulerService>().AddTask(task);
            }
        }

        /// <summary>
        /// This animates a double rather than a color, so it uses IFWDoubleAnimationTask. Its
        /// argument defaults to an outline thickness of 0.
        /// </summary>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "BorderThickness" })]
        [IFWViewModelInterfaceMethod(Description = "Set outline thickness.")]
        [IFWComposerAttribute(Category = "Style", SubCategory =" ", Family = " ", DisplayedName = "Set outline thickness", Description = "Set outline thickness.", IsBrowsable = true)]
        public virtual void SetBorderThickness(
            [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
            [IFWComposerAttribute(DisplayedName = "Outline thickness")]
            [IFWViewModelInterfaceMethodArgument(Description = "Outline thickness", DefaultValue = 0)]
            double thickness,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = .5)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWComposerAttribute(DisplayedName = "Duration (in seconds)")]
            double dDuration,
            [IFWComposerAttribute(DisplayedName = "Tweening type")]
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            IFWTweeningTypes eTweeningTypes,
            [IFWComposerAttribute(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            long nRunningCount,
            [IFWComposerAttribute(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWComposerAttribute(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            double dDelayBeforeRepeat,
            [IFWComposerAttribute(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            bool bResetAtEnd
            )
        {
            // A double cannot be null, so unlike the color actions there is no guard. The 0 to 50
            // constraint on the thickness argument is composer metadata, so a value like 80
            // reaches the task unchanged. The "BorderThickness" literal must match the property
            // name.
            IFWDoubleAnimationTask task = new IFWDoubleAnimationTask(0, this, "BorderThickness", thickness, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
            // The task is queued and the method returns at once; the thickness changes only as the
            // scheduler runs the task.
            ServicesLocator.Resolve<SellaNex.Animations.IIFWTasksSchedulerService>().AddTask(task);
        }
        #endregion
    }
}
