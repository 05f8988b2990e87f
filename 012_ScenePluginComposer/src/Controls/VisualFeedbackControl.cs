/*
 * Non-interactive overlay control that draws feedback for a VisualFeedbackVM and exposes a
 * Geometry through IGeometryProvider. Changes to each dependency property are routed from a static
 * callback to an instance hook, so subclasses can react by overriding OnViewModelChanged.
 * Disposing clears the view model, which runs that hook once more with a null new value.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SellaNex.Composer.Controls;
using SellaNex.Composer.Extensibility.Services;

namespace Scene.Plugin.Composer.Controls
{
    public class VisualFeedbackControl : Control, IGeometryProvider, IDisposable
    {
        #region ViewModel

        /// <summary>
        /// The changed callback sends every assignment, including null, through OnViewModelChanged.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(VisualFeedbackVM), typeof(VisualFeedbackControl), new FrameworkPropertyMetadata(null, OnViewModelChanged));

        [Category("VisualFeedbackControl Properties")]
        [Description("Gets or sets the ViewModel property. This dependency property indicates the viewmodel being represented by this control.")]
        public VisualFeedbackVM ViewModel
        {
            get
            {
                return (VisualFeedbackVM)GetValue(ViewModelProperty);
            }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        /// <summary>
        /// The new value is read back from the property rather than taken from e.NewValue. The
        /// instance hook then gets the old and new view models.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var visualFeedback = (VisualFeedbackControl)d;
            var oldViewModel = (VisualFeedbackVM)e.OldValue;
            VisualFeedbackVM newViewModel = visualFeedback.ViewModel;
            visualFeedback.OnViewModelChanged(oldViewModel, newViewModel);
        }

        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Geometry. 
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry), typeof(VisualFeedbackControl), new FrameworkPropertyMetadata(null, OnGeometryChanged));

        /// <summary>
        /// Forwards the old and new geometry to the instance method of the same name. That method
        /// has an empty body here.
        /// </summary>
        private static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var visualFeedback = (VisualFeedbackControl)d;
            Geometry oldGeometry = (Geometry)e.OldValue;
            Geometry newGeometry = visualFeedback.Geometry;
            visualFeedback.OnGeometryChanged(oldGeometry, newGeometry);
        }
        /// <summary>
        /// Called when the geometry property value changed.
        /// </summary>
        /// <param name="oldGeometry">The old geometry.</param>
        /// <param name="newGeometry">The new geometry.</param>
        protected void OnGeometryChanged(Geometry oldGeometry, Geometry newGeometry)
        {
        }
        #endregion

        static VisualFeedbackControl()
        {
            // Makes the control look up a default style keyed by its own type instead of
            // Control's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(VisualFeedbackControl), new FrameworkPropertyMetadata(typeof(VisualFeedbackControl)));
        }
        public VisualFeedbackControl()
        {
            // Hit testing is off, so mouse input passes through the feedback to the elements under
            // it.
            this.IsHitTestVisible = false;
        }

        protected virtual void OnViewModelChanged(VisualFeedbackVM oldViewModel, VisualFeedbackVM newViewModel)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Setting the view model to null fires OnViewModelChanged with a null new value. Overrides
        /// can release per-view-model state there.
        /// </summary>
        public virtual void Dispose()
        {
            ViewModel = null;
        }

        #endregion

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            // Marking DragEnter handled keeps the event from being handled again further along its
            // route.
            e.Handled = true;
        }
    }
}
