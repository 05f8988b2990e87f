using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Maps.Controls.GreatMaps.Markers;

namespace SellaNex.Maps.Controls.GreatMaps.Annotations
{
    /// <summary>
    /// A marker to add annotation.
    /// </summary>
    public class IFWGreatMapsAnnotationMarker : IFWGreatMapsMarker
    {
        #region Fields
        /// <summary>
        /// These are the geographic bounds the annotation covers. Their top-left corner is also the
        /// marker position and the single polygon point.
        /// </summary>
        protected RectLatLng m_refBounds;
        /// <summary>
        /// Annotation displayed by the marker.
        /// </summary>
        protected IFWGreatMapsAnnotationMarkerControl m_refAnnotationControl;

        /// <summary>
        /// Indicates if the bounds has changed or not.
        /// </summary>
        protected bool m_bBoundsChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Gets annotation strokes.
        /// </summary>
        public StrokeCollection Strokes
        {
            get
            {
                // Null means there is no annotation control to take strokes from, and callers such
                // as ChangeBounds check for it.
                if (m_refAnnotationControl == null)
                {
                    return null;
                }
                return m_refAnnotationControl.Strokes;
            }
        }

        #region IsStrokesRenderingEnabled Property
        /// <summary>
        /// State which indicate if the strokes should be displayed.
        /// </summary>
        protected bool m_refIsStrokesRenderingEnabled = true;

        /// <summary>
        /// Indicates if the strokes should be displayed.
        /// </summary>
        public bool IsStrokesRenderingEnabled
        {
            get
            {
                return m_refIsStrokesRenderingEnabled;
            }

            set
            {
                //Gets the old value
                var refOldValue = m_refIsStrokesRenderingEnabled;

                //Checks if the new value should be applied
                if (ValidateIsStrokesRenderingEnabledChange(refOldValue, value) == true)
                {
                    //Applies the new value
                    m_refIsStrokesRenderingEnabled = value;

                    //Handles the change
                    HandleIsStrokesRenderingEnabledChanged(refOldValue, m_refIsStrokesRenderingEnabled);

                    //Notifies listeners
                    OnPropertyChanged("IsStrokesRenderingEnabled");

                    //Raises the event
                    RaiseIsStrokesRenderingEnabledChanged(refOldValue, m_refIsStrokesRenderingEnabled);
                }
            }
        }

        /// <summary>
        /// Occurs when the property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsStrokesRenderingEnabledChanged;

