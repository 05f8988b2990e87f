using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Composer.Controls
{
    /// <summary>
    /// Stack panel that numbers its children: each child gets its position (Index) and whether that
    /// position is odd or even (IndexOddEven: index 0 is Odd), so styles can alternate on them.
    /// </summary>
    public class IndexingStackPanel : StackPanel
    {
        public static readonly DependencyProperty IndexProperty = DependencyProperty.RegisterAttached(
            "Index", typeof(int), typeof(IndexingStackPanel), new FrameworkPropertyMetadata(-1));

        public static int GetIndex(DependencyObject element)
        {
            return (int)element.GetValue(IndexProperty);
        }

        public static void SetIndex(DependencyObject element, int value)
        {
            element.SetValue(IndexProperty, value);
        }

        public static readonly DependencyProperty IndexOddEvenProperty = DependencyProperty.RegisterAttached(
            "IndexOddEven", typeof(IndexOddEven), typeof(IndexingStackPanel), new FrameworkPropertyMetadata(IndexOddEven.Odd));

        public static IndexOddEven GetIndexOddEven(DependencyObject element)
        {
            return (IndexOddEven)element.GetValue(IndexOddEvenProperty);
        }

        public static void SetIndexOddEven(DependencyObject element, IndexOddEven value)
        {
            element.SetValue(IndexOddEvenProperty, value);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement child = InternalChildren[i];
                if (child != null)
                {
                    SetIndex(child, i);
                    SetIndexOddEven(child, (IndexOddEven)(i % 2));
                }
            }
            return base.MeasureOverride(constraint);
        }
    }
}
