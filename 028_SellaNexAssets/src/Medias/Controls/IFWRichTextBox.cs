/*
 * Keeps the caret of a rich text editor at a constant on-screen width and can select the word
 * around the caret. While the control is loaded and editable, OnRendering runs every frame through
 * the static CompositionTarget.Rendering event. It measures how many screen pixels one layout unit
 * covers and applies a horizontal ScaleTransform to the first adorner on the document view that
 * OnApplyTemplate located. Loaded and IsReadOnly changes attach or detach that handler, and
 * Dispose detaches it and releases the notifier.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.Notifiers;

namespace SellaNex.Assets.Medias.Controls
{
    /// <summary>
    /// Makes the RichTextBox caret size independant (useful to keep the same caret size on different display sizes)
    /// and allows selecting the word at the caret position.
    /// </summary>
    public class IFWRichTextBox : RichTextBox, IDisposable
    {
        /// <summary>
        /// Document view inside the template's content host, set by OnApplyTemplate; while it is
        /// null, OnRendering changes no adorner.
        /// </summary>
        private UIElement m_refFlowDocumentView;

        /// <summary>
        /// Last horizontal scale from OnRendering: the screen-derived factor for normal font style,
        /// 1.0 for any other style.
        /// </summary>
        private double m_dScaleX;
        /// <summary>
        /// Watches IsReadOnlyProperty so the per-frame handler can follow editing being switched on
        /// or off.
        /// </summary>
        private readonly IFWPropertyChangeNotifier m_refPropertyChangeNotifier;

        public IFWRichTextBox()
        {
            m_refPropertyChangeNotifier = new IFWPropertyChangeNotifier(this, TextBoxBase.IsReadOnlyProperty);
            m_refPropertyChangeNotifier.ValueChanged += OnIsReadOnlyChanged;
            Loaded += OnLoaded;
        }

        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!IsReadOnly)
            {
                // Removing before adding keeps a single subscription when Loaded fires more than
                // once, such as after the control is re-added to the tree.
                CompositionTarget.Rendering -= OnRendering;
                CompositionTarget.Rendering += OnRendering;
            }
        }

        protected void OnIsReadOnlyChanged(object sender, IFWValueChangedEventArgs e)
        {
            // Rendering is wanted only while the control is editable and loaded; before Loaded,
            // OnLoaded attaches it instead.
            if (!IsReadOnly && IsLoaded)
            {
                CompositionTarget.Rendering += OnRendering;
            }
            else
            {
                CompositionTarget.Rendering -= OnRendering;
            }
        }

        protected void OnRendering(object sender, EventArgs e)
        {
            object refStyle = Selection.GetPropertyValue(TextElement.FontStyleProperty);
            if (!IsVisible)
                return;
            // TextRange.GetPropertyValue yields DependencyProperty.UnsetValue when the selection
            // mixes styles, so that case fails the type test and nothing changes this frame.
            if (refStyle != null && refStyle is FontStyle)
            {
                FontStyle refFontStyle = (FontStyle)refStyle;
                m_dScaleX = (refFontStyle == FontStyles.Normal) ? GetScaleFactor() : 1.0;
                if (m_refFlowDocumentView != null)
                {
                    AdornerLayer refLayer = AdornerLayer.GetAdornerLayer(m_refFlowDocumentView);
                    if (refLayer != null)
                    {
                        Adorner[] refAdorners = refLayer.GetAdorners(m_refFlowDocumentView);
                        if (refAdorners != null && refAdorners.Length > 0)
                        {
                            // Only the first adorner on the view is scaled, through its first
                            // visual child.
                            Adorner refAdorner = refAdorners[0];
                            UIElement refAdornerElement = (UIElement)VisualTreeHelper.GetChild(refAdorner, 0);
                            // A new transform is assigned only when the current one is missing, of
                            // another type or has a different ScaleX, so steady frames allocate
                            // nothing.
                            if (refAdornerElement.RenderTransform == null || !(refAdornerElement.RenderTransform is ScaleTransform)
                                || !IFWMathHelper.Equal((refAdornerElement.RenderTransform as ScaleTransform).ScaleX, m_dScaleX))
                            {
                                refAdornerElement.RenderTransform = new ScaleTransform(m_dScaleX, 1.0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects from just after the nearest space, line break or block start behind ptPosition,
        /// forward through the word and the spaces that follow it.
        /// </summary>
        protected void SelectWordAtPosition(TextPointer ptPosition)
        {
            TextPointer ptSelectStart = ptPosition;
            char[] rgCharBuffer = new char[1];

            // Find the beginning of current word (stop if char is a space or a new line)
            while (ptSelectStart != null)
            {
                // A None context is the document start and an ElementStart on a Block is a
                // paragraph start, both ending the scan; other non-text contexts, such as inline
                // boundaries, are stepped over.
                TextPointerContext eContext = ptSelectStart.GetPointerContext(LogicalDirection.Backward);
                if (eContext == TextPointerContext.None)
                    break;
                if (eContext == TextPointerContext.ElementStart && ptSelectStart.GetAdjacentElement(LogicalDirection.Backward) is Block)
                    break;
                if (eContext != TextPointerContext.Text)
                {
                    ptSelectStart = ptSelectStart.GetNextContextPosition(LogicalDirection.Backward);
                    continue;
                }

                int iCount = ptSelectStart.GetTextInRun(LogicalDirection.Backward, rgCharBuffer, 0, 1);
                if (rgCharBuffer[0] == ' ' || rgCharBuffer[0] == '\n')
                    break;
                if (iCount != 0)
                    ptSelectStart = ptSelectStart.GetNextInsertionPosition(LogicalDirection.Backward);
            }

            TextPointer ptSelectEnd = ptPosition;
            // Set once a trailing space has been passed, so the next letter ends the selection
            // instead of extending it.
            bool bFirstSpace = false;
            // Find the end of the current word, including the spaces that follow it
            while (ptSelectEnd != null)
            {
                TextPointerContext eContext = ptSelectEnd.GetPointerContext(LogicalDirection.Forward);
                if (eContext == TextPointerContext.None)
                    break;
                // The forward scan mirrors the backward one, ending at the document end or at the
                // end of a Block.
                if (eContext == TextPointerContext.ElementEnd && ptSelectEnd.GetAdjacentElement(LogicalDirection.Forward) is Block)
                    break;
                if (eContext != TextPointerContext.Text)
                {
                    ptSelectEnd = ptSelectEnd.GetNextContextPosition(LogicalDirection.Forward);
                    continue;
                }

                int iCount = ptSelectEnd.GetTextInRun(LogicalDirection.Forward, rgCharBuffer, 0, 1);
                // Example: in "foo bar" with the caret between the two o's, the start moves before
                // f, and the end passes o and the space, then stops before b, selecting "foo ".
                if (rgCharBuffer[0] == ' ')
                {
                    bFirstSpace = true;
                    ptSelectEnd = ptSelectEnd.GetNextInsertionPosition(LogicalDirection.Forward);
                    continue;
                }

                if (rgCharBuffer[0] == '\n')
                    break;
                if (iCount != 0)
                {
                    if (bFirstSpace)
                        break;
                    ptSelectEnd = ptSelectEnd.GetNextInsertionPosition(LogicalDirection.Forward);
                }
            }

            Selection.Select(ptSelectStart, ptSelectEnd);
        }

        #region Scale
        public double GetScaleFactor()
        {
            //Scale hack
            try
            {
                Point p0 = this.PointToScreen(new Point(0.0, 0.0));
                Point p1 = this.PointToScreen(new Point(100.0, 0.0));
                double dPixelsPerUnit = Math.Sqrt((p1.X - p0.X) * (p1.X - p0.X) + (p1.Y - p0.Y) * (p1.Y - p0.Y)) / 100.0d;
                // Two screen pixels divided by the on-screen length of one unit, so the caret
                // keeps a fixed screen width. Example: at 2x zoom, 100 units span 200 pixels, dPixelsPerUnit
                // is 2 and the scale is 1.
                return 2.0 / dPixelsPerUnit;
            }
            catch
            {
                // Ignore.
            }
            // PointToScreen throws when the control has no presentation source; the fallback 2
            // equals the result at one pixel per unit.
            return 2;
        }
        #endregion

        /// <summary>
        /// Exceptions from the pointer walk are swallowed, and the result then reports whether the
        /// unchanged earlier selection is non-empty.
        /// </summary>
        public bool SelectCurrentWord()
        {
            try
            {
                SelectWordAtPosition(this.CaretPosition);
            }
            catch {}
            return !Selection.IsEmpty;
        }

        /// <summary>
        /// The content host may be a ScrollViewer, whose Content is the document view, or a
        /// Decorator, whose Child is; any other type leaves the field as it was.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var refFlowDocumentScrollViewer = GetTemplateChild("PART_ContentHost") as FrameworkElement;
            if (refFlowDocumentScrollViewer is ScrollViewer)
            {
                m_refFlowDocumentView = (refFlowDocumentScrollViewer as ScrollViewer).Content as UIElement;
            }
            else if (refFlowDocumentScrollViewer is Decorator)
            {
                m_refFlowDocumentView = (refFlowDocumentScrollViewer as Decorator).Child;
            }
        }

        /// <summary>
        /// The static Rendering event keeps a reference to this control until it is unsubscribed,
        /// which Dispose does along with releasing the notifier.
        /// </summary>
        public virtual void Dispose()
        {
            CompositionTarget.Rendering -= OnRendering;
            Loaded -= OnLoaded;
            if (m_refPropertyChangeNotifier != null)
            {
                m_refPropertyChangeNotifier.ValueChanged -= OnIsReadOnlyChanged;
                m_refPropertyChangeNotifier.Dispose();   
            }
        }
    }
}
