/*
 * Draws a touch trace that follows each finger, as a feedback behavior. The public settings are
 * copied into a trace description, which is rebuilt when a setting changes while attached and
 * again on attach. InitializeAdorner creates one trace adorner per touch device, gives it the
 * current description, sizes it to the main window's first visual child and stores it by touch id.
 * UpdateAdorner then appends each new touch point to that adorner and asks for a redraw.
 */
#region Using directives
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
#endregion

namespace SellaNex.Behaviors
{
    public class IFWTraceFeedbackBehavior : IFWFeedbackBehavior
    {
        /// <summary>
        /// Defaults used until a property setter changes them; each setter also rebuilds the trace
        /// description.
        /// </summary>
        protected int m_nMaxSegments = 20;
        protected bool m_bWrapSegmentWhenMaxReached = true; 
        protected Brush m_refStroke = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        protected double m_dStrokeThickness = 5;
        protected int m_nHaloRadius = 5;
        protected IFWTraceDescription m_refTraceDescription;

        #region Public Methods

        public int MaxSegments
        {
            get { return m_nMaxSegments; }
            set
            {
                m_nMaxSegments = value;
                UpdateIFWTraceDescription();
            }
        }

        public bool WrapSegmentWhenMaxReached
        {
            get { return m_bWrapSegmentWhenMaxReached; }
            set 
            { 
                m_bWrapSegmentWhenMaxReached = value;
                UpdateIFWTraceDescription();
            }
        }

        public Brush Stroke
        {
            get { return m_refStroke; }
            set 
            { 
                m_refStroke = value;
                UpdateIFWTraceDescription();
            }
        }

        public double StrokeThickness
        {
            get { return m_dStrokeThickness; }
            set 
            { 
                m_dStrokeThickness = value;
                UpdateIFWTraceDescription();
            }
        }

        public int HaloRadius
        {
            get { return m_nHaloRadius; }
            set 
            { 
                m_nHaloRadius = value;
                UpdateIFWTraceDescription();
            }
        }

        #endregion

        #region Internal methods

        internal void UpdateIFWTraceDescription()
        {
            // Before the behavior is attached, setters only store the value, and OnAttached builds
            // the description later, so settings made earlier are still applied.
            if (AssociatedObject != null)
            {
                // A new object is created each time, so adorners already started keep the
                // description they received and only traces started later see changed settings.
                m_refTraceDescription = new IFWTraceDescription();

                #region Copy every parameters

                m_refTraceDescription.MaxSegments = MaxSegments;
                m_refTraceDescription.WrapSegmentWhenMaxReached = WrapSegmentWhenMaxReached;
                m_refTraceDescription.Stroke = Stroke;
                m_refTraceDescription.StrokeThickness = StrokeThickness;
                m_refTraceDescription.HaloRadius = HaloRadius;

                #endregion
            }
        }

        #endregion

        #region Protected overridables

        protected override void OnAttached()
        {
            base.OnAttached();

            // Builds the description that setters skipped while AssociatedObject was still null.
            UpdateIFWTraceDescription();
        }

        public override IFWFeedbackAdorner InitializeAdorner(IFWFeedbackManagerBehavior refManagerBehavior, TouchEventArgs refTouchEventArgs)
        {
            Point ptPosition = GetPosition(refManagerBehavior, refTouchEventArgs);

            IFWTraceAdorner refTraceAdorner = new IFWTraceAdorner(refManagerBehavior.AttachedElement, ptPosition);
            refTraceAdorner.TraceDescription = m_refTraceDescription;

            // Sizes the trace to the main window's first visual child so it can span the whole
            // window; the window must have at least one child.
            Visual childVisuals = (Visual)VisualTreeHelper.GetChild(Application.Current.MainWindow, 0);
            refTraceAdorner.Width = (childVisuals as FrameworkElement).ActualWidth;
            refTraceAdorner.Height = (childVisuals as FrameworkElement).ActualHeight;

            if (FeedbackAdorners == null)
		    {
                FeedbackAdorners = new Dictionary<int, IFWFeedbackAdorner>();
		    }

            // The indexer replaces any adorner already stored for the same touch id, so each
            // device has at most one entry.
            FeedbackAdorners[refTouchEventArgs.TouchDevice.Id] = refTraceAdorner;

            return refTraceAdorner;
        }

        protected override Point GetPosition(IFWFeedbackManagerBehavior refManagerBehavior, TouchEventArgs refTouchEventArgs)
        {
            // Points are taken relative to the attached element, the same element the adorner is
            // created for.
            return refTouchEventArgs.GetTouchPoint(refManagerBehavior.AttachedElement).Position;
        }

        protected override void UpdateAdorner(IFWFeedbackAdorner refAdorner, Point ptNewPosition)
        {
            IFWTraceAdorner refTraceAdorner = refAdorner as IFWTraceAdorner;
            // Adorners that are not trace adorners are ignored.
            if (refTraceAdorner != null)
            {
                refTraceAdorner.AddPoint(ptNewPosition);
                // Forces a re-render so the newly added point appears on screen.
                refTraceAdorner.InvalidateVisual();
            }
        }

        #endregion
    }
}
