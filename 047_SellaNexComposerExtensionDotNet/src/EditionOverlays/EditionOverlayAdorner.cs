/*
 * WPF adorner that shows arbitrary content over an adorned element. Its only visual child is a
 * single ContentControl, which it arranges over the full arranged size. The Content property feeds
 * that host. A SizeChanged handler on the adorned element asks the adorner layer to update, so the
 * overlay follows the element's size, and Dispose detaches that handler.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class EditionOverlayAdorner : Adorner
    {
        // Visual collection
        protected VisualCollection m_lstVisualChildren;

        // Content host
        protected ContentControl m_refContentHost;        

        // Content
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(EditionOverlayAdorner), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnContentChanged)));
        [DescriptionAttribute("Gets or sets the Content property. This dependency property indicates the content of the adorner."), CategoryAttribute("EditionOverlayAdorner Properties")]
        public object Content
        {
            get
            {
                return GetValue(ContentProperty);
            }
            set
            {
                SetValue(ContentProperty, value);
            }
        }
        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditionOverlayAdorner refContent = (EditionOverlayAdorner)d;
            // The previous value is passed first and the current property value second, in the
            // (old, new) order of the virtual handler.
            object newContent = e.OldValue;
            object oldContent = refContent.Content;
            refContent.OnContentChanged(newContent, oldContent);
        }

        protected override int VisualChildrenCount
        {
            get
            {
                // Always 1 after construction, since the content host is the only visual ever
                // added to the collection.
                return m_lstVisualChildren.Count;
            }
        }

        public EditionOverlayAdorner(UIElement refAttachedVisual, object objContent) : base (refAttachedVisual)
        {
            m_lstVisualChildren = new VisualCollection(this);
            m_refContentHost = new ContentControl();
            m_refContentHost.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_refContentHost.VerticalAlignment = VerticalAlignment.Stretch;
            // The host is created before Content is set because the change callback writes into
            // it; a null objContent equals the default, so no callback runs and the host stays
            // empty.
            Content = objContent;
            m_lstVisualChildren.Add(m_refContentHost);
            
            if (AdornedElement != null && AdornedElement is FrameworkElement)
            {
                (AdornedElement as FrameworkElement).SizeChanged += new SizeChangedEventHandler(OnAdornedElementSizeChanged);
            }
        }

        protected void OnAdornedElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (AdornedElement != null)
            {
                // An adorner placed in a layer has that AdornerLayer as its parent; Update on it
                // re-lays out the adorners for this element after it resizes.
                AdornerLayer refLayer = Parent as AdornerLayer;

                if (refLayer != null)
                {
                    refLayer.Update(AdornedElement);
                }
            }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (m_refContentHost != null)
            {
                // The host gets the whole arrange rectangle, so an arrangeBounds of 200 by 100
                // places it at (0,0) sized 200 by 100.
                m_refContentHost.Arrange(new Rect(arrangeBounds));
            }

            return arrangeBounds;
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_lstVisualChildren[index];
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
            // A null new value leaves the host's current content in place; the invalidations run
            // either way.
            if (newContent != null && m_refContentHost != null)
            {
                m_refContentHost.Content = newContent;
            }

            InvalidateMeasure();
            InvalidateArrange();
            InvalidateVisual();
        }

        public virtual void Dispose()
        {
            Content = null;
            m_refContentHost = null;

            // A new delegate for the same method and instance compares equal to the one added in
            // the constructor, so this removes that subscription.
            if (AdornedElement != null && AdornedElement is FrameworkElement)
            {
                (AdornedElement as FrameworkElement).SizeChanged -= new SizeChangedEventHandler(OnAdornedElementSizeChanged);
            }
        }
    }   
}
