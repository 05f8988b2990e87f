using System;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using SellaNex.Maths;
using System.Windows;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Generic adorner, to adorn various types of elements.
    /// </summary>
    public class IFWAdorner : Adorner, IDisposable
    {
        #region Private members

        /// <summary>
        /// Parents the adorner visual to this adorner. VisualChildrenCount and GetVisualChild read
        /// from it, so WPF can only render, hit-test and lay out the visual through this
        /// collection.
        /// </summary>
        private VisualCollection m_lstVisualChildren;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialise a new instance of <see cref="IFWAdorner"/>.
        /// </summary>
        /// <param name="eltAdornedElement">Element to be adorned.</param>
        /// <param name="refVisual">Visual which played the role of adorner.</param>
        public IFWAdorner(UIElement eltAdornedElement, Visual refVisual)
            : base(eltAdornedElement)
        {
            //Create the collection that will contains the adorner element
            this.m_lstVisualChildren = new VisualCollection(this);

            //Add the new adorner element to the collection
            this.m_lstVisualChildren.Add(refVisual);
        }

        #endregion

        #region Overriden members

        /// <summary>
        /// Overrides <see cref="UIElement.ArrangeOverride(Size)"/>.
        /// </summary>
        /// <param name="finalSize">The final size that the element should use to arrange itself.</param>
        /// <returns>
        /// The size that the adorner was placed on the element.
        /// The method will return <paramref name="finalSize"/> as the specified size to be used for
        /// rendering the adorner is determined by the adorned element.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {

            // These are fallbacks. A child whose actual size is zero or fails IsValidNumeric is
            // arranged at the adorned element's rendered size.
            double dWidth = this.AdornedElement.RenderSize.Width;
            double dHeight = this.AdornedElement.RenderSize.Height;

            for (int i = 0; i < this.VisualChildrenCount; i++)
            {

                // Only FrameworkElement children are arranged here. Any other Visual in the
                // collection gets no Arrange call.
                if (this.GetVisualChild(i) is FrameworkElement fwkeltAdorner)
                {

                    // dWidth and dHeight are not reset between children, so a child without a
                    // usable size takes the last accepted one. For example, with the adorned
                    // element at 200x100 and a child whose ActualWidth is 50 and ActualHeight is
                    // 0, the child is arranged at 50x100.
                    if (fwkeltAdorner.ActualWidth.IsValidNumeric() && fwkeltAdorner.ActualWidth > 0)
                    {

                        dWidth = fwkeltAdorner.ActualWidth;

                    }

                    if (fwkeltAdorner.ActualHeight.IsValidNumeric() && fwkeltAdorner.ActualHeight > 0)
                    {

                        dHeight = fwkeltAdorner.ActualHeight;

                    }

                    fwkeltAdorner.Arrange(new Rect(0, 0, dWidth, dHeight));

                }
            }

            // The adorner reports the offered size whatever size its children were given.
            return finalSize;
        }

        /// <summary>
        /// Overrides <see cref="Visual.VisualChildrenCount"/>.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return this.m_lstVisualChildren.Count; }
        }

        /// <summary>
        /// Overrides <see cref="Visual.GetVisualChild"/>.
        /// </summary>
        /// <param name="index">The zero-based index of the child in the collection.</param>
        /// <returns>The child element at the specified index value.</returns>
        protected override Visual GetVisualChild(int index)
        {
            return this.m_lstVisualChildren[index];
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs applicaton-defined tasks associated with freeing, releasing or resetting 
        /// unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // This detaches the visual so it can be parented elsewhere. Afterwards
            // VisualChildrenCount is 0 and nothing is rendered.
            this.m_lstVisualChildren.Clear();
        }

        #endregion

    }
}
