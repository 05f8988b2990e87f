/*
 * Shows one supplied visual as drag feedback. The visual is held as the adorner's only visual
 * child and is centered on the adorned element's top-left corner.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using SellaNex.Maths;

namespace SellaNex.Composer.Controls
{
    public class DragAndDropFeedbackAdorner : Adorner
   {
        #region Attributes

        private VisualCollection m_lstVisualChildren;

        #endregion

        #region Constructor

        public DragAndDropFeedbackAdorner(UIElement eltAdornedElement, Visual refVisual)
            : base(eltAdornedElement)
        {
            // Parenting the visual to this collection makes it a visual child of the adorner, and
            // the two overrides below expose it to layout and rendering.
            m_lstVisualChildren = new VisualCollection(this);
            m_lstVisualChildren.Add(refVisual);
        }

        #endregion

        #region Adorner Override

        protected override Size ArrangeOverride(Size finalSize)
        {
            double width = AdornedElement.DesiredSize.Width;
            double height = AdornedElement.DesiredSize.Height;
            double deltaWidth = DesiredSize.Width;
            double deltaheight = DesiredSize.Height;

            for (int i = 0; i < VisualChildrenCount; i++)
            {
                FrameworkElement fe = GetVisualChild(i) as FrameworkElement;
                if (fe != null)
                {
                    // The child's actual size is used when it is a valid positive number;
                    // otherwise the adorner's own DesiredSize is used. A child 80 wide and 20 tall
                    // is arranged at (-40, -10).
                    if (IFWMathHelper.IsValidNumeric(fe.ActualWidth) && fe.ActualWidth > 0)
                    {
                        deltaWidth = fe.ActualWidth;
                    }

                    if (IFWMathHelper.IsValidNumeric(fe.ActualHeight) && fe.ActualHeight > 0)
                    {
                        deltaheight = fe.ActualHeight;
                    }

                    // Center the visual on the adorned element's origin
                    fe.Arrange(new Rect(-deltaWidth / 2, -deltaheight / 2, deltaWidth, deltaheight));
                }
            }

            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return m_lstVisualChildren.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_lstVisualChildren[index];
        }

        #endregion
    }
}
