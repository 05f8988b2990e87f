using System.Windows;
using System.Windows.Media;

namespace SellaNex.Behaviors
{
    /// <summary>
    /// This class is just a simple container to store values used for Trace adorner
    /// </summary>
    public class IFWTraceDescription
    {
        #region Member objects
        /// <summary>
        /// Default keeps up to 20 segments of trace.
        /// </summary>
        protected int m_nMaxSegments = 20;
        protected bool m_bWrapSegmentWhenMaxReached = true;
        /// <summary>
        /// Default stroke is opaque white.
        /// </summary>
        protected Brush m_refStroke = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        protected double m_dStrokeThickness = 1;
        /// <summary>
        /// Default halo adds three translucent strokes around the trace.
        /// </summary>
        protected int m_nHaloRadius = 3;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the MaxSegments property.
        /// </summary>
        public int MaxSegments
        {
            get { return m_nMaxSegments; }
            set { m_nMaxSegments = value; }
        }

        /// <summary>
        /// Gets or sets the WrapSegmentWhenMaxReached property.
        /// </summary>
        public bool WrapSegmentWhenMaxReached
        {
            get { return m_bWrapSegmentWhenMaxReached; }
            set { m_bWrapSegmentWhenMaxReached = value; }
        }

        /// <summary>
        /// Gets or sets the Stroke property.
        /// </summary>
        public Brush Stroke
        {
            get { return m_refStroke; }
            set { m_refStroke = value; }
        }

        /// <summary>
        /// Gets or sets the StrokeThickness property.
        /// </summary>
        public double StrokeThickness
        {
            get { return m_dStrokeThickness; }
            set { m_dStrokeThickness = value; }
        }

        /// <summary>
        /// Gets or sets the HaloRadius property.
        /// </summary>
        public int HaloRadius
        {
            get { return m_nHaloRadius; }
            set { m_nHaloRadius = value; }
        }
        #endregion
    }
}
