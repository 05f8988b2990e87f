/*
 * Holds the formatting state of a text asset view as a view model. That state is colour, size,
 * typeface, bold, italic, underline, line wrap and two alignments, each kept in a protected field
 * behind a property. Every setter follows one path: check the requested value, store it,
 * optionally run a Handle hook, call NotifyPropertyChanged with the property name, then raise a
 * typed changed event carrying the old and new values. Font, Bold and Italic feed two derived
 * properties, ResultingFontWeight and ResultingFontStyle, which are recomputed whenever any of
 * those three changes. The Set methods are composer actions; colour and size changes are queued as
 * animation tasks on a scheduler resolved from ServicesLocator instead of being assigned directly.
 */
namespace SellaNex.Assets.Medias.AssetViews
{
    using SellaNex.Animations;
    using SellaNex.Animations.Tasks;
    using SellaNex.Animations.Tweening;
    using SellaNex.Assets.AssetViews;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Medias.Common;
    using SellaNex.Assets.Medias.Contracts;
    using SellaNex.Attributes;
    using SellaNex.Common;
    using SellaNex.Helpers;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using System;
    using System.Windows;

    /// <summary>
    /// View model for the default text view of any asset bound to IIFWTextContract. Consumers bind
    /// to the public properties or subscribe to the per-property changed events. Subclasses can
    /// change behaviour through the virtual Validate and Handle methods.
    /// </summary>
    [IFWComposer(DisplayedName = "Default", IsBrowsable = true), IFWAssetViewDefinition(Name = "DefaultText", ContractType = typeof(IIFWTextContract))]
    public class IFWDefaultTextViewVM : IFWAssetViewVM<IIFWTextContract>
    {
        /// <summary>
        /// Lower bound of the font size interval, enforced by the range attributes and
        /// ValidateFontSizeChange.
        /// </summary>
        private const int c_nFONTSIZE_MINIMUM = 1;

        /// <summary>
        /// Upper bound of the font size interval, inclusive. It is shared by the FontSize range
        /// attribute, the SetFontSize parameter constraint and ValidateFontSizeChange, so changing
        /// it here moves all three together.
        /// </summary>
        private const int c_nFONTSIZE_MAXIMUM = 0x666;

