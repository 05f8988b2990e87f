/*
 * Keeps a ScrollViewer's vertical offset and this behavior's VerticalOffset property in step in
 * both directions. A property change notifier watches the viewer's VerticalOffset and copies each
 * new value into the property. Setting the property, for example from a binding, scrolls the
 * viewer to that offset. The notifier is created on attach, then unhooked and disposed on detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using SellaNex.Notifiers;
namespace InteractivityPanel.Plugin.Composer.Controls
{
    public class ScrollViewerVerticalOffsetBehavior : Behavior<ScrollViewer>
    {
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(ScrollViewerVerticalOffsetBehavior), new FrameworkPropertyMetadata(0.0, OnVerticalOffsetChanged));

        protected IFWPropertyChangeNotifier m_refVerticalOffsetChangeNotifier;

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }



        #region Behavior's overrides

        private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refThis = (ScrollViewerVerticalOffsetBehavior)d;
            var refOldValue = (double)e.OldValue;
            var refNewValue = refThis.VerticalOffset;
            // When the value came from the viewer itself, this scrolls to the offset the viewer
            // already has.
            refThis.OnVerticalOffsetChanged(refOldValue, refNewValue);
        }

        protected void OnScrollViewerVerticalOffsetChanged(object sender, IFWValueChangedEventArgs e)
        {
            VerticalOffset = (double)e.NewValue;
        }

        protected virtual void OnVerticalOffsetChanged(double oldVerticalOffset, double newVerticalOffset)
        {
            // A value set before attaching is stored but scrolls nothing.
            if (AssociatedObject != null)
            {
                AssociatedObject.ScrollToVerticalOffset(newVerticalOffset);
            }
        }


       protected override void OnAttached()
       {
           base.OnAttached();
           // Watches the viewer's property by its name; the handler gets the new value as an
           // object and casts it to double.
           m_refVerticalOffsetChangeNotifier = new IFWPropertyChangeNotifier(AssociatedObject, "VerticalOffset");
           m_refVerticalOffsetChangeNotifier.ValueChanged += OnScrollViewerVerticalOffsetChanged;
       }

        protected override void OnDetaching()
        {
            if (m_refVerticalOffsetChangeNotifier != null)
            {
                m_refVerticalOffsetChangeNotifier.ValueChanged -= OnScrollViewerVerticalOffsetChanged;
                m_refVerticalOffsetChangeNotifier.Dispose();
                m_refVerticalOffsetChangeNotifier = null;
            }
            base.OnDetaching();
        }

        #endregion
    }
}
