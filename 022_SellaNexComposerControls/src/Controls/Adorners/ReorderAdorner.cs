/*
 * Draws drop-position feedback over a tree row while items are dragged to reorder them. A Before
 * or After position draws a line with a small triangle on the top or bottom edge, and Inside draws
 * an outline around the row. UpdateMousePosition compares the Y of the mouse position with the
 * adorned element's height and picks a ReorderPosition from the allowed drop kinds. A change of
 * ReorderPosition invalidates the visual so that OnRender redraws, and Level indents the marks by
 * 12 units for each level beyond the first.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace SellaNex.Composer.Controls.Controls.Adorners
{
    public class ReorderAdorner : Adorner
    {
        private Point m_mousePosition;
        /// <summary>
        /// Single color used both for the filled triangles and for the 1-unit stroke of lines and
        /// outlines.
        /// </summary>
        private readonly Color COLOR = Color.FromRgb(131,211,246);

        #region Public Properties

        public bool AllowDropIn { get; set; }
        public bool AllowDropBefore { get; set; }
        public bool AllowDropAfter { get; set; }
        /// <summary>
        /// Height of the top and bottom bands, in units, that count as Before or After when
        /// dropping inside is allowed; the constructor sets it to 4.
        /// </summary>
        public int Threshold { get; set; }
        public int Level { get; set; }

        private ReorderPositionType m_refReorderPosition;
        public ReorderPositionType ReorderPosition
        {
            get 
            {
                return m_refReorderPosition;
            }
            set
            {
                if (m_refReorderPosition != value)
                {
                    m_refReorderPosition = value;
                    // Redraws only on a real change, so repeated mouse moves within the same band
                    // cost no rendering.
                    InvalidateVisual();
                }
            }
        }
        #endregion

        #region Constructors

        public ReorderAdorner(UIElement element, int level, bool allowDropIn = false, bool allowDropBefore = true, bool allowDropAfter = true)
            : base(element)
        {
            AllowDropIn = allowDropIn;
            AllowDropAfter = allowDropAfter;
            AllowDropBefore = allowDropBefore;
            Threshold = 4;
            // Keeps the adorner from taking hit tests that belong to the row beneath it.
            IsHitTestVisible = false;
            Level = level;

        }
        #endregion

        #region Methods

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (ReorderPosition == ReorderPositionType.None)
            {
                return;
            }

            Rect adornedElementRect = new Rect(this.AdornedElement.RenderSize);
            // Trims one unit from the width when the width is at least 1, so lines and the outline
            // end one unit short of the element's right side.
            if (adornedElementRect.Width >= 1) { adornedElementRect.Width -= 1; }

            SolidColorBrush renderBrush = new SolidColorBrush(COLOR);
            renderBrush.Opacity = 1;
            var renderPen = new Pen(new SolidColorBrush(COLOR), 1);

            if (ReorderPosition == ReorderPositionType.Before)
            {
                // The line starts at (Level-1)*12; for Level 3 that is X 24, and for Level 0 it is
                // -12, left of the element.
                drawingContext.DrawLine(renderPen, adornedElementRect.TopLeft + new Vector((Level-1)*12,0), adornedElementRect.TopRight);

                // Triangle with its tip at the indent plus 4 and its base from Y 4 to Y -4 at the
                // indent, which gives a right-pointing marker centered on the line; it is filled
                // and has no outline.
                Point triangleFirstPoint = adornedElementRect.TopLeft + new Vector((Level - 1) * 12 + 4, 0);
                LineSegment[] triangleLineSegments = new LineSegment[2];
                triangleLineSegments[0] = new LineSegment(adornedElementRect.TopLeft + new Vector((Level - 1) * 12, 4), false);
                triangleLineSegments[1] = new LineSegment(adornedElementRect.TopLeft + new Vector((Level - 1) * 12, -4), false);
                PathFigure triangle = new PathFigure(triangleFirstPoint, triangleLineSegments, true);
                PathGeometry geometry = new PathGeometry(new PathFigure[] { triangle });

                drawingContext.DrawGeometry(renderBrush, null, geometry);
            }

            else if (ReorderPosition == ReorderPositionType.After)
            {
                // The same line and triangle, placed on the bottom edge.
                drawingContext.DrawLine(renderPen, adornedElementRect.BottomLeft + new Vector((Level - 1) * 12, 0), adornedElementRect.BottomRight);

                Point triangleFirstPoint = adornedElementRect.BottomLeft + new Vector((Level - 1) * 12 + 4, 0);
                LineSegment[] triangleLineSegments = new LineSegment[2];
                triangleLineSegments[0] = new LineSegment(adornedElementRect.BottomLeft + new Vector((Level - 1) * 12, 4), false);
                triangleLineSegments[1] = new LineSegment(adornedElementRect.BottomLeft + new Vector((Level - 1) * 12, -4), false);
                PathFigure triangle = new PathFigure(triangleFirstPoint, triangleLineSegments, true);
                PathGeometry geometry = new PathGeometry(new PathFigure[] { triangle });

                drawingContext.DrawGeometry(renderBrush, null, geometry);
            }

            else if (ReorderPosition == ReorderPositionType.Inside)
            {
                // Level 0 trims one more unit and shifts right by one. Otherwise the outline
                // starts at the indent; for Level 2 and width 200 the width becomes 199, then 187,
                // with X at 12, so the right edge stays at 199.
                if (Level == 0)
                {
                    if (adornedElementRect.Width >= 1) { adornedElementRect.Width -= 1; }
                    adornedElementRect.X += 1;
                }
                else
                {
                    if (adornedElementRect.Width >= (Level - 1) * 12) { adornedElementRect.Width -= (Level - 1) * 12; }

                    adornedElementRect.X = (Level - 1) * 12;
                }

                drawingContext.DrawRectangle(null, renderPen, adornedElementRect);
            }
        }

        public void UpdateMousePosition(Point mousePosition)
        {
            m_mousePosition = mousePosition;

            // Without drop-in, the upper half gives Before and the lower half gives After. A Y
            // exactly at mid-height, or a half whose kind is not allowed, sets nothing, so the
            // previous position stays.
            if (!AllowDropIn)
            {
                if (AllowDropBefore)
                {
                    if (m_mousePosition.Y < AdornedElement.RenderSize.Height / 2)
                    {
                        ReorderPosition = ReorderPositionType.Before;
                        return;
                    }
                }

                if (AllowDropAfter)
                {
                    if (m_mousePosition.Y > AdornedElement.RenderSize.Height / 2)
                    {
                        ReorderPosition = ReorderPositionType.After;
                        return;
                    }
                }
            }
            else
            {
                // With drop-in, only the edge bands give Before or After. For height 20 and
                // Threshold 4, Y below 4 gives Before, Y above 16 gives After, and anything else
                // gives Inside.
                if (m_mousePosition.Y < this.Threshold && AllowDropBefore)
                {
                    ReorderPosition = ReorderPositionType.Before;
                    return;
                }
                else if (this.AdornedElement.RenderSize.Height - m_mousePosition.Y < this.Threshold && AllowDropAfter)
                {
                    ReorderPosition = ReorderPositionType.After;
                    return;
                }

                else if (AllowDropIn)
                {
                    ReorderPosition = ReorderPositionType.Inside;
                    return;
                }

                ReorderPosition = ReorderPositionType.None;
            }
        }
        #endregion
    }
}