        /// <summary>
        /// Starts as the colour parsed from this literal string, so a freshly created view has a
        /// colour even before any binding assigns one.
        /// </summary>
        protected IFWColor m_refFontColor = new IFWColor("#FFFFFFFF");

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Font color", IsBrowsable = true, Category = "Text")]
        public IFWColor FontColor
        {
            get
            {
                return this.m_refFontColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refFontColor;
                // Validation runs before the field is touched, so a rejected colour leaves the
                // stored value as it was and fires neither the property notification nor
                // FontColorChanged.
                if (this.ValidateFontColorChange(refOldValue, value))
                {
                    this.m_refFontColor = value;
                    // NotifyPropertyChanged is called before the typed event, and both run after
                    // the field is stored, so any listener reading FontColor sees the new value.
                    this.NotifyPropertyChanged("FontColor");
                    this.RaiseFontColorChanged(refOldValue, this.m_refFontColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> FontColorChanged;

        /// <summary>
        /// Does nothing when no handler is attached; otherwise passes the old and new colours in
        /// one event args object.
        /// </summary>
        protected void RaiseFontColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.FontColorChanged != null)
            {
                this.FontColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Rejects null without logging, and rejects a colour whose string form does not match
        /// IFWColor.ColorRegex, logging that case at Medium priority. Every other colour passes,
        /// including one equal to the current value, so reassigning the same colour still notifies
        /// and raises FontColorChanged.
        /// </summary>
        protected virtual bool ValidateFontColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            if (refRequestedValue == null)
            {
                return false;
            }

            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.Medium);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Defaults to 12, the same as the DefaultValue on the SetFontSize value parameter.
        /// </summary>
        protected int m_refFontSize = 12;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Font size", IsBrowsable = true, Category = "Text")]
        [IFWComposerRangeConstraint(Min = c_nFONTSIZE_MINIMUM, Max = c_nFONTSIZE_MAXIMUM, Precision = 1d)]
        public int FontSize
        {
            get
            {
                return this.m_refFontSize;
            }
            set
            {
                int refOldValue = this.m_refFontSize;
                // The int values widen implicitly to the double parameters of
                // ValidateFontSizeChange. For example, assigning 0 is logged and rejected because
                // 0 is below the minimum of 1, while assigning 12 is accepted.
                if (this.ValidateFontSizeChange(refOldValue, value))
                {
                    this.m_refFontSize = value;
                    this.NotifyPropertyChanged("FontSize");
                    // There is no Handle hook for size. Nothing else in this class is derived from
                    // FontSize, so notifying and raising the event completes the change.
                    this.RaiseFontSizeChanged(refOldValue, this.m_refFontSize);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> FontSizeChanged;

        /// <summary>
        /// Invokes FontSizeChanged only when at least one handler is attached.
        /// </summary>
        protected void RaiseFontSizeChanged(int refOldValue, int refNewValue)
        {
            if (FontSizeChanged != null)
            {
                FontSizeChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Both bounds are inclusive: 1 and the maximum itself are accepted. An equal value is not
        /// filtered, so setting the current size again still notifies.
        /// </summary>
        protected virtual bool ValidateFontSizeChange(double refOldValue, double refRequestedValue)
        {
            // This logs the rejection only. The value that decides the outcome comes from the
            // return below.
            if (refRequestedValue < c_nFONTSIZE_MINIMUM || refRequestedValue > c_nFONTSIZE_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Font size is not within the interval [" + c_nFONTSIZE_MINIMUM + "," + c_nFONTSIZE_MAXIMUM + "]", IFWLogPriority.Medium);
            }
            return ((refRequestedValue >= c_nFONTSIZE_MINIMUM) && (refRequestedValue <= c_nFONTSIZE_MAXIMUM));
        }

        /// <summary>
        /// Starts from IFWFontHelper.DefaultTypeface; ResultingFontWeight and ResultingFontStyle
        /// start at Normal and are only brought in line with the typeface once a Font, Bold or
        /// Italic change triggers a recompute.
        /// </summary>
        protected IFWTypeface m_refFont = IFWFontHelper.DefaultTypeface;

        [IFWComposer(Description = "Indicates the font of the text", DisplayedName = "Font", Category = "Text", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public IFWTypeface Font
        {
            get
            {
                return this.m_refFont;
            }
            set
            {
                IFWTypeface refOldValue = this.m_refFont;
                // ValidateFontChange only filters out a value equal to the current one, so null
                // can be stored here.
                if (this.ValidateFontChange(refOldValue, value))
                {
                    this.m_refFont = value;
                    // HandleFontChanged runs before the Font notification. As a result, the
                    // ResultingFontWeight and ResultingFontStyle notifications and events fire
                    // before Font's own, and a Font listener already sees the recomputed results.
                    this.HandleFontChanged(refOldValue, this.m_refFont);
                    this.NotifyPropertyChanged("Font");
                    this.RaiseFontChanged(refOldValue, this.m_refFont);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWTypeface> FontChanged;

        protected void RaiseFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            if (this.FontChanged != null)
            {
                this.FontChanged(this, new IFWPropertyChangedEventArgs<IFWTypeface>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Accepts any value that differs under the != operator, including null. ComputeFontWeight
        /// and ComputeFontStyle fall back to Normal when Font is null.
        /// </summary>
        protected virtual bool ValidateFontChange(IFWTypeface refOldValue, IFWTypeface refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// A typeface carries both a weight and a style, so both derived properties are recomputed
        /// here. Bold and Italic each recompute only the one they affect.
        /// </summary>
        protected virtual void HandleFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            this.ComputeFontWeight();
            this.ComputeFontStyle();
        }

        /// <summary>
        /// Derived value, not set by consumers. It holds what IFWFontHelper.ComputeFontWeight
        /// returns for the current typeface weight and the Bold flag.
        /// </summary>
        protected FontWeight m_refResultingFontWeight = FontWeights.Normal;

        public FontWeight ResultingFontWeight
        {
            get
            {
                return this.m_refResultingFontWeight;
            }
            // The setter is protected; in this class only ComputeFontWeight assigns it.
            protected set
            {
                FontWeight refOldValue = this.m_refResultingFontWeight;
                // Equal values are filtered, so a recompute that yields the same weight, for
                // example toggling Bold on a typeface whose weight does not change the result,
                // notifies nothing.
                if (this.ValidateResultingFontWeightChange(refOldValue, value))
                {
                    this.m_refResultingFontWeight = value;
                    this.HandleResultingFontWeightChanged(refOldValue, this.m_refResultingFontWeight);
                    this.NotifyPropertyChanged("ResultingFontWeight");
                    this.RaiseResultingFontWeightChanged(refOldValue, this.m_refResultingFontWeight);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<FontWeight> ResultingFontWeightChanged;

        protected void RaiseResultingFontWeightChanged(FontWeight refOldValue, FontWeight refNewValue)
        {
            if (ResultingFontWeightChanged != null)
            {
                ResultingFontWeightChanged(this, new IFWPropertyChangedEventArgs<FontWeight>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateResultingFontWeightChange(FontWeight refOldValue, FontWeight refRequestedValue)
        {
            return ((refOldValue != refRequestedValue));
        }

        /// <summary>
        /// Empty hook called after the weight is stored and before notification, for subclasses to
        /// override.
        /// </summary>
        protected virtual void HandleResultingFontWeightChanged(FontWeight refOldValue, FontWeight refNewValue)
        {
        }

        /// <summary>
        /// Derived value holding what IFWFontHelper.ComputeFontStyle returns for the current
        /// typeface style and the Italic flag.
        /// </summary>
        protected FontStyle m_refResultingFontStyle = FontStyles.Normal;

        public FontStyle ResultingFontStyle
        {
            get
            {
                return this.m_refResultingFontStyle;
            }
            // Only ComputeFontStyle assigns this in this class.
            protected set
            {
                FontStyle refOldValue = this.m_refResultingFontStyle;
                if (this.ValidateResultingFontStyleChange(refOldValue, value))
                {
                    this.m_refResultingFontStyle = value;
                    this.HandleResultingFontStyleChanged(refOldValue, this.m_refResultingFontStyle);
                    this.NotifyPropertyChanged("ResultingFontStyle");
                    this.RaiseResultingFontStyleChanged(refOldValue, this.m_refResultingFontStyle);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<FontStyle> ResultingFontStyleChanged;

        protected void RaiseResultingFontStyleChanged(FontStyle refOldValue, FontStyle refNewValue)
        {
            if (ResultingFontStyleChanged != null)
            {
                ResultingFontStyleChanged(this, new IFWPropertyChangedEventArgs<FontStyle>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateResultingFontStyleChange(FontStyle refOldValue, FontStyle refRequestedValue)
        {
            return ((refOldValue != refRequestedValue));
        }

        /// <summary>
        /// Empty hook called after the style is stored and before notification, for subclasses to
        /// override.
        /// </summary>
        protected virtual void HandleResultingFontStyleChanged(FontStyle refOldValue, FontStyle refNewValue)
        {
        }

        /// <summary>
        /// This flag is combined with the typeface weight to produce ResultingFontWeight; it is not
        /// shown on its own.
        /// </summary>
        protected bool m_refBold = false;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Bold", Category = "Text", IsBrowsable = true)]
        public bool Bold
        {
            get
            {
                return this.m_refBold;
            }
            set
            {
                bool refOldValue = this.m_refBold;
                if (this.ValidateBoldChange(refOldValue, value))
                {
                    this.m_refBold = value;
                    // Recomputes ResultingFontWeight before Bold is notified, so Bold listeners
                    // read an already updated weight.
                    this.HandleBoldChanged(refOldValue, this.m_refBold);
                    this.NotifyPropertyChanged("Bold");
                    this.RaiseBoldChanged(refOldValue, this.m_refBold);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> BoldChanged;

        protected void RaiseBoldChanged(bool refOldValue, bool refNewValue)
        {
            if (this.BoldChanged != null)
            {
                this.BoldChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateBoldChange(bool refOldValue, bool refRequestedValue)
        {
            // Only rejects an unchanged value, which keeps a repeated assignment from recomputing
            // or raising events.
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleBoldChanged(bool refOldValue, bool refNewValue)
        {
            this.ComputeFontWeight();
        }

        /// <summary>
        /// This flag is combined with the typeface style to produce ResultingFontStyle.
        /// </summary>
        protected bool m_refItalic = false;

        [IFWComposer(DisplayedName = "Italic", Category = "Text", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public bool Italic
        {
            get
            {
                return this.m_refItalic;
            }
            set
            {
                bool refOldValue = this.m_refItalic;
                if (this.ValidateItalicChange(refOldValue, value))
                {
                    this.m_refItalic = value;
                    this.HandleItalicChanged(refOldValue, this.m_refItalic);
                    this.NotifyPropertyChanged("Italic");
                    this.RaiseItalicChanged(refOldValue, this.m_refItalic);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ItalicChanged;

        protected void RaiseItalicChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ItalicChanged != null)
            {
                this.ItalicChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateItalicChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Only the style depends on Italic, so the weight is left untouched.
        /// </summary>
        protected virtual void HandleItalicChanged(bool refOldValue, bool refNewValue)
        {
            this.ComputeFontStyle();
        }

        /// <summary>
        /// Defaults to false. The equality check is written inline in the setter, so unlike Bold
        /// there is no virtual hook a subclass can use to veto a change.
        /// </summary>
        protected bool m_refUnderline;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Underline", IsBrowsable = true, Category = "Text")]
        public bool Underline
        {
            get
            {
                return this.m_refUnderline;
            }
            set
            {
                bool refOldValue = this.m_refUnderline;
                // Only a real change is stored and announced; assigning the current value does
                // nothing.
                if (this.m_refUnderline != value)
                {
                    this.m_refUnderline = value;
                    this.NotifyPropertyChanged("Underline");
                    this.RaiseUnderlineChanged(refOldValue, this.m_refUnderline);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> UnderlineChanged;

        protected void RaiseUnderlineChanged(bool refOldValue, bool refNewValue)
        {
            if (this.UnderlineChanged != null)
            {
                this.UnderlineChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Defaults to true. SetFontStyle's lineWrap parameter defaults to false, so calling that
        /// action with its defaults turns wrapping off.
        /// </summary>
        protected bool m_refLineWrap = true;

        [IFWComposer(DisplayedName = "Line wrap", IsBrowsable = true, Category = "Text")]
        [IFWViewModelInterfaceProperty]
        public bool LineWrap
        {
            get
            {
                return this.m_refLineWrap;
            }
            set
            {
                bool refOldValue = this.m_refLineWrap;
                // Compared inline like Underline, with no overridable validation or Handle step.
                if (this.m_refLineWrap != value)
                {
                    this.m_refLineWrap = value;
                    this.NotifyPropertyChanged("LineWrap");
                    this.RaiseLineWrapChanged(refOldValue, this.m_refLineWrap);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> LineWrapChanged;

        protected void RaiseLineWrapChanged(bool refOldValue, bool refNewValue)
        {
            if (this.LineWrapChanged != null)
            {
                this.LineWrapChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Starts at the enum's default value because the field has no initializer.
        /// </summary>
        protected IFWTextAlignment m_refAlignment;

        [IFWComposer(DisplayedName = "Horizontal alignment", IsBrowsable = true, Category = "Text")]
        [IFWViewModelInterfaceProperty]
        public IFWTextAlignment Alignment
        {
            get
            {
                return this.m_refAlignment;
            }
            set
            {
                IFWTextAlignment refOldValue = this.m_refAlignment;
                // Compared inline; equal values are ignored and nothing is raised.
                if (this.m_refAlignment != value)
                {
                    this.m_refAlignment = value;
                    this.NotifyPropertyChanged("Alignment");
                    this.RaiseAlignmentChanged(refOldValue, this.m_refAlignment);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWTextAlignment> AlignmentChanged;

        protected void RaiseAlignmentChanged(IFWTextAlignment refOldValue, IFWTextAlignment refNewValue)
        {
            if (this.AlignmentChanged != null)
            {
                this.AlignmentChanged(this, new IFWPropertyChangedEventArgs<IFWTextAlignment>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Starts at the enum's default value because the field has no initializer.
        /// </summary>
        protected IFWVerticalAlignment m_refVerticalAlignment;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates vertical alignment for text", DisplayedName = "Vertical alignment", Category = "Text", SubCategory = "Text", IsBrowsable = true)]
        public IFWVerticalAlignment VerticalAlignment
        {
            get
            {
                return this.m_refVerticalAlignment;
            }
            set
            {
                IFWVerticalAlignment refOldValue = this.m_refVerticalAlignment;
                // The virtual check below only filters equal values, but a subclass can override
                // it to restrict which alignments are allowed.
                if (this.ValidateVerticalAlignmentChange(refOldValue, value))
                {
                    this.m_refVerticalAlignment = value;
                    this.HandleVerticalAlignmentChanged(refOldValue, this.m_refVerticalAlignment);
                    this.NotifyPropertyChanged("VerticalAlignment");
                    this.RaiseVerticalAlignmentChanged(refOldValue, this.m_refVerticalAlignment);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWVerticalAlignment> VerticalAlignmentChanged;

        protected void RaiseVerticalAlignmentChanged(IFWVerticalAlignment refOldValue, IFWVerticalAlignment refNewValue)
        {
            if (this.VerticalAlignmentChanged != null)
            {
                this.VerticalAlignmentChanged(this, new IFWPropertyChangedEventArgs<IFWVerticalAlignment>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateVerticalAlignmentChange(IFWVerticalAlignment refOldValue, IFWVerticalAlignment refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty hook called after the value is stored and before notification.
        /// </summary>
        protected virtual void HandleVerticalAlignmentChanged(IFWVerticalAlignment refOldValue, IFWVerticalAlignment refNewValue)
        {
        }

        /// <summary>
        /// Returns a constant 0 for every instance of this view model.
        /// </summary>
        public override int EvaluateControlCreationPriority()
        {
            return 0;
        }

        /// <summary>
        /// Adds no cleanup of its own and defers entirely to the base class.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        [IFWViewModelInterfaceMethod(Description = "Change the font of the text.")]
        [IFWComposer(Category = "Text", SubCategory = "Font", Family = " ", DisplayedName = "Set font", Description = "Change the font of the text.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "Font" })]
        public void SetFont([IFWViewModelInterfaceMethodArgument(Description = "Font"), IFWComposer(DisplayedName = "Font")] IFWTypeface value)
        {
            // Goes through the Font setter, so the same equality filter and weight and style
            // recompute apply as for a direct assignment.
            this.Font = value;
        }

        [IFWViewModelInterfaceMethod(Description = "Change the color of the text.")]
        [IFWComposer(Category = "Text", SubCategory = "Font", Family = " ", DisplayedName = "Set font color", Description = "Change the color of the text.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "FontColor" })]
        public void SetFontColor([IFWViewModelInterfaceMethodArgument(Description = "Font color", DefaultValueResourceName = "DEFAULT_FONT_COLOR", DefaultValueResourceType = typeof(IFWMediaParametersDefaultValues)), IFWComposer(DisplayedName = "Font color")] IFWColor value,
                                                 [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d), IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration), IFWComposer(DisplayedName = "Duration (in seconds)")] double dDuration,
                                                 [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear), IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening), IFWComposer(DisplayedName = "Tweening type")] IFWTweeningTypes eTweeningTypes,
                                                 [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1), IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount), IFWComposer(DisplayedName = "Running count")] long nRunningCount,
                                                 [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue), IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior), IFWComposer(DisplayedName = "Repeat behavior")] IFWAnimationRepeatBehaviors eRepeatBehavior,
                                                 [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0), IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat), IFWComposer(DisplayedName = "Delay before repeat")] double dDelayBeforeRepeat,
                                                 [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false), IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd), IFWComposer(DisplayedName = "Reset at end")] bool bResetAtEnd)
        {
            // A null colour is ignored without logging, and no task is queued.
            if (value != null)
            {
                // The target property is named by the string "FontColor", as in the
                // ImpactedProperties list above, so renaming FontColor means updating both
                // strings. Durations are converted to ticks of 100 ns each: the default 0.5 s
                // becomes 5,000,000 ticks, and a 0 delay becomes 0 ticks.
                IFWColorAnimationTask refTask = new IFWColorAnimationTask(0, this, "FontColor",
                                                                          value, TimeSpan.FromSeconds(dDuration).Ticks,
                                                                          eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
                // The scheduler is resolved from ServicesLocator on every call. The task is only
                // added here, so FontColor changes when the scheduler runs it, not before this
                // method returns.
                this.ServicesLocator.Resolve<Animations.IIFWTasksSchedulerService>().AddTask(refTask);
            }
        }

        [IFWViewModelInterfaceMethod(Description = "Change the size of the text.")]
        [IFWComposer(Category = "Text", SubCategory = "Font", Family = " ", DisplayedName = "Set font size", Description = "Change the size of the text.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "FontSize" })]
        public void SetFontSize([IFWViewModelInterfaceMethodArgument(Description = "Font size", DefaultValue = 12), IFWComposer(DisplayedName = "Font size"), IFWComposerRangeConstraint(Min = c_nFONTSIZE_MINIMUM, Max = c_nFONTSIZE_MAXIMUM, Precision = 1d)] int value,
                                [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d), IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration), IFWComposer(DisplayedName = "Duration (in seconds)")] double dDuration,
                                [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear), IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening), IFWComposer(DisplayedName = "Tweening type")] IFWTweeningTypes eTweeningTypes,
                                [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1), IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount), IFWComposer(DisplayedName = "Running count")] long nRunningCount,
                                [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue), IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior), IFWComposer(DisplayedName = "Repeat behavior")] IFWAnimationRepeatBehaviors eRepeatBehavior,
                                [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0), IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat), IFWComposer(DisplayedName = "Delay before repeat")] double dDelayBeforeRepeat,
                                [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false), IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd), IFWComposer(DisplayedName = "Reset at end")] bool bResetAtEnd)
        {
            // Built the same way as the colour task, targeting "FontSize" by name. An int cannot
            // be null, so there is no guard, and this method does not check the value against the
            // range itself.
            IFWIntAnimationTask refTask = new IFWIntAnimationTask(0, this, "FontSize",
                                                                    value, TimeSpan.FromSeconds(dDuration).Ticks,
                                                                    eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
            this.ServicesLocator.Resolve<Animations.IIFWTasksSchedulerService>().AddTask(refTask);
        }

        [IFWViewModelInterfaceMethod(Description = "Change the style of the text.")]
        [IFWComposer(Category = "Text", SubCategory = "Font", Family = " ", DisplayedName = "Set font style", Description = "Change the style of the text.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "Bold", "Italic", "Underline", "LineWrap" })]
        public void SetFontStyle([IFWViewModelInterfaceMethodArgument(Description = "Bold", DefaultValue = false), IFWComposer(DisplayedName = "Bold")] bool bold,
                                 [IFWViewModelInterfaceMethodArgument(Description = "Italics", DefaultValue = false), IFWComposer(DisplayedName = "Italics")] bool italic,
                                 [IFWViewModelInterfaceMethodArgument(Description = "Underlined", DefaultValue = false), IFWComposer(DisplayedName = "Underlined")] bool underline,
                                 [IFWViewModelInterfaceMethodArgument(Description = "Line Wrap", DefaultValue = false), IFWComposer(DisplayedName = "Line Wrap")] bool lineWrap)
        {
            // Assigned one at a time through the setters, so each one that changes fires its own
            // notification and event. Bold recomputes the weight and Italic recomputes the style,
            // while unchanged flags stay silent.
            this.Bold = bold;
            this.Italic = italic;
            this.Underline = underline;
            this.LineWrap = lineWrap;
        }

        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        [IFWComposer(Category = "Snapshot", SubCategory = " ", Family = " ", DisplayedName = "Take Snapshot", Description = "Save a snapshot of the text for export.", IsBrowsable = true)]
        public override void TakeSnapshot()
        {
            // Adds nothing to the base behaviour; the override exists so the attributes above can
            // expose it as a composer action.
            base.TakeSnapshot();
        }

        #region Methods

        /// <summary>
        /// Called from HandleFontChanged and HandleItalicChanged. It feeds the current typeface
        /// style and the Italic flag to IFWFontHelper.ComputeFontStyle, and the result goes through
        /// the ResultingFontStyle setter so unchanged results raise nothing.
        /// </summary>
        protected void ComputeFontStyle()
        {
            // With no typeface, Normal is used as the base style, so the Italic flag still reaches
            // the helper.
            FontStyle refFontStyle = (this.Font != null) ? this.Font.Style : FontStyles.Normal;
            this.ResultingFontStyle = IFWFontHelper.ComputeFontStyle(refFontStyle, this.Italic);
        }

        /// <summary>
        /// Called from HandleFontChanged and HandleBoldChanged. It combines the typeface weight, or
        /// Normal when Font is null, with the Bold flag through IFWFontHelper.ComputeFontWeight.
        /// </summary>
        protected void ComputeFontWeight()
        {
            FontWeight refFontWeight = (this.Font != null) ? this.Font.Weight : FontWeights.Normal;
            this.ResultingFontWeight = IFWFontHelper.ComputeFontWeight(refFontWeight, this.Bold);
        }

        #endregion
    }
}
