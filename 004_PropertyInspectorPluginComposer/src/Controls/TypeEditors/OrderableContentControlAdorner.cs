using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PropertyInspector.Plugin.Composer.Controls.TypeEditors
{
    /// <summary>
    /// Adorner to display drop target positions
    /// </summary>
    public class OrderableContentControlAdorner : Adorner
    {
        private Rectangle m_rctChild;
        double m_dLeftOffset;
        double m_dTopOffset;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="adornedElement">The element to adorn</param>
        /// <param name="adorningElement">The adorner itself</param>
        public OrderableContentControlAdorner(FrameworkElement adornedElement, FrameworkElement adorningElement)
            : base(adornedElement)
        {
            // The brush paints a live image of the adorning element, so the rectangle follows its
            // look without being in its visual tree.
            VisualBrush brush = new VisualBrush(adorningElement);
            m_rctChild = new Rectangle();
            // Size is taken once from ActualWidth/ActualHeight; an element not yet laid out gives
            // zero and the rectangle stays empty.
            m_rctChild.Width = adorningElement.ActualWidth;
            m_rctChild.Height = adorningElement.ActualHeight;
            m_rctChild.Fill = brush;
            // Not hit-testable so the dragged image never becomes the element under the mouse and
            // cannot take drop or move input.
            m_rctChild.IsHitTestVisible = false;
        }

        /// <summary>
        /// Shift the adorner to the left
        /// </summary>
        public double LeftOffset
        {
            get { return m_dLeftOffset; }
            set
            {
                m_dLeftOffset = value;
                UpdatePosition();
            }
        }

        /// <summary>
        /// Shift the adorner to the top
        /// </summary>
        public double TopOffset
        {
            get { return m_dTopOffset; }
            set
            {
                m_dTopOffset = value;
                UpdatePosition();
            }
        }

        /// <summary>
        /// Gets the amount of child visual elements
        /// </summary>
        protected override int VisualChildrenCount
        {
            // Exactly one visual child, the rectangle; GetVisualChild relies on this and ignores
            // the index.
            get { return 1; }
        }

        /// <summary>
        /// Gets the childs transform of the adorner
        /// </summary>
        /// <param name="transform">transformation group</param>
        /// <returns>descendant transformation relativ to the parent</returns>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The offset is added after the layer's own transform, so LeftOffset and TopOffset
            // shift the image relative to the adorned element.
            result.Children.Add(new TranslateTransform(LeftOffset, TopOffset));
            return result;
        }

        /// <summary>
        /// Measures the adorner child
        /// </summary>
        /// <param name="constraint">constraint size</param>
        /// <returns>size of the adorned element</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            m_rctChild.Measure(constraint);
            return m_rctChild.DesiredSize;
        }

        /// <summary>
        /// Arranges the child element
        /// </summary>
        /// <param name="finalSize">final size of the adorned element</param>
        /// <returns>arranged size</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            m_rctChild.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// Gets the child element of the adorner
        /// </summary>
        /// <param name="index">index of the element in the visual tree</param>
        /// <returns>visual child of the adorned element</returns>
        protected override Visual GetVisualChild(int index)
        {
            return m_rctChild;
        }

        /// <summary>
        /// Updates the adornerlayer to see the visual changes
        /// </summary>
        private void UpdatePosition()
        {
            // Parent is only an AdornerLayer once the adorner has been added to one; before that,
            // offset changes wait for the next layout.
            AdornerLayer adornerLayer = this.Parent as AdornerLayer;
            if (adornerLayer != null)
            {
                // Update makes the layer re-query GetDesiredTransform, which is what actually
                // applies the new offsets.
                adornerLayer.Update(AdornedElement);
            }
        }
    }
}