        /// <summary>
        /// Raises the IsStrokesRenderingEnabled changed event.
        /// </summary>
        /// <param name="refOldValue">Indicates the old value.</param>
        /// <param name="refNewValue">Indicates the new value.</param>
        protected void RaiseIsStrokesRenderingEnabledChanged(bool refOldValue, bool refNewValue)
        {
            //Checks listeners
            if (IsStrokesRenderingEnabledChanged != null)
            {
                //Raises the event
                IsStrokesRenderingEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Checks if the value of IsStrokesRenderingEnabled is valid.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested new value.</param>
        protected virtual bool ValidateIsStrokesRenderingEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            //Checks the new value
            return (refOldValue != refRequestedValue);
        }
        #region Event handlers
        /// <summary>
        /// Performs operations when the IsStrokesRenderingEnabled property has changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleIsStrokesRenderingEnabledChanged(bool refOldValue, bool refNewValue)
        {
            // The new state is passed on to the annotation control, which does the actual showing
            // or hiding of the strokes.
            if (m_refAnnotationControl != null)
            {
                m_refAnnotationControl.IsStrokesRenderingEnabled = refNewValue;
            }
        }
        #endregion
        #endregion
        #endregion

        #region Methods
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IFWGreatMapsAnnotationMarker"/> class.
        /// </summary>
        /// <param name="boundsOfMap">The bounds of the marker on the map.</param>
        public IFWGreatMapsAnnotationMarker(RectLatLng boundsOfMap)
            : base(boundsOfMap.LocationTopLeft)
        {
            // The annotation control is created once, here, and becomes the marker shape. The
            // single polygon point is what ChangeBounds later replaces through Polygon[0].
            m_refAnnotationControl = new IFWGreatMapsAnnotationMarkerControl();
            Shape = m_refAnnotationControl;
            Polygon.Add(boundsOfMap.LocationTopLeft);
            m_refBounds = boundsOfMap;
        }
        #endregion

        #region Base class overrides

        /// <summary>
        /// The configuration is passed on to the annotation control, so both always hold the same
        /// value.
        /// </summary>
        protected override void HandleAnnotationConfigurationChanged(IFWAnnotationConfiguration refOldValue,
                                                                      IFWAnnotationConfiguration refNewValue)
        {
            if (m_refAnnotationControl != null)
            {
                m_refAnnotationControl.AnnotationConfiguration = refNewValue;
            }
        }

        /// <summary>
        /// Regenerates the bounds.
        /// </summary>
        /// <param name="map">The current map instance.</param>
        public override void RegeneratePolygonShape(GMapControl map)
        {
            if (map == null)
            {
                return;
            }

            // When the bounds lie outside the visible area, the control is collapsed, so nothing
            // draws off screen.
            if (IntersectsWith(map.ViewArea))
            {
                var topleftShape = map.FromLatLngToLocal(m_refBounds.LocationTopLeft);
                var rightbottomShape = map.FromLatLngToLocal(m_refBounds.LocationRightBottom);

                // Despite their names, left holds the pixel width and right the pixel height. For
                // example, corners at (100,50) and (400,250) give left 300 and right 200.
                long left = rightbottomShape.X - topleftShape.X;
                long right = rightbottomShape.Y - topleftShape.Y;
                if (m_refAnnotationControl != null)
                {
                    // A box under 10 pixels in either direction is collapsed, as when the map is
                    // zoomed far out.
                    if (right < 10 || left < 10)
                    {
                        m_refAnnotationControl.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        // The control origin sits at the top-left corner of the bounds, so
                        // offsetting by minus that corner puts the clip exactly on the map
                        // viewport. Ink outside the map is hidden.
                        var rectangleGeometry = new RectangleGeometry(new Rect(-topleftShape.X,
                                                                                -topleftShape.Y, map.ActualWidth,
                                                                                map.ActualHeight));
                        m_refAnnotationControl.Clip = rectangleGeometry;

                        // On a zoom, strokes are scaled by the ratio of new to old size. For
                        // example, a 150x100 control growing to 300x200 scales by 2 and 2.
                        // ChangeBounds sets the flag to skip this step, because there the strokes
                        // are shifted instead.
                        if (!m_bBoundsChanged)
                        {
                            //Apply scaling to strokes
                            var currentWidth = m_refAnnotationControl.Width;
                            var currentHeight = m_refAnnotationControl.Height;
                            var scaleX = left / currentWidth;
                            var scaleY = right / currentHeight;
                            m_refAnnotationControl.ApplyScale(scaleX, scaleY);
                        }

                        // The new size is stored after scaling, so the next call compares against
                        // this size.
                        m_refAnnotationControl.Width = left;
                        m_refAnnotationControl.Height = right;
                        m_refAnnotationControl.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            else
            {
                if (m_refAnnotationControl != null)
                {
                    m_refAnnotationControl.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public Rect GetBoundsInMap()
        {
            // With no map there are no pixel coordinates, so Rect.Empty is returned.
            if (Map == null)
            {
                return Rect.Empty;
            }

            var topleftShape = Map.FromLatLngToLocal(m_refBounds.LocationTopLeft);
            var rightbottomShape = Map.FromLatLngToLocal(m_refBounds.LocationRightBottom);

            long left = rightbottomShape.X - topleftShape.X;
            long right = rightbottomShape.Y - topleftShape.Y;

            // This is the same width and height calculation as in RegeneratePolygonShape, as a
            // rectangle in map pixels.
            return new Rect(topleftShape.X, topleftShape.Y, left, right);

        }

        /// <summary>
        /// Changes the bounds.
        /// </summary>
        /// <param name="boundsOfMap">The new bounds.</param>
        public void ChangeBounds(RectLatLng boundsOfMap)
        {
            // The pixel bounds are taken before the change, so they can be compared with the
            // bounds afterwards.
            var boundsBeforeChange = GetBoundsInMap();

            // This flag stays true only during this call, so RegeneratePolygonShape resizes the
            // control without rescaling the strokes.
            m_bBoundsChanged = true;

            //Set bounds
            m_refBounds = boundsOfMap;

            //Update polygon
            Polygon[0] = boundsOfMap.LocationTopLeft;

            // The position moves with the new top-left corner, so the marker origin matches the
            // bounds.
            Position = boundsOfMap.LocationTopLeft;

            //Regenerate the shape of the marker
            RegeneratePolygonShape(Map);

            var boundsAfterChange = GetBoundsInMap();

            //Translates strokes
            if (Strokes != null)
            {
                // Strokes are offset by the old corner minus the new one. For example, if the
                // corner moves from x 100 to x 130, strokes shift by -30 and keep their place on
                // the map.
                var translate = new TranslateTransform(boundsBeforeChange.X - boundsAfterChange.X, boundsBeforeChange.Y - boundsAfterChange.Y);
                // The transform is applied to a copy of the list, so the loop does not read the
                // live collection while changing strokes.
                var strokes = Strokes.ToList();
                foreach (var stroke in strokes)
                {
                    stroke.Transform(translate.Value, false);
                }
            }

            // The flag is reset, so later zooms scale the strokes again.
            m_bBoundsChanged = false;
        }

        /// <summary>
        /// Check if a rect if intersecting with the bounds of the marker.
        /// </summary>
        /// <param name="rect">The rect to check.</param>
        /// <returns>True if the rect is intersecting with the bounds of the marker, false if not.</returns>
        public bool IntersectsWith(RectLatLng rect)
        {
            // This uses latitude and longitude, where Top is north of Bottom. The rectangles count
            // as intersecting when an edge of one lies inside the other on both axes. Touching
            // edges count, because the checks use >= and <=.
            bool isIntersectingWithBounds = (
                (
                (rect.Top >= m_refBounds.Bottom && rect.Top <= m_refBounds.Top)
                || (rect.Bottom >= m_refBounds.Bottom && rect.Bottom <= m_refBounds.Top)
                || (m_refBounds.Top >= rect.Bottom && m_refBounds.Top <= rect.Top)
                || (m_refBounds.Bottom >= rect.Bottom && m_refBounds.Bottom <= rect.Top)
                )
                && (
                (rect.Right >= m_refBounds.Left && rect.Right <= m_refBounds.Right)
                || (rect.Left >= m_refBounds.Left && rect.Left <= m_refBounds.Right)
                || (m_refBounds.Right >= rect.Left && m_refBounds.Right <= rect.Right)
                || (m_refBounds.Left >= rect.Left && m_refBounds.Left <= rect.Right)
                )
                );

            return isIntersectingWithBounds;
        }
        #endregion
        #endregion
    }
}
