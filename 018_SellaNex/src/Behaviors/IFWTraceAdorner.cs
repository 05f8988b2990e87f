using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

namespace SellaNex.Behaviors
{
    /// <summary>
    /// This class extends IFWFeedbackAdorner base adorner to provide Trace visual.
    /// A trace visual is used to show trace of current point as the contact moves, regarding a trace description
    /// You should use IFWFeedbackManagerBehavior and IFWTraceBehavior to plug this adorner into a control, to serve trace feedback
    /// </summary>
    public class IFWTraceAdorner : IFWFeedbackAdorner
    {
        #region Dependency properties
        /// <summary>
        /// TraceDescription Dependency Property
        /// </summary>
        public static readonly DependencyProperty TraceDescriptionProperty = DependencyProperty.Register(
            "TraceDescription",
            typeof(IFWTraceDescription ),
            typeof(IFWTraceAdorner),
            new FrameworkPropertyMetadata((IFWTraceDescription)null));

        /// <summary>
        /// Gets or sets the TraceDescription property.
        /// </summary>
        public IFWTraceDescription TraceDescription
        {
            get { return (IFWTraceDescription)GetValue(TraceDescriptionProperty); }
            set { SetValue(TraceDescriptionProperty, value); }
        }
        #endregion

        #region Member objects
        /// <summary>
        /// Pathgeometry that keeps trace segments for rendering purposes.
        /// </summary>
        protected PathGeometry m_refPathGeometry = new PathGeometry();
        /// <summary>
        /// Pathfigure used for all path operations
        /// </summary>
        protected PathFigure m_refPathFigure = new PathFigure();
        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Create a new IFWTraceAdorner, object used as Adorner to display trace drawings.
        /// </summary>
        /// <param name="eltAdornedElement">The element which the adrono is attached to, maybe use to compute relative point coords</param>
        /// <param name="ptStartPoint">The starting point of the trace</param>
        public IFWTraceAdorner(UIElement eltAdornedElement, Point ptStartPoint) : base (eltAdornedElement, ptStartPoint)
        {
            // Trace starts at the touch-down point; each AddPoint appends a straight segment from
            // the last point.
            m_refPathFigure.StartPoint = ptStartPoint;
            // The figure is added once; later segment changes show through the shared geometry.
            m_refPathGeometry.Figures.Add(m_refPathFigure);
        }
        #endregion

        #region Methods
        public void AddPoint(Point ptNewPoint) 
        {
            // With no description set, points are ignored and nothing is recorded.
            if (TraceDescription != null)
            {
                //check if the pathfigure has reached the maximum allowed segments (stored in trace description values)
                //if this is the case, simlulate a kind of journal by removing first path figure element, and readjusting the path figure start point before beginning it.
                if (m_refPathFigure.Segments.Count < TraceDescription.MaxSegments)
                {
                    m_refPathFigure.Segments.Add(new LineSegment(ptNewPoint, true));
                }
                else
                {
                    // Without wrapping, points beyond the limit are ignored, so the trace freezes
                    // at its first segments.
                    if (TraceDescription.WrapSegmentWhenMaxReached)
                    {
                        // The cast relies on every segment being a LineSegment, which AddPoint
                        // alone ensures.
                        LineSegment eltSegmentToRemove = (LineSegment)(m_refPathFigure.Segments[0]);
                        m_refPathFigure.Segments.RemoveAt(0);
                        // The end of the removed segment becomes the new start, so the remaining
                        // path keeps its shape.
                        m_refPathFigure.StartPoint = eltSegmentToRemove.Point;
                        m_refPathFigure.Segments.Add(new LineSegment(ptNewPoint, true));
                    }
                }
            }
        }

        /// <summary>
        /// Visual rendering
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn without a description.
            if (TraceDescription != null)
            {
                base.OnRender(drawingContext);

                // Zero radius draws a single stroke; a negative radius skips the loop and draws
                // nothing.
                if (TraceDescription.HaloRadius == 0)
                {
                    drawingContext.DrawGeometry(null, new Pen(TraceDescription.Stroke, TraceDescription.StrokeThickness), m_refPathGeometry);
                }
                else
                {
                    //draw a standard halo effect around trace
                    for (int nIdx = 0; nIdx <= TraceDescription.HaloRadius; nIdx++)
                    {
                        //this is a sample implementation for halo effect, you will want to change this to different result
                        Brush refBrush = TraceDescription.Stroke.Clone();
                        if (nIdx != 0)
                        {
                            // Wider strokes are translucent; the full-opacity core is drawn first,
                            // so the halos are painted over it.
                            refBrush.Opacity = 0.2;
                        }
                        else
                        {
                            refBrush.Opacity = 1;
                        }
                        Pen refLinePen = new Pen(refBrush, TraceDescription.StrokeThickness + (nIdx * 2));

                        drawingContext.DrawGeometry(null, refLinePen, m_refPathGeometry);
                    }
                }
            }
        }
        #endregion
    }
}
