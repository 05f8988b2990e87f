/*
 * Control that exposes a Geometry dependency property to satisfy IGeometryProvider. Each value
 * change goes from a static callback to the instance method OnGeometryChanged, which receives the
 * old and new geometries.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Scene.Plugin.Composer.Controls;

    public class MultiselectionBoundsControl : Control, IGeometryProvider
    {
        #region Painting

        /// <summary>
        /// Defaults to null.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(
            "Geometry",
            typeof(Geometry),
            typeof(MultiselectionBoundsControl),
            new FrameworkPropertyMetadata( null,  OnGeometryChanged) );

        public Geometry Geometry
        {
            get { return (Geometry)GetValue( GeometryProperty ); }
            set { SetValue( GeometryProperty, value ); }
        }

        private static void OnGeometryChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            MultiselectionBoundsControl refBoundsControl = (MultiselectionBoundsControl)d;
            Geometry refOldGeometry = (Geometry)e.OldValue;
            // Inside the change callback the property already returns the new value, so this
            // equals e.NewValue.
            Geometry refNewGeometry = refBoundsControl.Geometry;

            refBoundsControl.OnGeometryChanged( refOldGeometry, refNewGeometry );
        }

        protected void OnGeometryChanged( Geometry refOldGeometry, Geometry refNewGeometry )
        {
        }

        #endregion
    }
}
