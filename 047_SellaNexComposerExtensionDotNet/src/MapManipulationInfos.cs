/*
 * Tracks the latitude, longitude, width, height and container orientation design properties of a
 * visual placed on a map, so that a manipulation can read the visual's geometry in map-local
 * pixels and write results back. InitializeProperties looks up the five properties and subscribes
 * to their change events. UpdateInitialPropertiesValues then projects the latitude and longitude
 * to local X/Y and builds the rotated initial bounding box. ResetPropertiesValues snapshots the
 * current values into the m_refLast fields before removing explicit values, and
 * RecallPropertiesValues writes that snapshot back through SetProperties. A property whose value
 * is a binding is never overwritten or removed, and the move, resize and rotate checks forbid the
 * matching manipulation when a property is bound or missing.
 */
using Scene.Plugin.Composer.Manipulation;
using System.Windows.Media;
using System.Windows;
using GMap.NET;
using Scene.Plugin.Composer.Manipulation.Managers;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Common;
using SellaNex.Maps.Controls.GreatMaps;
using SellaNex.Helpers;



namespace SellaNex.Composer.Extension.DotNet
{
    public class MapManipulationInfos : ManipulationInfos, IPositionManipulationInfos
    {
        #region Properties

        public DesignPropertyVM LatitudeProperty { get; protected set; }
        public DesignPropertyVM LongitudeProperty { get; protected set; }
        public DesignPropertyVM WidthProperty { get; protected set; }
        public DesignPropertyVM HeightProperty { get; protected set; }
        public DesignPropertyVM OrientationProperty { get; protected set; }
        public IFWGreatMaps Map { get; protected set; }
        public IFWLatitude Latitude { get; protected set; }
        public IFWLongitude Longitude { get; protected set; }
        /// <summary>
        /// X and Y are the visual's center in map-local pixels, obtained from
        /// Map.FromLatLngToLocal; Width and Height are laid out around that center in the bounding
        /// box.
        /// </summary>
        public double X { get; protected set; }
        public double Y { get; protected set; }
        public double Width { get; protected set; }
        public double Height { get; protected set; }
        public double Orientation { get; protected set; }

        /// <summary>
        /// This snapshot is filled by ResetPropertiesValues and written back by
        /// RecallPropertiesValues; it stays null until ResetPropertiesValues has run.
        /// </summary>
        protected object m_refLastLatitude;
        protected object m_refLastLongitude;
        protected object m_refLastWidth;
        protected object m_refLastHeight;
        protected object m_refLastOrientation;
        #endregion


        #region Constructor

        public MapManipulationInfos(VisualManipulator refVisualManipulator, IFWGreatMaps refMap)
            : base(refVisualManipulator, false)
        {            
            // Map must be assigned before InitializeProperties, because that method does nothing
            // while Map is null.
            Map = refMap;
            InitializeProperties();
        }
        #endregion


        #region Init

