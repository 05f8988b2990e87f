/*
 * Reveals part of a foreground image in proportion to a value between a minimum and a maximum, in
 * one of four directions. UpdateGauge does the work, and it runs after the template is applied, on
 * Loaded, on SizeChanged, and whenever RatioValue, MinValue, MaxValue or GaugeDirectionValue
 * change. It limits the value, turns it into a clip rectangle (x, y, width, height) sized from the
 * foreground image's actual size, and then takes one of two paths. When UpdateRatioWithAnimation
 * is set, the rectangle is animated onto the PART_rctClip element through one reused storyboard.
 * Otherwise it is written to the AnimClipX, AnimClipY, AnimClipWidth and AnimClipHeight
 * properties. Dispose blocks both paths until a template is applied again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

using SellaNex.Assets.Medias.Common;

namespace SellaNex.Assets.Medias.Controls
{
    /// <summary>
    /// Both lookups in OnApplyTemplate use "as" and are null-checked, so a template without
    /// PART_ForegroundImage makes UpdateGauge do nothing, and one without PART_rctClip makes only
    /// the animated path do nothing.
    /// </summary>
    [TemplatePart(Name = "PART_ForegroundImage", Type = typeof(Image))]
    [TemplatePart(Name = "PART_rctClip", Type = typeof(Rectangle))]
    [TemplatePart(Name = "PART_BackgroundImage", Type = typeof(Image))]
    public class IFWLinearGauge : Control, IDisposable
    {
        #region Fields

        /// <summary>
        /// The ActualWidth and ActualHeight of this image define the full-scale clip rectangle;
        /// while it is null, UpdateGauge computes nothing.
        /// </summary>
        protected Image m_PART_ForegroundImage = null;
        /// <summary>
        /// Target of the four animations built in UpdateStoryboard. Its RenderTransform must be a
        /// TransformGroup whose child at index 3 is a TranslateTransform, because the X and Y
        /// animation paths address that child directly.
        /// </summary>
        protected Rectangle m_PART_rctClip = null;

        protected RectangleGeometry m_recClip = null;
        protected Rect m_Rect;

        /// <summary>
        /// One storyboard is reused for every animated update, with its children cleared and
        /// rebuilt on each call. It is null after Dispose, which disables both update paths.
        /// </summary>
        protected Storyboard m_stbClipAnim = null;

        /// <summary>
        /// Set by Dispose and reset by OnApplyTemplate; while it is true, UpdateStoryboard and
        /// UpdateWithoutAnimation return without doing anything.
        /// </summary>
        bool IsDisposing = false;
        #endregion //Fields

        #region Constructors

        static IFWLinearGauge()
        {
            // Makes the control look up the style keyed by its own type, which is where its
            // template and PART_ elements come from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWLinearGauge), new FrameworkPropertyMetadata(typeof(IFWLinearGauge)));
        }

        public IFWLinearGauge()
        {
            // Both events recompute the clip because the foreground image's actual size is 0
            // before layout and changes with each resize; without them the clip would keep stale
            // sizes.
            Loaded += OnLoaded;
            SizeChanged += OnSizeChanged;
        }

        #endregion //Constructors

        #region Events Handlers

        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateGauge();
        }
        protected void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateGauge();
        }

        #endregion //Events Handlers

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Clearing the flag and creating a new storyboard below lets a control that was
            // disposed work again once a template is applied.
            IsDisposing = false;

            m_PART_ForegroundImage = GetTemplateChild("PART_ForegroundImage") as Image;
            m_PART_rctClip = GetTemplateChild("PART_rctClip") as Rectangle;

            m_stbClipAnim = new Storyboard();

            // Runs at once so the clip matches the current properties as soon as the parts exist,
            // without waiting for Loaded or a property change.
            UpdateGauge();
        }

        public void DisposeLinearGauge()
        {

        }

        #region Properties

        #region BackgroundImage

        public static readonly DependencyProperty BackgroundImageProperty =
            DependencyProperty.Register("BackgroundImage",
                                        typeof(ImageSource),
                                        typeof(IFWLinearGauge),
                                        new FrameworkPropertyMetadata(null,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender));

        public ImageSource BackgroundImage
        {
            get { return (ImageSource)GetValue(BackgroundImageProperty); }
            set { SetValue(BackgroundImageProperty, value); }
        }

        #endregion //BackgroundImage

        #region ForegroundImage

        /// <summary>
        /// Changing this image does not call UpdateGauge itself; the clip is recomputed only on the
        /// next template application, Loaded, SizeChanged or tracked property change.
        /// </summary>
        public static readonly DependencyProperty ForegroundImageProperty =
            DependencyProperty.Register("ForegroundImage",
                                        typeof(ImageSource),
                                        typeof(IFWLinearGauge),
                                        new FrameworkPropertyMetadata(null,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender));
        public ImageSource ForegroundImage
        {
            get { return (ImageSource)GetValue(ForegroundImageProperty); }
            set { SetValue(ForegroundImageProperty, value); }
        }

        #endregion //ForegroundImage

        #region RatioValueProperty

        /// <summary>
        /// Stored as given, because CoerceRatioValue returns the value unchanged. The value is
        /// limited to MinValue..MaxValue only inside UpdateGauge, so the property can hold 150 with
        /// a maximum of 100.
        /// </summary>
        public static readonly DependencyProperty RatioValueProperty =
            DependencyProperty.Register("RatioValue", typeof(double), typeof(IFWLinearGauge),
                                        new FrameworkPropertyMetadata(0.0d,
                                                                      OnRatioValueChanged,
                                                                      CoerceRatioValue));

        public double RatioValue
        {
            get { return (double)GetValue(RatioValueProperty); }
            set { SetValue(RatioValueProperty, value); }
        }

        /// <summary>
        /// Forwards to the virtual instance overload so a derived class can change how the gauge
        /// reacts to a new value.
        /// </summary>
        static void OnRatioValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWLinearGauge)d;
            var oldRatioValue = (double)e.OldValue;
            var newRatioValue = source.RatioValue;
            source.OnRatioValueChanged(oldRatioValue, newRatioValue);
        }

        /// <summary>
        /// An override must call the base method or UpdateGauge itself, otherwise a new value will
        /// not move the clip.
        /// </summary>
        protected virtual void OnRatioValueChanged(double oldRatioValue, double newRatioValue)
        {
            UpdateGauge();
        }

        static object CoerceRatioValue(DependencyObject d, object value)
        {
            var source = (IFWLinearGauge)d;
            return (double)value;
        }

        #endregion //RatioValueProperty

        // We DON'T animate by default
        #region UpdateRatioWithAnimationProperty

        public static readonly DependencyProperty UpdateRatioWithAnimationProperty =
            DependencyProperty.Register("UpdateRatioWithAnimation", typeof(bool), typeof(IFWLinearGauge),
                                        new FrameworkPropertyMetadata(false,
                                                                      OnUpdateRatioWithAnimationChanged,
                                                                      CoerceUpdateRatioWithAnimation));

        public bool UpdateRatioWithAnimation
        {
            get { return (bool)GetValue(UpdateRatioWithAnimationProperty); }
            set { SetValue(UpdateRatioWithAnimationProperty, value); }
        }

        static void OnUpdateRatioWithAnimationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWLinearGauge)d;
            var oldUpdateRatioWithAnimation = (bool)e.OldValue;
            var newUpdateRatioWithAnimation = source.UpdateRatioWithAnimation;
            source.OnUpdateRatioWithAnimationChanged(oldUpdateRatioWithAnimation, newUpdateRatioWithAnimation);
        }

        /// <summary>
        /// This hook is empty, so toggling the flag does not refresh the gauge; the new mode takes
        /// effect on the next UpdateGauge call.
        /// </summary>
        protected virtual void OnUpdateRatioWithAnimationChanged(bool oldUpdateRatioWithAnimation, bool newUpdateRatioWithAnimation)
        {

        }

        static object CoerceUpdateRatioWithAnimation(DependencyObject d, object value)
        {
            var source = (IFWLinearGauge)d;
            return (bool)value;
        }

        #endregion //UpdateRatioWithAnimationProperty

        #region MinValueProperty

        /// <summary>
        /// MinValue 0 and MaxValue 100 by default make RatioValue a percentage. No coercion keeps
        /// the two apart or in order.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(IFWLinearGauge),
                                        new FrameworkPropertyMetadata(0.0d,
                                                                      OnMinValueChanged,
                                                                      CoerceMinValue));

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        static void OnMinValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWLinearGauge)d;
            var oldMinValue = (double)e.OldValue;
            var newMinValue = source.MinValue;

            source.OnMinValueChanged(oldMinValue, newMinValue);
        }

        protected virtual void OnMinValueChanged(double oldMinValue, double newMinValue)
        {
            UpdateGauge();
        }

        static object CoerceMinValue(DependencyObject d, object value)
        {
            var source = (IFWLinearGauge)d;
            return (double)value;
        }

        #endregion //MinValueProperty

        #region MaxValueProperty

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(IFWLinearGauge),
                                        new FrameworkPropertyMetadata(100.0d,
                                                                      OnMaxValueChanged,
                                                                      CoerceMaxValue));
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        static void OnMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWLinearGauge)d;
            var oldMaxValue = (double)e.OldValue;
            var newMaxValue = source.MaxValue;

            source.OnMaxValueChanged(oldMaxValue, newMaxValue);
        }

        protected virtual void OnMaxValueChanged(double oldMaxValue, double newMaxValue)
        {
            UpdateGauge();
        }

        static object CoerceMaxValue(DependencyObject d, object value)
        {
            var source = (IFWLinearGauge)d;
            return (double)value;
        }

        #endregion //MaxValueProperty

        #region GaugeDirectionValueProperty

        /// <summary>
        /// Selects which of the four clip layouts UpdateGauge computes. The switch there has no
        /// default branch, so any other enum value leaves the clip as it was.
        /// </summary>
        public static readonly DependencyProperty GaugeDirectionValueProperty =
            DependencyProperty.Register("GaugeDirectionValue", typeof(IFWGaugeDirection), typeof(IFWLinearGauge),
                                        new FrameworkPropertyMetadata(IFWGaugeDirection.LeftToRight,
                                                                      OnGaugeDirectionValueChanged,
                                                                      CoerceGaugeDirectionValue));

        public IFWGaugeDirection GaugeDirectionValue
        {
            get { return (IFWGaugeDirection)GetValue(GaugeDirectionValueProperty); }
            set { SetValue(GaugeDirectionValueProperty, value); }
        }

        static void OnGaugeDirectionValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWLinearGauge)d;
            var oldGaugeDirectionValue = (IFWGaugeDirection)e.OldValue;
            var newGaugeDirectionValue = source.GaugeDirectionValue;
            source.OnGaugeDirectionValueChanged(oldGaugeDirectionValue, newGaugeDirectionValue);
        }

        protected virtual void OnGaugeDirectionValueChanged(IFWGaugeDirection oldGaugeDirectionValue, IFWGaugeDirection newGaugeDirectionValue)
        {
            UpdateGauge();
        }

        static object CoerceGaugeDirectionValue(DependencyObject d, object value)
        {
            var source = (IFWLinearGauge)d;
            return (IFWGaugeDirection)value;
        }

        #endregion //GaugeDirectionValueProperty

        #region AnimClipX Property

        /// <summary>
        /// Written only by UpdateWithoutAnimation. Its change hook is empty and this class reads it
        /// nowhere else, so the class itself gives it no visual effect.
        /// </summary>
        public static readonly DependencyProperty AnimClipXProperty =
            DependencyProperty.Register("AnimClipX", typeof(double), typeof(IFWLinearGauge),
                                        new FrameworkPropertyMetadata(0.0d,
                                                                      OnAnimClipXChanged,
                                                                      CoerceAnimClipX));

        public double AnimClipX
        {
            get { return (double)GetValue(AnimClipXProperty); }
            set { SetValue(AnimClipXProperty, value); }
        }

        static void OnAnimClipXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWLinearGauge)d;
            var oldAnimClipX = (double)e.OldValue;
            var newAnimClipX = source.AnimClipX;
            source.OnAnimClipXChanged(oldAnimClipX, newAnimClipX);
        }

        protected virtual void OnAnimClipXChanged(double oldAnimClipX, double newAnimClipX)
        {
        }

        static object CoerceAnimClipX(DependencyObject d, object value)
        {
            var source = (IFWLinearGauge)d;
            return (double)value;
        }

        #endregion //AnimClipX Property

        #region AnimClipY Property

        /// <summary>
        /// Same role as AnimClipX for the top offset; for example, a BottomToTop gauge 40 high at
        /// 25% stores 30.
        /// </summary>
        public static readonly DependencyProperty AnimClipYProperty =
            DependencyProperty.Register("AnimClipY", typeof(double), typeof(IFWLinearGauge),
                                        new FrameworkPropertyMetadata(0.0d,
                                                                      OnAnimClipYChanged,
                                                                      CoerceAnimClipY));

        public double AnimClipY
        {
            get { return (double)GetValue(AnimClipYProperty); }
            set { SetValue(AnimClipYProperty, value); }
        }

        static void OnAnimClipYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWLinearGauge)d;
            var oldAnimClipY = (double)e.OldValue;
            var newAnimClipY = source.AnimClipY;
            source.OnAnimClipYChanged(oldAnimClipY, newAnimClipY);
        }

        protected virtual void OnAnimClipYChanged(double oldAnimClipY, double newAnimClipY)
        {
        }

        static object CoerceAnimClipY(DependencyObject d, object value)
        {
            var source = (IFWLinearGauge)d;
            return (double)value;
        }

        #endregion //AnimClipY Property

        #region AnimClipWidth Property

        /// <summary>
        /// Width of the non-animated clip; for example, a LeftToRight gauge 200 wide at 25% stores
        /// 50.
        /// </summary>
        public static readonly DependencyProperty AnimClipWidthProperty =
            DependencyProperty.Register("AnimClipWidth", typeof(double), typeof(IFWLinearGauge),
                                        new FrameworkPropertyMetadata(0.0d,
                                                                      OnAnimClipWidthChanged,
                                                                      CoerceAnimClipWidth));

        public double AnimClipWidth
        {
            get { return (double)GetValue(AnimClipWidthProperty); }
            set { SetValue(AnimClipWidthProperty, value); }
        }

        static void OnAnimClipWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWLinearGauge)d;
            var oldAnimClipWidth = (double)e.OldValue;
            var newAnimClipWidth = source.AnimClipWidth;
            source.OnAnimClipWidthChanged(oldAnimClipWidth, newAnimClipWidth);
        }

        protected virtual void OnAnimClipWidthChanged(double oldAnimClipWidth, double newAnimClipWidth)
        {
        }

        static object CoerceAnimClipWidth(DependencyObject d, object value)
        {
            var source = (IFWLinearGauge)d;
            return (double)value;
        }

        #endregion //AnimClipWidth Property

        #region AnimClipHeight Property

        /// <summary>
        /// Height of the non-animated clip; for example, a TopToBottom gauge 40 high at 25% stores
        /// 10.
        /// </summary>
        public static readonly DependencyProperty AnimClipHeightProperty =
            DependencyProperty.Register("AnimClipHeight", typeof(double), typeof(IFWLinearGauge),
                                        new FrameworkPropertyMetadata(0.0d,
                                                                      OnAnimClipHeightChanged,
                                                                      CoerceAnimClipHeight));

        public double AnimClipHeight
        {
            get { return (double)GetValue(AnimClipHeightProperty); }
            set { SetValue(AnimClipHeightProperty, value); }
        }

        static void OnAnimClipHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWLinearGauge)d;
            var oldAnimClipHeight = (double)e.OldValue;
            var newAnimClipHeight = source.AnimClipHeight;
            source.OnAnimClipHeightChanged(oldAnimClipHeight, newAnimClipHeight);
        }

        protected virtual void OnAnimClipHeightChanged(double oldAnimClipHeight, double newAnimClipHeight)
        {
        }

        static object CoerceAnimClipHeight(DependencyObject d, object value)
        {
            var source = (IFWLinearGauge)d;
            return (double)value;
        }

        #endregion //AnimClipHeight Property

        #endregion //Properties

        #region Animations

        /// <summary>
        /// Builds an animation with one key frame that moves TargetPART's X translation to
        /// TargetValue at EndTime seconds. The key frame has no easing function, so it interpolates
        /// linearly from whatever value the property holds when the storyboard begins.
        /// </summary>
        protected DoubleAnimationUsingKeyFrames TranslateXAnimation(DependencyObject TargetPART, Double StartTime = 0, Double EndTime = 1, Double TargetValue = 10)
        {
            DoubleAnimationUsingKeyFrames vTranslateAnimation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(vTranslateAnimation, TargetPART);

            Storyboard.SetTargetProperty(vTranslateAnimation, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.X)"));

            EasingDoubleKeyFrame vAnimFrame = new EasingDoubleKeyFrame(TargetValue, TimeSpan.FromSeconds(EndTime));
            if (vAnimFrame != null)
            {
                vTranslateAnimation.KeyFrames.Add(vAnimFrame);

                return vTranslateAnimation;
            }

            return null;
        }

        /// <summary>
        /// Same as TranslateXAnimation, but for the Y offset of the same TranslateTransform at
        /// index 3.
        /// </summary>
        protected DoubleAnimationUsingKeyFrames TranslateYAnimation(DependencyObject TargetPART, Double StartTime = 0, Double EndTime = 1, Double TargetValue = 10)
        {
            DoubleAnimationUsingKeyFrames vTranslateAnimation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(vTranslateAnimation, TargetPART);

            Storyboard.SetTargetProperty(vTranslateAnimation, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.Y)"));

            EasingDoubleKeyFrame vAnimFrame = new EasingDoubleKeyFrame(TargetValue, TimeSpan.FromSeconds(EndTime));
            if (vAnimFrame != null)
            {
                vTranslateAnimation.KeyFrames.Add(vAnimFrame);

                return vTranslateAnimation;
            }

            return null;
        }

        /// <summary>
        /// Animates the target's Width itself rather than a transform, so the clip element's layout
        /// size changes.
        /// </summary>
        protected DoubleAnimationUsingKeyFrames TranslateWidthAnimation(DependencyObject TargetPART, Double StartTime = 0, Double EndTime = 1, Double TargetValue = 10)
        {
            DoubleAnimationUsingKeyFrames vWidthAnimation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(vWidthAnimation, TargetPART);

            Storyboard.SetTargetProperty(vWidthAnimation, new PropertyPath("(FrameworkElement.Width)"));

            EasingDoubleKeyFrame vAnimFrame = new EasingDoubleKeyFrame(TargetValue, TimeSpan.FromSeconds(EndTime));
            if (vAnimFrame != null)
            {
                vWidthAnimation.KeyFrames.Add(vAnimFrame);

                return vWidthAnimation;
            }

            return null;
        }

        /// <summary>
        /// Height counterpart of TranslateWidthAnimation, with the same timing and linear key
        /// frame.
        /// </summary>
        protected DoubleAnimationUsingKeyFrames TranslateHeightAnimation(DependencyObject TargetPART, Double StartTime = 0, Double EndTime = 1, Double TargetValue = 10)
        {
            DoubleAnimationUsingKeyFrames vWidthAnimation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(vWidthAnimation, TargetPART);

            Storyboard.SetTargetProperty(vWidthAnimation, new PropertyPath("(FrameworkElement.Height)"));

            EasingDoubleKeyFrame vAnimFrame = new EasingDoubleKeyFrame(TargetValue, TimeSpan.FromSeconds(EndTime));
            if (vAnimFrame != null)
            {
                vWidthAnimation.KeyFrames.Add(vAnimFrame);

                return vWidthAnimation;
            }

            return null;
        }

        #endregion //Animations

        #region Methods

        /// <summary>
        /// Loaded, SizeChanged and the property callbacks stay wired after Dispose, so UpdateGauge
        /// still runs, but setting the flag and dropping the storyboard turns both update paths
        /// into no-ops. Only OnApplyTemplate undoes this.
        /// </summary>
        public void Dispose()
        {
            IsDisposing = true;

            if (m_stbClipAnim != null)
            {
                m_stbClipAnim.Stop();
                if (m_stbClipAnim.Children != null)
                {
                    m_stbClipAnim.Children.Clear();
                }
                m_stbClipAnim = null;
            }
        }

        /// <summary>
        /// Animates PART_rctClip to the given rectangle over one second. It acts only if the
        /// control is not disposed, the storyboard and clip element exist, the control is visible,
        /// and no argument is NaN. This class does not recompute when visibility changes, so a
        /// gauge that is hidden when its value changes keeps the old clip until the next recompute
        /// while visible.
        /// </summary>
        public void UpdateStoryboard(double dAnimClipX, double dAnimClipY, double dAnimClipWidth, double dAnimClipHeight)
        {
            if ((!IsDisposing) && (m_stbClipAnim != null) && (m_PART_rctClip != null) && (IsVisible) &&
                (!Double.IsNaN(dAnimClipX)) &&
                (!Double.IsNaN(dAnimClipY)) &&
                (!Double.IsNaN(dAnimClipWidth)) &&
                (!Double.IsNaN(dAnimClipHeight)) &&
                (m_stbClipAnim.Children != null))
            {
                // Clearing first discards the previous animations so only the four built below
                // run. Calling Begin again on a running storyboard uses the default
                // snapshot-and-replace handoff, so an interrupted animation continues from its
                // current position.
                m_stbClipAnim.Children.Clear();

                DoubleAnimationUsingKeyFrames vAnimation = TranslateXAnimation(m_PART_rctClip, 0, 1, dAnimClipX);
                if (vAnimation != null)
                {
                    m_stbClipAnim.Children.Add(vAnimation);
                }
                else return;

                vAnimation = TranslateYAnimation(m_PART_rctClip, 0, 1, dAnimClipY);
                if (vAnimation != null)
                {
                    m_stbClipAnim.Children.Add(vAnimation);
                }
                else return;

                vAnimation = TranslateWidthAnimation(m_PART_rctClip, 0, 1, dAnimClipWidth);
                if (vAnimation != null)
                {
                    m_stbClipAnim.Children.Add(vAnimation);
                }
                else return;

                vAnimation = TranslateHeightAnimation(m_PART_rctClip, 0, 1, dAnimClipHeight);
                if (vAnimation != null)
                {
                    m_stbClipAnim.Children.Add(vAnimation);
                }
                else return;

                m_stbClipAnim.Begin();
            }
        }

        /// <summary>
        /// Leaves PART_rctClip alone and stores the rectangle in the four AnimClip properties
        /// instead. Unlike the animated path it does not check for NaN or visibility, so NaN sizes
        /// are stored as they are.
        /// </summary>
        public void UpdateWithoutAnimation(double dAnimClipX, double dAnimClipY, double dAnimClipWidth, double dAnimClipHeight)
        {
            if ((!IsDisposing) && (m_stbClipAnim != null))
            {
                m_stbClipAnim.Stop();
                m_stbClipAnim.Children.Clear();

                AnimClipX = dAnimClipX;
                AnimClipY = dAnimClipY;
                AnimClipWidth = dAnimClipWidth;
                AnimClipHeight = dAnimClipHeight;
            }
        }

        /// <summary>
        /// Maps the value onto the foreground image's actual size. Take MinValue 0, MaxValue 100,
        /// RatioValue 25 and a 200 by 40 image, which gives a fraction of 25/100. LeftToRight then
        /// yields (0, 0, 50, 40), BottomToTop (0, 30, 200, 10), RightToLeft (150, 0, 200, 40) and
        /// TopToBottom (0, 0, 200, 10).
        /// </summary>
        public void UpdateGauge()
        {
            if (m_PART_ForegroundImage != null)
            {
                // Make sure ratio value is within min-max bounds
                double dGaugeRatioValue = RatioValue;
                // Only this local copy is limited; RatioValue keeps what was set. With MinValue 0
                // and MaxValue 100, a value of 150 draws full scale and -5 draws nothing. A NaN
                // RatioValue fails both comparisons and passes through as NaN.
                if (RatioValue < MinValue)
                    dGaugeRatioValue = MinValue;
                else if (RatioValue > MaxValue)
                    dGaugeRatioValue = MaxValue;

                // When MinValue equals MaxValue this span is 0 and the limited offset is also 0,
                // so each division below is 0/0 and gives NaN.
                double dMinMaxRatio = MaxValue - MinValue;
                double dMinValueCalcul = dGaugeRatioValue - MinValue;

                double dRatioWidth;
                double dRatioHeight;

                switch (GaugeDirectionValue)
                {
                    case IFWGaugeDirection.LeftToRight:
                        // Only the width scales and the origin stays at 0,0, so the revealed part
                        // grows from the left edge.
                        dRatioWidth = (dMinValueCalcul * m_PART_ForegroundImage.ActualWidth) / dMinMaxRatio;

                        if (UpdateRatioWithAnimation)
                            UpdateStoryboard(0, 0, dRatioWidth, m_PART_ForegroundImage.ActualHeight);
                        else
                            UpdateWithoutAnimation(0, 0, dRatioWidth, m_PART_ForegroundImage.ActualHeight);

                        break;
                    // The clip is shifted down by the unrevealed height, so the revealed strip is
                    // anchored to the bottom of the clip area and grows upward.
                    case IFWGaugeDirection.BottomToTop:
                        dRatioHeight = (dMinValueCalcul * m_PART_ForegroundImage.ActualHeight) / dMinMaxRatio;

                        if (UpdateRatioWithAnimation)
                            UpdateStoryboard(0, m_PART_ForegroundImage.ActualHeight - dRatioHeight, m_PART_ForegroundImage.ActualWidth, dRatioHeight);
                        else
                            UpdateWithoutAnimation(0, m_PART_ForegroundImage.ActualHeight - dRatioHeight, m_PART_ForegroundImage.ActualWidth, dRatioHeight);

                        break;
                    case IFWGaugeDirection.RightToLeft:
                        // X moves right by the revealed length while the width stays at the full
                        // image width. At 25% of 200 the rectangle starts at 150 and reaches past
                        // the right edge, so only its first 50 units overlap the image.
                        double dAnimClipX = (dMinValueCalcul * m_PART_ForegroundImage.ActualWidth) / dMinMaxRatio;

                        if (UpdateRatioWithAnimation)
                            UpdateStoryboard(m_PART_ForegroundImage.ActualWidth - dAnimClipX, 0, m_PART_ForegroundImage.ActualWidth, m_PART_ForegroundImage.ActualHeight);
                        else
                            UpdateWithoutAnimation(m_PART_ForegroundImage.ActualWidth - dAnimClipX, 0, m_PART_ForegroundImage.ActualWidth, m_PART_ForegroundImage.ActualHeight);

                        break;
                    // Same as LeftToRight on the vertical axis: only the height shrinks with the
                    // origin at 0, so the visible band is the top portion.
                    case IFWGaugeDirection.TopToBottom:
                        double dAnimClipY = (dMinValueCalcul * m_PART_ForegroundImage.ActualHeight) / dMinMaxRatio;

                        if (UpdateRatioWithAnimation)
                            UpdateStoryboard(0, 0, m_PART_ForegroundImage.ActualWidth, dAnimClipY);
                        else
                            UpdateWithoutAnimation(0, 0, m_PART_ForegroundImage.ActualWidth, dAnimClipY);

                        break;
                }

            }
        }
        #endregion //Methods

    }
}
