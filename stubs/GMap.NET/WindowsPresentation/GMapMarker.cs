// Stands in for GMap.NET.WindowsPresentation.GMapMarker of GMap.NET: an item placed on the map at a
// geographic position, shown by its Shape at the local (control) pixel position the map computes.
namespace GMap.NET.WindowsPresentation
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;

    public class GMapMarker : INotifyPropertyChanged
    {
        private UIElement shape;
        private PointLatLng position;
        private int localPositionX;
        private int localPositionY;
        private int zIndex;

        /// <summary>Corners of the area the marker covers, for markers that draw an area.</summary>
        public readonly List<PointLatLng> Polygon = new List<PointLatLng>();

        public event PropertyChangedEventHandler PropertyChanged;

        public GMapMarker()
        {
        }

        public GMapMarker(PointLatLng pos)
        {
            position = pos;
        }

        /// <summary>The map showing the marker, null while it shows on none.</summary>
        public GMapControl Map { get; internal set; }

        public UIElement Shape
        {
            get { return shape; }
            set
            {
                if (shape != value) {
                    shape = value;
                    OnPropertyChanged("Shape");
                }
            }
        }

        public PointLatLng Position
        {
            get { return position; }
            set
            {
                if (position != value) {
                    position = value;
                    UpdateLocalPosition();
                    OnPropertyChanged("Position");
                }
            }
        }

        public int LocalPositionX
        {
            get { return localPositionX; }
            internal set
            {
                if (localPositionX != value) {
                    localPositionX = value;
                    OnPropertyChanged("LocalPositionX");
                }
            }
        }

        public int LocalPositionY
        {
            get { return localPositionY; }
            internal set
            {
                if (localPositionY != value) {
                    localPositionY = value;
                    OnPropertyChanged("LocalPositionY");
                }
            }
        }

        public int ZIndex
        {
            get { return zIndex; }
            set
            {
                if (zIndex != value) {
                    zIndex = value;
                    OnPropertyChanged("ZIndex");
                }
            }
        }

        /// <summary>
        /// Called by the map when its view changes, for markers with a Polygon, so the shape can
        /// follow the area on screen.
        /// </summary>
        public virtual void RegeneratePolygonShape(GMapControl map)
        {
        }

        /// <summary>Recomputes the local pixel position from Position on the current map.</summary>
        internal void UpdateLocalPosition()
        {
            if (Map != null) {
                var p = Map.FromLatLngToLocal(position);
                LocalPositionX = (int)p.X;
                LocalPositionY = (int)p.Y;
            }
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
