// Stands in for Microsoft.Surface.Presentation.Controls.SurfaceScrollViewer (Microsoft Surface SDK
// 2.0): a scroll viewer panned by touch, with flick inertia. WPF 4's own touch panning does the
// work here; IsScrolling is true from the start of a pan until its inertia ends, and StopFlick ends
// the inertia of the running pan.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Microsoft.Surface.Presentation.Controls
{
    public class SurfaceScrollViewer : ScrollViewer
    {
        private static readonly DependencyPropertyKey IsScrollingPropertyKey =
            DependencyProperty.RegisterReadOnly("IsScrolling", typeof(bool), typeof(SurfaceScrollViewer), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsScrollingProperty = IsScrollingPropertyKey.DependencyProperty;

        public static readonly DependencyProperty ElasticityProperty =
            DependencyProperty.Register("Elasticity", typeof(Vector), typeof(SurfaceScrollViewer), new FrameworkPropertyMetadata(new Vector(0.4, 0.4)));

        private bool m_bStopFlickRequested;

        static SurfaceScrollViewer()
        {
            PanningModeProperty.OverrideMetadata(typeof(SurfaceScrollViewer), new FrameworkPropertyMetadata(PanningMode.Both));
        }

        public bool IsScrolling
        {
            get { return (bool)GetValue(IsScrollingProperty); }
        }

        /// <summary>
        /// How far, as a share of the viewport, the content may be pulled past its ends.
        /// </summary>
        public Vector Elasticity
        {
            get { return (Vector)GetValue(ElasticityProperty); }
            set { SetValue(ElasticityProperty, value); }
        }

        /// <summary>
        /// Ends the inertia of the running flick; the content stops where it is.
        /// </summary>
        public void StopFlick()
        {
            if (IsScrolling)
                m_bStopFlickRequested = true;
        }

        protected override void OnManipulationStarted(ManipulationStartedEventArgs e)
        {
            m_bStopFlickRequested = false;
            SetValue(IsScrollingPropertyKey, true);
            base.OnManipulationStarted(e);
        }

        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            if (m_bStopFlickRequested && e.IsInertial)
            {
                m_bStopFlickRequested = false;
                e.Complete();
                e.Handled = true;
                return;
            }
            base.OnManipulationDelta(e);
        }

        protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            base.OnManipulationCompleted(e);
            m_bStopFlickRequested = false;
            SetValue(IsScrollingPropertyKey, false);
        }
    }
}
