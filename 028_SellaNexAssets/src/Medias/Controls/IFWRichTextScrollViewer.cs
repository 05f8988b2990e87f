/*
 * Scroll viewer for a rich text box template that filters mouse input using its enclosing
 * RichTextBox and its own vertical scroll bar. Wheel input passes on only while that scroll bar is
 * visible and enabled. While the text box is read-only, left-button presses and mouse moves are
 * handled early.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SellaNex.Helpers;

namespace SellaNex.Assets.Medias.Controls
{
    public class IFWRichTextScrollViewer : ScrollViewer
    {
        private ScrollBar m_refVerticalScrollbar;
        private RichTextBox m_refAncestorRichTextBox;

        public RichTextBox RichTextBox
        {
            get 
            { 
                // Caches the ancestor once it is found; while the lookup returns null, every
                // access searches again.
                return m_refAncestorRichTextBox ?? (m_refAncestorRichTextBox = IFWVisualHelper.FindAncestor<RichTextBox>(this)); 
            }
        }
  
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_refVerticalScrollbar = GetTemplateChild(@"PART_VerticalScrollBar") as ScrollBar;  
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (m_refVerticalScrollbar != null &&
                m_refVerticalScrollbar.Visibility == System.Windows.Visibility.Visible && m_refVerticalScrollbar.IsEnabled)
            {
                base.OnPreviewMouseWheel(e);
                return;
            }

            // Marking the preview event handled also marks its paired MouseWheel event, so neither
            // this viewer nor the elements around it scroll.
            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (RichTextBox.IsReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (RichTextBox.IsReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseMove(e);
        }
    }
}
