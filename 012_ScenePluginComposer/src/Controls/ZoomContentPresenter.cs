using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Scene.Plugin.Composer.Controls
{
    /// <summary>
    /// PART_Presenter of the <see cref="ZoomControl"/>: measures its content without limit, arranges it
    /// at its desired size and reports that size as ContentSize, so the zoom control can scale and
    /// translate it.
    /// </summary>
    public class ZoomContentPresenter : ContentPresenter
    {
        public event SizeChangedEventHandler ContentSizeChanged;

        private Size m_sizeContent;

        /// <summary>
        /// Desired size of the content, as last arranged.
        /// </summary>
        public Size ContentSize
        {
            get { return m_sizeContent; }
            private set
            {
                if (value == m_sizeContent)
                    return;

                m_sizeContent = value;
                if (ContentSizeChanged != null)
                    ContentSizeChanged(this, null);
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The content may be as large as it wants; the presenter takes the space it is given.
            base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
            const double dMax = 1000000000;
            return new Size(double.IsInfinity(constraint.Width) ? dMax : constraint.Width,
                            double.IsInfinity(constraint.Height) ? dMax : constraint.Height);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            UIElement refChild = VisualChildrenCount > 0 ? VisualTreeHelper.GetChild(this, 0) as UIElement : null;
            if (refChild == null)
                return arrangeSize;

            ContentSize = refChild.DesiredSize;
            refChild.Arrange(new Rect(refChild.DesiredSize));
            return arrangeSize;
        }
    }
}
