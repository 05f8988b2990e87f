using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SellaNex.Styles.Strato.Controls
{
    /// <summary>
    /// Menu bubble of the Strato style kit: a content with an arrow on one side pointing at what
    /// opened it.
    /// </summary>
    public class IFWStratoMenu : ContentControl
    {
        public static readonly DependencyProperty ArrowDirectionProperty = DependencyProperty.Register("ArrowDirection", typeof(Dock), typeof(IFWStratoMenu),
            new FrameworkPropertyMetadata(Dock.Left));

        public Dock ArrowDirection
        {
            get { return (Dock)GetValue(ArrowDirectionProperty); }
            set { SetValue(ArrowDirectionProperty, value); }
        }

        /// <summary>
        /// Where the menu stands against refElement (an ancestor, e.g. the scatter view it opens
        /// in): FullyContains when refElement holds the whole menu, Intersects when they overlap,
        /// Empty otherwise.
        /// </summary>
        public IntersectionDetail GetIntersectionInformation(FrameworkElement refElement)
        {
            Rect rctMenu = TransformToVisual(refElement).TransformBounds(new Rect(0, 0, ActualWidth, ActualHeight));
            Rect rctElement = new Rect(0, 0, refElement.ActualWidth, refElement.ActualHeight);

            if (rctElement.Contains(rctMenu))
                return IntersectionDetail.FullyContains;
            if (rctElement.IntersectsWith(rctMenu))
                return IntersectionDetail.Intersects;
            return IntersectionDetail.Empty;
        }
    }
}
