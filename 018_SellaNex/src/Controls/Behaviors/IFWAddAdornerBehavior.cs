/*
 * Shows a DataTemplate as an adorner over the element while the element is loaded. When a template
 * is set at attach time, the adorner is added at once if the element is already loaded, added on
 * each Loaded and removed on each Unloaded. OnDetaching unhooks those events and removes the
 * adorner. The adorner goes into the adorner layer of AdornerLayerElement when that is set,
 * otherwise into the element's own layer, and attach and detach look up the layer the same way.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Markup;
using System.Windows.Documents;

namespace SellaNex.Controls.Behaviors
{
    public class IFWAddAdornerBehavior : Behavior<FrameworkElement>
    {

        /// <summary>
        /// The adorner currently placed in a layer, or null; DetachAdorner disposes and clears it.
        /// </summary>
        protected Common.IFWAdorner m_refAdorner;

        #region DataTemplate

        public static readonly DependencyProperty DataTemplateProperty
         = DependencyProperty.Register("DataTemplate", typeof(DataTemplate),
         typeof(IFWAddAdornerBehavior), new FrameworkPropertyMetadata((DataTemplate)null));

        public DataTemplate DataTemplate
        {
            get { return (DataTemplate)GetValue(DataTemplateProperty); }
            set { SetValue(DataTemplateProperty, value); }
        }

        #endregion

        #region AdornerLayerElementProperty

        public static readonly DependencyProperty AdornerLayerElementProperty
         = DependencyProperty.Register("AdornerLayerElement", typeof(FrameworkElement),
         typeof(IFWAddAdornerBehavior), new FrameworkPropertyMetadata(null, OnAdornerLayerElementChanged));

        public FrameworkElement AdornerLayerElement
        {
            get { return (FrameworkElement)GetValue(AdornerLayerElementProperty); }
            set { SetValue(AdornerLayerElementProperty, value); }
        }

        /// <summary>
        /// Forwards changes to the virtual hook; the base hook does nothing, so changing the
        /// element does not move an adorner that is already shown.
        /// </summary>
        private static void OnAdornerLayerElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAddAdornerBehavior behavior = (IFWAddAdornerBehavior)d;
            FrameworkElement oldValue = (FrameworkElement)e.OldValue;
            FrameworkElement newValue = behavior.AdornerLayerElement;
            behavior.OnAdornerLayerElementChanged(oldValue, newValue);
        }
        protected virtual void OnAdornerLayerElementChanged(FrameworkElement oldAdornerLayerElement, FrameworkElement newAdornerLayerElement)
        {
        }

        #endregion

        protected override void OnAttached()
        {
            base.OnAttached();

            // The template is checked only here, so setting DataTemplate after attaching never
            // hooks Loaded or Unloaded.
            if (DataTemplate != null)
            {
                // Loaded has already fired for an element in a loaded tree, so the adorner is
                // added directly.
                if (AssociatedObject.IsLoaded)
                {
                    AttachAdorner();
                }

                AssociatedObject.Loaded += OnAssociatedObjectLoaded;
                AssociatedObject.Unloaded += OnAssociatedObjectUnloaded;
            }
        }

        protected void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            AttachAdorner();
        }

        protected void OnAssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            DetachAdorner();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded -= OnAssociatedObjectUnloaded;
            DetachAdorner();
        }

        protected void AttachAdorner()
        {
            AdornerLayer adl = null;
            if (AdornerLayerElement != null)
            {
                adl = AdornerLayer.GetAdornerLayer(AdornerLayerElement);
            }
            else
            {
                adl = AdornerLayer.GetAdornerLayer(AssociatedObject);
            }
            if (adl != null)
            {
                // Each call builds a fresh visual from the template; content that is not a
                // FrameworkElement produces no adorner.
                FrameworkElement content = DataTemplate.LoadContent() as FrameworkElement;
                if (content != null)
                {
                    // Bindings inside the template resolve against the adorned element itself.
                    content.DataContext = AssociatedObject;
                    m_refAdorner = new Common.IFWAdorner(AssociatedObject, content);
                    adl.Add(m_refAdorner);
                }
            }
        }

        protected void DetachAdorner()
        {
            AdornerLayer adl = null;
            if (AdornerLayerElement != null)
            {
                adl = AdornerLayer.GetAdornerLayer(AdornerLayerElement);
            }
            else
            {
                adl = AdornerLayer.GetAdornerLayer(AssociatedObject);
            }
            // With no layer or no adorner nothing happens, so calling this twice or before any
            // attach has no effect.
            if (adl != null && m_refAdorner != null)
            {
                adl.Remove(m_refAdorner);
                m_refAdorner.Dispose();
                m_refAdorner = null;
            }
        }
    }
}
