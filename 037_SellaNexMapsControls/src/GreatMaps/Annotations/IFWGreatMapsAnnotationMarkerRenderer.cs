/*
 * Draws a stroke collection as a layer that takes no mouse input, redrawing whenever the
 * collection or the enable flag changes because both are registered with AffectsRender. Assigning
 * a new collection turns rendering back on, and ApplyScale rescales the current strokes in place.
 */
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;

namespace SellaNex.Maps.Controls.GreatMaps.Annotations
{
    public class IFWGreatMapsAnnotationMarkerRenderer : System.Windows.Controls.Control
    {
        public static readonly System.Windows.DependencyProperty StrokesProperty = System.Windows.DependencyProperty.Register("Strokes", typeof    (System.Windows.Ink.StrokeCollection), typeof(Controls.GreatMaps.Annotations.IFWGreatMapsAnnotationMarkerRenderer), new     System.Windows.FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,     new     System.Windows.PropertyChangedCallback(OnStrokesChanged)));

        public StrokeCollection Strokes { get { return ((System.Windows.Ink.StrokeCollection)(GetValue(StrokesProperty))); } set       { SetValue(StrokesProperty, value); } }

        /// <summary>
        /// Passes the previous collection first and the current one second to the virtual overload.
        /// </summary>
        private static void OnStrokesChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
			var pSender = ((Controls.GreatMaps.Annotations.IFWGreatMapsAnnotationMarkerRenderer)(d));
			var pNewStrokesCollection = ((System.Windows.Ink.StrokeCollection)(e.OldValue));
			var pOldStrokesCollection = pSender.Strokes;
			pSender.OnStrokesChanged(pNewStrokesCollection, pOldStrokesCollection);
        }
        /// <summary>
        /// Any newly assigned collection re-enables rendering, undoing an earlier false set by the
        /// owning control.
        /// </summary>
        protected virtual void OnStrokesChanged(StrokeCollection oldStrokes, StrokeCollection newStrokes)
        {
			IsStrokeRenderingEnabled = true;
        }
        public static readonly DependencyProperty IsStrokeRenderingEnabledProperty = DependencyProperty.Register("IsStrokeRenderingEnabled",	typeof(bool),	typeof(Controls.GreatMaps.Annotations.IFWGreatMapsAnnotationMarkerRenderer),    new FrameworkPropertyMetadata((true), FrameworkPropertyMetadataOptions.AffectsRender));
        public bool IsStrokeRenderingEnabled { get { return ((bool)(GetValue(IsStrokeRenderingEnabledProperty))); } set { SetValue(IsStrokeRenderingEnabledProperty, value); } }
        public IFWGreatMapsAnnotationMarkerRenderer()
        {
			// Lets mouse input pass through to the map beneath.
			IsHitTestVisible = false;
        }
        /// <summary>
        /// Strokes are drawn only when enabled and a collection has been assigned.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if(IsStrokeRenderingEnabled && Strokes != null)
            {
                foreach (var pStroke in Strokes)
                    pStroke.Draw(drawingContext, pStroke.DrawingAttributes);
            }
        }
        /// <summary>
        /// Each stroke's points are multiplied by the scale matrix in place, and false leaves the
        /// stylus tip shape unscaled. Example: scale (2, 0.5) moves a point at (10, 40) to (20,
        /// 20).
        /// </summary>
        public void ApplyScale(double scaleX, double scaleY)
        {
            var pScaleTransformer = new ScaleTransform(scaleX, scaleY);
            foreach (var pStroke in Strokes)
                pStroke.Transform(pScaleTransformer.Value, false);
        }
    }
}
