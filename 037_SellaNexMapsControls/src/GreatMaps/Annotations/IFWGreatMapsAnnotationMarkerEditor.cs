/*
 * Holds the annotation strokes for an editor control and clears them when the bound annotation
 * configuration requests erase-all. The AnnotationConfiguration change callback moves the
 * EraseAllRequested subscription from the old configuration to the new one, so only the current
 * configuration can clear the strokes. The constructor gives each instance its own empty stroke
 * collection. ApplyScale rescales every stroke in place by separate horizontal and vertical
 * factors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using SellaNex.Common;
using SellaNex.Controls.Common;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Maps.Controls.GreatMaps.Annotations
{
    /// <summary>
    /// Represent the control for the IFWGreatMapsAnnotationMarker
    /// </summary>
    [TemplatePart(Name = "PART_InkCanvas", Type = typeof(IFWInkCanvas))]
    public class IFWGreatMapsAnnotationMarkerEditor : Control
    {
        #region Annotation Configuration Dependency Property

        public static readonly DependencyProperty AnnotationConfigurationProperty =
                          DependencyProperty.Register("AnnotationConfiguration",
                          typeof(IFWAnnotationConfiguration), typeof(IFWGreatMapsAnnotationMarkerEditor),
                          new FrameworkPropertyMetadata(null, OnAnnotationConfigurationChanged));

        public IFWAnnotationConfiguration AnnotationConfiguration
        {
            get { return (IFWAnnotationConfiguration)GetValue(AnnotationConfigurationProperty); }
            set { SetValue(AnnotationConfigurationProperty, value); }
        }

        private static void OnAnnotationConfigurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWGreatMapsAnnotationMarkerEditor)d;
            var oldValue = (IFWAnnotationConfiguration)e.OldValue;
            IFWAnnotationConfiguration newValue = control.AnnotationConfiguration;
            control.OnAnnotationConfigurationChanged(oldValue, newValue);
        }

        /// <summary>
        /// Detaching from the old configuration stops a replaced configuration from still clearing
        /// this control's strokes, and stops it from keeping a handler that points at this control.
        /// </summary>
        protected virtual void OnAnnotationConfigurationChanged(IFWAnnotationConfiguration oldAnnotationConfiguration, IFWAnnotationConfiguration newAnnotationConfiguration)
        {
            //Unsubscribe old configuration events
            if (oldAnnotationConfiguration != null)
            {
                oldAnnotationConfiguration.EraseAllRequested -= OnEraseAllAnnotationRequested;
            }

            //Subscribe new configuration events
            if (newAnnotationConfiguration != null)
            {
                newAnnotationConfiguration.EraseAllRequested += OnEraseAllAnnotationRequested;
            }
        }

        protected virtual void OnEraseAllAnnotationRequested(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // Strokes can be set to null through the dependency property, so this guard is needed;
            // the existing collection is emptied in place rather than replaced.
            if (Strokes != null)
            {
                Strokes.Clear();
            }
        }

        #endregion

        #region Strokes Dependency Property

        public static readonly DependencyProperty StrokesProperty =
                         DependencyProperty.Register("Strokes",
                                                     typeof(StrokeCollection), typeof(IFWGreatMapsAnnotationMarkerEditor),
                         new FrameworkPropertyMetadata(null, OnStrokesChanged));

        public StrokeCollection Strokes
        {
            get { return (StrokeCollection)GetValue(StrokesProperty); }
            set { SetValue(StrokesProperty, value); }
        }

        private static void OnStrokesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWGreatMapsAnnotationMarkerEditor)d;
            var oldValue = (StrokeCollection)e.OldValue;
            StrokeCollection newValue = control.Strokes;
            control.OnStrokesChanged(oldValue, newValue);
        }

        /// <summary>
        /// Empty hook for subclasses. It runs only when a different collection instance is
        /// assigned, not when strokes are added to or removed from the same collection.
        /// </summary>
        protected virtual void OnStrokesChanged(StrokeCollection oldStrokes, StrokeCollection newStrokes)
        {
        }
        #endregion

        #region Methods
        public IFWGreatMapsAnnotationMarkerEditor()
        {
            // Set per instance because the registered default is null, which would leave Strokes
            // empty of any collection.
            Strokes = new StrokeCollection();
        }

        /// <summary>
        /// Example: scaleX 2 and scaleY 0.5 double each stroke point's X and halve its Y, measured
        /// from (0,0) rather than the stroke's centre. Passing false leaves stylus tip shapes
        /// unscaled. Strokes must not be null when this is called.
        /// </summary>
        public void ApplyScale(double scaleX, double scaleY)
        {
            var scaleTransform = new ScaleTransform(scaleX, scaleY);

            foreach (Stroke stroke in Strokes)
            {
                stroke.Transform(scaleTransform.Value, false);
            }
        }

        #endregion
    }
}
