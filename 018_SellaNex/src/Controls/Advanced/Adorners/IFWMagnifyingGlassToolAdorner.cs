/*
 * Places tool content built from a DataTemplate on a single Canvas over the adorned element, and
 * adds itself to that element's adorner layer when constructed. The content's DataContext is the
 * adorned element. When the content is touched, that touch is captured to the adorned element (if
 * it is a FrameworkElement) and MultitouchGestureManager.Synchronize is called on it, so the rest
 * of the touch reaches that element rather than the tool. Detach removes the adorner from its
 * layer.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;
using SellaNex.MGRE.Gestures;

namespace SellaNex.Controls.Advanced.Adorners
{
    /// <summary>
    /// Represents the magnifying glass tool adorner.
    /// </summary>
    public class IFWMagnifyingGlassToolAdorner : Adorner
    {
        /// <summary>
        /// The adorner's only visual child, returned by GetVisualChild for any index.
        /// </summary>
        protected Canvas m_refCanvas;
        /// <summary>
        /// Null until a template yields a FrameworkElement; the touch handler reads its
        /// DataContext.
        /// </summary>
        protected FrameworkElement m_refToolContent;

        #region Constructors
        public IFWMagnifyingGlassToolAdorner(
            FrameworkElement refElement, DataTemplate refDataTemplate) : 
            base(refElement) 
        {
            VisualCollection baseAdornerLayerChildren = new VisualCollection(this);
            m_refCanvas = new Canvas();
            baseAdornerLayerChildren.Add(m_refCanvas);

            // Must follow the canvas creation, because the loaded content is added to it.
            CreateTool(refDataTemplate);

            // The element must already sit under an adorner layer, since GetAdornerLayer returns
            // null otherwise.
            AdornerLayer refAdornerLayer = AdornerLayer.GetAdornerLayer(refElement);
            refAdornerLayer.Add(this);
        }
        #endregion

        public FrameworkElement Content
        {
            get
            {
                return m_refToolContent;
            }
        }

        protected virtual void CreateTool(DataTemplate refDataTemplate)
        {
            DataTemplate refCurrentDataTemplate = refDataTemplate;

            // Falls back to "MagnifyingGlassToolDataTemplate" from the merged theme dictionary; if
            // that is also missing, no content is created.
            if (refCurrentDataTemplate == null)
            {
                if (!Resources.MergedDictionaries.Contains(new ResourceDictionary { Source = new Uri("pack://application:,,,/IFWControls;component/Themes/Generic.xaml") }))
                {
                    Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/IFWControls;component/Themes/Generic.xaml") });
                }

                refCurrentDataTemplate = TryFindResource("MagnifyingGlassToolDataTemplate") as DataTemplate;
            }

            if (refCurrentDataTemplate != null)
            {
                // Earlier content is removed first, so the canvas holds at most one tool element.
                if (m_refToolContent != null && m_refCanvas.Children.Contains(m_refToolContent))
                {
                    m_refCanvas.Children.Remove(m_refToolContent);
                }

                var refToolContent = refCurrentDataTemplate.LoadContent() as FrameworkElement;
                if (refToolContent != null)
                {
                    m_refToolContent = refToolContent;
                    m_refToolContent.TouchDown += m_refToolContent_TouchDown;
                    // The TouchDown handler reads this back to find the element to hand the touch
                    // to.
                    m_refToolContent.DataContext = AdornedElement;
                    m_refCanvas.Children.Add(m_refToolContent);
                }
            }
        }

        #region Measure, Arrange Overrides & Helpers
        /// <summary>
        /// Gets a value that indicates the number of visual child elements contained in this System.Windows.Media.VisualCollection.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns a child at the specified index from a collection of child elements.
        /// </summary>
        /// <param name="index">The zero-based index of the requested child element in the collection.</param>
        /// <returns>The requested child.</returns>
        protected override Visual GetVisualChild(int index)
        {
            return m_refCanvas;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Lays the canvas over the adorned element's bounds, so tool coordinates are relative
            // to its top-left corner.
            Rect refRect = new Rect(AdornedElement.RenderSize);
            m_refCanvas.Arrange(refRect);
            return finalSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            m_refCanvas.Measure(constraint);
            return m_refCanvas.DesiredSize;
        }
        #endregion
        void m_refToolContent_TouchDown(object sender, TouchEventArgs e)
        {
            // Uses the adorned element stored as the content's DataContext; a non-FrameworkElement
            // skips capture, but the touch is still marked handled.
            FrameworkElement refMagnifyingGlass = Content.DataContext as FrameworkElement;
            if (refMagnifyingGlass != null)
            {
                // Capture sends this touch's later events to the adorned element, and Synchronize
                // is then called on that element.
                e.TouchDevice.Capture(refMagnifyingGlass);
                MultitouchGestureManager.Synchronize(refMagnifyingGlass);
            }
            e.Handled = true;
        }

        #region Detach & Destroy
        public void Detach()
        {
            //Detach the adorner
            var refAdornerLayer = AdornerLayer.GetAdornerLayer(AdornedElement);
            refAdornerLayer.Remove(this);
            // The adorner must still find the same adorner layer as at construction; its own
            // bindings are cleared after removal.
            this.CommandBindings.Clear();
            this.InputBindings.Clear();
        }
        #endregion
    }   
}
