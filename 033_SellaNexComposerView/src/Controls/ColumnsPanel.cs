using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Composer.View.Controls
{
    /// <summary>
    /// Represents a panel to distribute elements by uniform columns.
    /// </summary> 
    public class ColumnsPanel : Panel
    {
        /// <summary>
        /// Identifies the <seealso cref="DesiredColumnsCount"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DesiredColumnsCountProperty = DependencyProperty.Register(
            "DesiredColumnsCount",
            typeof(int),
            typeof(ColumnsPanel),
            new FrameworkPropertyMetadata(4, OnDesiredColumnsCountChanged, CoerceDesiredColumnsCount));

        /// <summary>
        /// Gets or sets the DesiredColumnsCount property. This dependency property 
        /// indicates the desired count of columns.
        /// </summary>
        [Category("ColumnPanel Properties"), Description("Gets or sets the DesiredColumnsCount property. This dependency property " +
                                                         "indicates the desired count of columns.")]
        public int DesiredColumnsCount
        {
            get { return (int)GetValue(DesiredColumnsCountProperty); }
            set { SetValue(DesiredColumnsCountProperty, value); }
        }

        /// <summary>
        /// Handles changes to the DesiredColumnsCount property.
        /// </summary>
        /// <param name="d">The <seealso cref="DependencyObject"/> on which
        /// the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that
        /// tracks changes to the effective value of this property.</param>
        private static void OnDesiredColumnsCountChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The cast is valid because this callback is registered only for ColumnsPanel.
            var columnsPanel = (ColumnsPanel)d;
            var oldDesiredColumnsCount = (int)e.OldValue;
            // Reads the current value from the panel, which holds the new value once this callback
            // runs.
            var newDesiredColumnsCount = columnsPanel.DesiredColumnsCount;
            columnsPanel.OnDesiredColumnsCountChanged(oldDesiredColumnsCount, newDesiredColumnsCount);
        }

        /// <summary>
        /// Provides the behavior for the Measure pass of layout. Classes can override
        /// this method to define their own Measure pass behavior.
        /// </summary>
        /// <param name="availableSize">The available size that this object can give to child objects.
        /// Infinity (<see cref="double.PositiveInfinity"/>) can be specified as a value to indicate
        /// that the object will size to whatever content is available.</param>
        /// <returns>The size that this object determines it needs during layout, based on its calculations of
        /// child object allotted sizes.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            var panelDesiredSize = new Size();
            // Two layouts: with more children than DesiredColumnsCount, every child gets an equal
            // share of the width; otherwise each child takes one column and the last child also
            // takes all unused columns.
            if (DesiredColumnsCount < InternalChildren.Count)
            {
                // Determine the desired size of each column.
                var columnCellDesiredSize = availableSize.Width / InternalChildren.Count;

                // Measure each child.
                foreach (UIElement child in InternalChildren)
                {
                    child.Measure(new Size(columnCellDesiredSize, availableSize.Height));
                    panelDesiredSize.Width += double.IsInfinity(availableSize.Width) ? child.DesiredSize.Width : columnCellDesiredSize;
                    panelDesiredSize.Height = System.Math.Max(panelDesiredSize.Height, child.DesiredSize.Height);
                }
            }
            else if (InternalChildren.Count != 0)
            {
                // Determine the desired size of each column.
                var columnCellDesiredSize = availableSize.Width / DesiredColumnsCount;

                // Measure each child.
                for (var index = 0; index < InternalChildren.Count - 1; index++)
                {
                    UIElement child = InternalChildren[index];
                    child.Measure(new Size(columnCellDesiredSize, availableSize.Height));
                    panelDesiredSize.Width += double.IsInfinity(availableSize.Width) ? child.DesiredSize.Width : columnCellDesiredSize;
                    panelDesiredSize.Height = System.Math.Max(panelDesiredSize.Height, child.DesiredSize.Height);
                }
                // Indexed access returns the last child even when it is also the first, so a
                // single child spans the whole width.
                UIElement lastChild = InternalChildren[InternalChildren.Count - 1];
                if (lastChild != null)
                {
                    // The last child spans the leftover columns. With DesiredColumnsCount 4, 2
                    // children and width 400: first child 100, last child (4 - 2 + 1) * 400 / 4 =
                    // 300.
                    double desiredSize = ((DesiredColumnsCount - InternalChildren.Count + 1) * availableSize.Width) / DesiredColumnsCount;
                    lastChild.Measure(new Size(desiredSize, availableSize.Height));
                    panelDesiredSize.Width += double.IsInfinity(availableSize.Width) ? lastChild.DesiredSize.Width : desiredSize;
                    panelDesiredSize.Height = System.Math.Max(panelDesiredSize.Height, lastChild.DesiredSize.Height);
                }
            }
            // Desired width is the sum of the column widths and desired height is the tallest
            // child; with no children the panel asks for zero size.
            return panelDesiredSize;
        }

        /// <summary>When implemented in a derived class, positions child elements and determines a 
        /// size for a <see cref="T:System.Windows.FrameworkElement"/> derived 
        /// class.</summary>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        /// <param name="finalSize">The size that this object should use to arrange its child elements.</param>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // This branch must follow the same split as MeasureOverride, or children are arranged
            // at widths other than those they were measured with.
            if (DesiredColumnsCount < InternalChildren.Count)
            {
                double left = 0;
                var columnCellDesiredSize = finalSize.Width / InternalChildren.Count;

                // Arrange each child into a given column cell.
                foreach (UIElement child in InternalChildren)
                {
                    // Every child fills the full final height and sits at top 0; only the
                    // horizontal offset varies.
                    child.Arrange(new Rect(left, 0, columnCellDesiredSize, finalSize.Height));
                    left += columnCellDesiredSize;
                }
            }
            else if (InternalChildren.Count != 0)
            {
                double left = 0;
                var columnCellDesiredSize = finalSize.Width / DesiredColumnsCount;

                for (var index = 0; index < InternalChildren.Count - 1; index++)
                {
                    UIElement child = InternalChildren[index];
                    child.Arrange(new Rect(left, 0, columnCellDesiredSize, finalSize.Height));
                    left += columnCellDesiredSize;
                }
                UIElement lastChild = InternalChildren[InternalChildren.Count - 1];
                if (lastChild != null)
                {
                    // Same leftover-column width as in MeasureOverride, computed here from the
                    // final width.
                    lastChild.Arrange(new Rect(left, 0, ((DesiredColumnsCount - InternalChildren.Count + 1) * finalSize.Width) / DesiredColumnsCount, finalSize.Height));
                }
            }
            // The panel always takes the whole final size, whatever its children asked for.
            return finalSize;
        }

        /// <summary>
        /// Called when the DesiredColumnsCount property changes.
        /// </summary>
        /// <param name="oldDesiredColumnsCount">Old value of the DesiredColumnsCount property.</param>
        /// <param name="newDesiredColumnsCount">New value of the DesiredColumnsCount property.</param>
        protected virtual void OnDesiredColumnsCountChanged(
            int oldDesiredColumnsCount, int newDesiredColumnsCount)
        {
            // Both passes are invalidated because the column split changes both the measured
            // widths and the positions.
            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// Coerces the DesiredColumnsCount value.
        /// </summary>
        private static object CoerceDesiredColumnsCount(DependencyObject d, object value)
        {
            // The value is passed through unchanged, so zero or negative counts reach the layout
            // code as they are.
            return (int)value;
        }
    }
}
