/*
 * A text box that hides the built-in caret and draws its own CaretAdorner over the template's
 * content host. The adorner is shown or hidden by the context focus state passed to
 * UpdateFocusVisualState, not by keyboard focus. Size, scroll and selection changes move the
 * adorner to the end of the selection. One queued Input-priority dispatcher operation then scrolls
 * the view so that point stays visible. The caret brush is CustomCaretBrush, or else the inverse
 * of the background colour.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using SellaNex.Focus;

namespace SellaNex.Controls.Common
{
    [TemplatePart(Name = "PART_Adorner", Type = typeof(AdornerLayer))]
    public class IFWMultiFocusTextBox : IFWTextBox, IInputableElement
    {
        /// <summary>
        /// Created in OnApplyTemplate and null until then, which is why every method that touches
        /// it checks for null first.
        /// </summary>
        private CaretAdorner m_refCaret;
        private AdornerLayer m_refAdornerLayer;

        /// <summary>
        /// The default is Black, so the inverted-background path of UpdateCaretBrush only runs when
        /// this property is explicitly set to null.
        /// </summary>
        public static readonly DependencyProperty CustomCaretBrushProperty =
            DependencyProperty.Register("CustomCaretBrush", typeof(Brush), typeof(IFWMultiFocusTextBox),
                                        new FrameworkPropertyMetadata(Brushes.Black, OnCustomCaretBrushChanged));

        public Brush CustomCaretBrush
        {
            get { return (Brush)GetValue(CustomCaretBrushProperty); }
            set { SetValue(CustomCaretBrushProperty, value); }
        }

        private static void OnCustomCaretBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWMultiFocusTextBox)d;
            var oldCustomCaretBrush = (Brush)e.OldValue;
            var newCustomCaretBrush = source.CustomCaretBrush;

            source.OnCustomCaretBrushChanged(oldCustomCaretBrush, newCustomCaretBrush);
        }

        protected virtual void OnCustomCaretBrushChanged(Brush oldCustomCaretBrush, Brush newCustomCaretBrush)
        {
            UpdateCaretBrush();
        }

        public IFWMultiFocusTextBox()
        {
            // A transparent native caret leaves the adorner as the only visible caret, while
            // keyboard editing still uses the real caret index.
            CaretBrush = Brushes.Transparent;
            SizeChanged += OnSizeChanged;
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
        }

        public void OnScrollChanged(object source, ScrollChangedEventArgs e)
        {
            // Set before the update so that a newly queued scroll operation skips ScrollToCaret
            // and does not pull the view back over a scroll that has just happened.
            bIgnoreScrollChange = true;
            UpdateCaretPosition();
        }

        protected void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCaretPosition();
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            UpdateCaretPosition();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Requires an adorner layer above the content host, since the layer is used without a
            // null check.
            m_refAdornerLayer = AdornerLayer.GetAdornerLayer(GetTemplateChild("PART_ContentHost") as FrameworkElement);
            m_refCaret = new CaretAdorner(GetTemplateChild("PART_ContentHost") as FrameworkElement);
            m_refAdornerLayer.Add(m_refCaret);

            // In case previous state doesn't receive any update (this may happen on first state applying)
            if (m_isFocusedInContext)
            {
                UpdateCaretBrush();
                m_refCaret.Show();
            }
            else
            {
                m_refCaret.Hide();
            }

            UpdateCaretPosition();
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Collapses the selection to its end, the same point where UpdateCaretPosition draws
            // the caret.
            Select(SelectionStart + SelectionLength, 0);
        }

        private bool m_isFocusedInContext = false;

        #region IInputableElement

        public override void UpdateFocusVisualState(bool isFocusedInContext)
        {
            base.UpdateFocusVisualState(isFocusedInContext);
            m_isFocusedInContext = isFocusedInContext;

            // Show caret
            if (isFocusedInContext) // Acquiring focus
            {
                UpdateCaretBrush();

                if (m_refCaret != null)
                {
                    m_refCaret.Show();
                }
            }
            else // Loosing focus
            {
                if (m_refCaret != null)
                {
                    m_refCaret.Hide();
                }

                // Losing context focus also drops the selection, so no highlighted text remains in
                // an unfocused box.
                SelectionLength = 0;
            }
        }

        #endregion

        private bool bIgnoreScrollChange = false;
        private DispatcherOperation m_refScrollToAssetOperation;

        private void UpdateCaretPosition()
        {
            if (m_refCaret == null) return;

            // When bounds are not computable use a safe "sub-function" to prevent direct carret IHM update from crashing
            Rect bounds;
            try
            {
                // GetRectFromCharacterIndex can throw when layout is not ready; the empty rect
                // then leaves the caret at its previous position.
                bounds = GetRectFromCharacterIndex(CaretIndex + SelectionLength);
            }
            catch (Exception)
            {
                bounds = Rect.Empty;
            }

            if (bounds != Rect.Empty)
            {
                var borders = BorderThickness;
                // Moves the rect left by the left plus the right border thickness; borders of 1
                // and 1 move it 2 units.
                bounds.Offset(-borders.Left - BorderThickness.Right, 0);
                m_refCaret.RelativePosition = bounds;
            }

            // Scroll to caret with prioritized operation
            if (m_refScrollToAssetOperation == null)
            {
                m_refScrollToAssetOperation = Dispatcher.BeginInvoke(new Action(() =>
                                                                                {
                                                                                    ScrollToCaret();

                                                                                    bIgnoreScrollChange = false;
                                                                                    m_refScrollToAssetOperation = null;
                                                                                }),
                                                                     DispatcherPriority.Input);
            }
            else // An item has been already registered within a scrolling operation
            {
                bIgnoreScrollChange = false;
            }
        }

        protected void ScrollToCaret()
        {
            if (!bIgnoreScrollChange)
            {
                Rect bounds = GetRectFromCharacterIndex(CaretIndex + SelectionLength);
                // Caret past the right edge: with offset 50, viewport 100, Left 120 and extent
                // 300, the new offset is min(50+24, 200) = 74, never below 0.
                if (bounds.Left >= ViewportWidth && ViewportWidth > 0)
                {
                    ScrollToHorizontalOffset(Math.Max(0, Math.Min(HorizontalOffset + (bounds.Left - ViewportWidth + 4), ExtentWidth - ViewportWidth)));
                }
                else if (bounds.Left < 0)
                {
                    // Caret left of the viewport: with Left -10 and offset 50, the offset becomes
                    // 36.
                    ScrollToHorizontalOffset(Math.Max(0, HorizontalOffset + bounds.Left - 4));
                }

                // The vertical checks mirror the horizontal ones, using the caret's bottom edge
                // against ViewportHeight.
                if (bounds.Top + bounds.Height > ViewportHeight && ViewportHeight > 0)
                {
                    ScrollToVerticalOffset(Math.Max(0, Math.Min(VerticalOffset + (bounds.Top - ViewportHeight + bounds.Height + 4), ExtentHeight - ViewportHeight)));
                }
                else if (bounds.Top <= 0)
                {
                    ScrollToVerticalOffset(Math.Max(0, VerticalOffset + bounds.Top - bounds.Height - 4));
                }
            }
        }

        private void UpdateCaretBrush()
        {
            if (m_refCaret == null) return;

            if (CustomCaretBrush != null) // Use custom brush as primary caret brush
            {
                m_refCaret.UpdateCaretBrush(CustomCaretBrush);
                return;
            }

            // Or if not apply the oppositve color of the container
            var backColor = GetValue(BackgroundProperty);
            Color color;

            // A missing background, or one that is not a solid brush, falls back to the system
            // window colour.
            if (backColor == null || backColor == DependencyProperty.UnsetValue || (!(backColor is SolidColorBrush)))
            {
                color = SystemColors.WindowColor;
            }
            else
            {
                var brush = (SolidColorBrush)backColor;
                color = brush.Color;
            }

            // Each channel is bitwise inverted; white (255,255,255) becomes black (0,0,0). FromRgb
            // makes the brush fully opaque, and Freeze makes it immutable before it is handed to
            // the adorner.
            var brushColor = new SolidColorBrush(Color.FromRgb((byte)~color.R, (byte)~color.G, (byte)~color.B));
            brushColor.Freeze();

            m_refCaret.UpdateCaretBrush(brushColor);
        }
    }
}