        protected override void InitializeProperties()
        {
            if (Map != null)
            {
                LatitudeProperty = Visual.GetProperty("Latitude");
                LongitudeProperty = Visual.GetProperty("Longitude");
                WidthProperty = Visual.GetProperty("Width");
                HeightProperty = Visual.GetProperty("Height");
                // Orientation is looked up in the "Container" group, while the other four
                // properties are looked up by name alone.
                OrientationProperty = Visual.GetProperty("Container","Orientation");

                // Handlers are attached only when all five properties were found; every other
                // method repeats this all-five check and does nothing otherwise.
                if (LatitudeProperty != null && LongitudeProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
                {
                    LatitudeProperty.ValueChanged += OnAnyPropertyValueChanged;
                    LongitudeProperty.ValueChanged += OnAnyPropertyValueChanged;
                    WidthProperty.ValueChanged += OnAnyPropertyValueChanged;
                    HeightProperty.ValueChanged += OnAnyPropertyValueChanged;
                    OrientationProperty.ValueChanged += OnAnyPropertyValueChanged;

                    LatitudeProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                    LongitudeProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                    WidthProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                    HeightProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                    OrientationProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                    
                }
                // This runs even when a property is missing; in that case it only refreshes the
                // forbidden-manipulation flags, which then report the affected manipulations as
                // forbidden.
                UpdateInitialPropertiesValues();
            }
        }

        public override void UpdateInitialPropertiesValues()
        {
            if (LatitudeProperty != null && LongitudeProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            { 
                // The casts require CurrentValue to hold an IFWLatitude, an IFWLongitude and boxed
                // doubles; any other runtime type, such as a boxed int, throws
                // InvalidCastException.
                Latitude = (IFWLatitude)LatitudeProperty.CurrentValue;
                Longitude = (IFWLongitude)LongitudeProperty.CurrentValue;

                GPoint position = Map.FromLatLngToLocal(new PointLatLng(Latitude.Value, Longitude.Value));
                X = position.X;
                Y = position.Y;
                Width = (double)WidthProperty.CurrentValue;
                Height = (double)HeightProperty.CurrentValue;
                Orientation = (double)OrientationProperty.CurrentValue;

                RotateTransform rotation = new RotateTransform(Orientation, X, Y);
                // The unrotated rect is centered on (X, Y), and TransformBounds returns the
                // axis-aligned bounds of that rect rotated about its center. For example, with
                // Width 100, Height 50, Orientation 90 and center (200, 100), the rect spans x
                // 150..250 and y 75..125, and the result spans x 175..225 and y 50..150.
                InitialBoundingBox = rotation.TransformBounds(new Rect(new Point(X - Width / 2, Y - Height / 2), new Size(Width, Height)));
            }

            // The forbidden flags are recomputed on every refresh, so they follow the current
            // binding state of each property.
            UpdateManipulatorForbiddenManipulations();
        }

        public void SetProperties(object refLatitude, object refLongitude, object refWidth, object refHeight, object refOrientation)
        {
            if (LatitudeProperty != null && LongitudeProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            {
                // Each property is checked on its own, so a bound property keeps its binding while
                // the others still receive explicit values; a call can therefore update only some
                // of the five.
                if (!(LatitudeProperty.Value is DesignBindingValueVM))
                   LatitudeProperty.SetValue(new DesignExplicityValueVM(refLatitude));

                if (!(LongitudeProperty.Value is DesignBindingValueVM))
                    LongitudeProperty.SetValue(new DesignExplicityValueVM(refLongitude));

                if (!(WidthProperty.Value is DesignBindingValueVM))
                    WidthProperty.SetValue(new DesignExplicityValueVM(refWidth));

                if (!(HeightProperty.Value is DesignBindingValueVM))
                    HeightProperty.SetValue(new DesignExplicityValueVM(refHeight));

                if (!(OrientationProperty.Value is DesignBindingValueVM))
                    OrientationProperty.SetValue(new DesignExplicityValueVM(refOrientation));                
            }
        }

        public override void ForcePropertiesValues()
        {
            if (LatitudeProperty != null && LongitudeProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            {
                // Re-applies the current values as explicit DesignExplicityValueVM values, with
                // bound properties skipped as in SetProperties.
                SetProperties(LatitudeProperty.CurrentValue, LongitudeProperty.CurrentValue, WidthProperty.CurrentValue, HeightProperty.CurrentValue, OrientationProperty.CurrentValue);                
            }
        }

        public override void RecallPropertiesValues()
        {
            if (LatitudeProperty != null && LongitudeProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            {
                // If ResetPropertiesValues has not run yet, the m_refLast fields are null and null
                // is passed as each explicit value.
                SetProperties(m_refLastLatitude, m_refLastLongitude, m_refLastWidth, m_refLastHeight, m_refLastOrientation);
            }
        }

        public override void ResetPropertiesValues()
        {
            // The snapshot below is taken before any PerformPropertyRemoving call, so
            // RecallPropertiesValues restores the values that were in effect before the removals.
            base.ResetPropertiesValues();

            if (LatitudeProperty != null && LongitudeProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            {
                m_refLastLatitude = LatitudeProperty.CurrentValue;
                m_refLastLongitude = LongitudeProperty.CurrentValue;
                m_refLastWidth = WidthProperty.CurrentValue;
                m_refLastHeight = HeightProperty.CurrentValue;
                m_refLastOrientation = OrientationProperty.CurrentValue;

                if (!(LatitudeProperty.Value is DesignBindingValueVM))
                    LatitudeProperty.PerformPropertyRemoving();

                if (!(LongitudeProperty.Value is DesignBindingValueVM))
                    LongitudeProperty.PerformPropertyRemoving();

                if (!(WidthProperty.Value is DesignBindingValueVM))
                    WidthProperty.PerformPropertyRemoving();

                if (!(HeightProperty.Value is DesignBindingValueVM))
                    HeightProperty.PerformPropertyRemoving();

                if (!(OrientationProperty.Value is DesignBindingValueVM))
                    OrientationProperty.PerformPropertyRemoving();
            }
        }

        /// <summary>
        /// After the handlers are detached, the references are cleared, so later calls become
        /// no-ops and the Compute methods report move, resize and rotate as forbidden.
        /// </summary>
        protected override void ReleaseProperties()
        {
            if (LatitudeProperty != null && LongitudeProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            {
                LatitudeProperty.ValueChanged -= OnAnyPropertyValueChanged;
                LongitudeProperty.ValueChanged -= OnAnyPropertyValueChanged;
                WidthProperty.ValueChanged -= OnAnyPropertyValueChanged;
                HeightProperty.ValueChanged -= OnAnyPropertyValueChanged;
                OrientationProperty.ValueChanged -= OnAnyPropertyValueChanged;

                LatitudeProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;
                LongitudeProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;
                WidthProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;
                HeightProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;
                OrientationProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;

                LatitudeProperty = null;
                LongitudeProperty = null;
                WidthProperty = null;
                HeightProperty = null;
                OrientationProperty = null;
            }
        }
        #endregion

        /// <summary>
        /// Each null test comes before the matching .Value access, and the || operator
        /// short-circuits, so a missing property yields true instead of throwing.
        /// </summary>
        protected override bool ComputeManipulatorIsMoveForbidden()
        {
            return (LatitudeProperty == null ||
            LatitudeProperty.Value is DesignBindingValueVM ||
            LongitudeProperty == null ||
            LongitudeProperty.Value is DesignBindingValueVM);
        }

        protected override bool ComputeManipulatorIsResizeForbidden()
        {
            return (WidthProperty == null ||
                WidthProperty.Value is DesignBindingValueVM ||
                HeightProperty == null ||
                HeightProperty.Value is DesignBindingValueVM);
        }

        protected override bool ComputeManipulatorIsRotateForbidden()
        {
            return (OrientationProperty == null ||
                OrientationProperty.Value is DesignBindingValueVM);
        }


        /// <summary>
        /// This is an explicit interface implementation that exposes the inherited
        /// InitialBoundingBox through IPositionManipulationInfos.
        /// </summary>
        Rect IPositionManipulationInfos.InitialBoundingBox { get { return InitialBoundingBox; } }
    }
}
