/*
 * Draws a one-pixel vertical caret line over an adorned element and makes it blink by animating
 * the adorner's own Opacity. Callers place the caret through RelativePosition and toggle it with
 * Show and Hide. Each of these, like UpdateCaretBrush, stores state in a field and then calls
 * InvalidateVisual, so OnRender redraws from that state. The blink clock is built once and reused.
 * Show and every position change restart it, so the caret is fully opaque right after it appears
 * or moves.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SellaNex.Controls.Common
{
    public class CaretAdorner : Adorner
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="adornedElement"></param>
        public CaretAdorner(UIElement adornedElement) : base(adornedElement) {}

        #endregion

        #region Methods overridding

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Some arbitrary drawing implements.
            if (m_isVisible)
            {
                // The pen is rebuilt on each render from m_caretBrush, so a brush set through
                // UpdateCaretBrush takes effect on the next redraw.
                var pen = new Pen(m_caretBrush, 1);

                var renderRect = new Rect(AdornedElement.RenderSize);

                // Just to make sure it is rendered aligned
                var rr = pen.Thickness / 2;
                // Guidelines offset by half the pen width snap the line to device pixels. With
                // thickness 1, a caret whose Left is 10 gets a guideline at 10.5, so the line
                // fills one pixel column instead of blurring across two.
                var gs = new GuidelineSet();
                gs.GuidelinesX.Add(RelativePosition.Left + rr);
                gs.GuidelinesX.Add(RelativePosition.Right + rr);
                gs.GuidelinesY.Add(RelativePosition.Top + rr);
                gs.GuidelinesY.Add(RelativePosition.Bottom + rr);
                drawingContext.PushGuidelineSet(gs);
                // Only the left edge of RelativePosition is drawn, from its top to its bottom, so
                // the rectangle's width affects the guidelines but not the visible line.
                drawingContext.DrawLine(pen, RelativePosition.TopLeft, RelativePosition.BottomLeft);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Hide Adorner
        /// </summary>
        public void Hide()
        {
            m_isVisible = false;
            // Passing visible false stops the blink clock, so the opacity no longer cycles while
            // the caret is hidden.
            SetBlinkAnimation(m_isVisible, false);
            InvalidateVisual();
        }

        /// <summary>
        /// Show Adorner
        /// </summary>
        public void Show()
        {
            m_isVisible = true;
            // positionChanged true makes the running clock restart at its first key frame, so the
            // caret shows at full opacity immediately.
            SetBlinkAnimation(m_isVisible, true);
            InvalidateVisual();
        }

        #endregion

        #region Property

        /// <summary>
        /// Get or set position
        /// </summary>
        public Rect RelativePosition
        {
            get { return m_refRelativePosition; }
            set
            {
                m_refRelativePosition = value;
                InvalidateVisual();
                // Restarting the blink on every move keeps the caret from landing in the
                // transparent half of the cycle right after it is repositioned.
                SetBlinkAnimation(true, true);
            }
        }

        #endregion Property

        #region Members

        private Rect m_refRelativePosition;
        private AnimationClock _blinkAnimationClock;
        private bool m_isVisible;
        private Brush m_caretBrush;
        
        #endregion Members

        #region Private methods

        /// <summary>
        /// Creates the opacity clock on first use and afterwards only starts or stops it. One cycle
        /// lasts twice blinkPeriod: with 500 ms, opacity is 1 from 0 to 500 ms and 0 from 500 to
        /// 1000 ms, repeating forever. The clock is rebuilt only when it is missing or its duration
        /// differs.
        /// </summary>
        private void SetBlinkAnimation(bool visible, bool positionChanged)
        {
            const int blinkPeriod = 500;

            if (blinkPeriod > 0)
            {
                var duration = new Duration(TimeSpan.FromMilliseconds(blinkPeriod * 2));

                if (_blinkAnimationClock == null || _blinkAnimationClock.Timeline.Duration != duration)
                {
                    // Discrete key frames switch opacity abruptly rather than fading. With
                    // BeginTime null, the clock runs only when its controller begins it, which
                    // happens just below.
                    var opacityAnimation = new DoubleAnimationUsingKeyFrames
                                                {
                                                    BeginTime = null,
                                                    RepeatBehavior = RepeatBehavior.Forever
                                                };
                    opacityAnimation.KeyFrames.Add(
                        new DiscreteDoubleKeyFrame(1.0, KeyTime.FromPercent(0)));
                    opacityAnimation.KeyFrames.Add(
                        new DiscreteDoubleKeyFrame(0.0, KeyTime.FromPercent(0.5)));

                    opacityAnimation.Duration = duration;

                    _blinkAnimationClock = opacityAnimation.CreateClock();
                    _blinkAnimationClock.Controller.Begin();

                    // Applying the clock to OpacityProperty makes the animated value take
                    // precedence over any local Opacity of the adorner.
                    ApplyAnimationClock(OpacityProperty, _blinkAnimationClock);
                }
            }
            else
            {
                if (_blinkAnimationClock != null)
                {
                    ApplyAnimationClock(OpacityProperty, null);
                    _blinkAnimationClock = null;
                }
            }

            if (_blinkAnimationClock != null)
            {
                if (visible)
                {
                    // Begin restarts the cycle from opacity 1. A clock that is already active
                    // keeps its phase unless the position changed.
                    if (_blinkAnimationClock.CurrentState != ClockState.Active || positionChanged)
                    {
                        _blinkAnimationClock.Controller.Begin();
                    }
                }
                else
                {
                    if (!visible)
                        _blinkAnimationClock.Controller.Stop();
                }
            }
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Replaces the caret color and redraws. OnRender reads m_caretBrush each time it builds
        /// the pen.
        /// </summary>
        internal void UpdateCaretBrush(Brush brush)
        {
            m_caretBrush = brush;
            InvalidateVisual();
        }
        #endregion
    }
}
