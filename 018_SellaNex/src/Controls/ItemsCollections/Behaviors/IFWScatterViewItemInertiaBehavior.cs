/*
 * Carries on the motion of a scatter view item after it is released. While no inertia runs, each
 * center change is sampled as a position in fractions of the parent's size, together with the
 * orientation. On release the behavior subscribes to CompositionTarget.Rendering. On the first
 * inertia frame it derives linear and angular velocity from the samples, then each frame decays
 * them and moves and turns the item by velocity times elapsed time. The subscription is dropped
 * once inertia has ended and the item is not being touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;
using SellaNex.Events;
using SellaNex.Maths;

namespace SellaNex.Controls.ItemsCollections.Behaviors
{
	/// <summary>
	/// One sampled pose: when it was taken, the center as fractions of the parent's width and
	/// height, and the orientation in degrees.
	/// </summary>
	internal class InertiaSnapshot
	{
		public DateTime Time { get; set; }
		public Point Position { get; set; }
		public double Orientation { get; set; }

		public InertiaSnapshot(DateTime timSnapshotTime, Point ptPositionSnapShot, double dRotationSnapshot)
		{
			Time = timSnapshotTime;
			Position = ptPositionSnapShot;
			Orientation = dRotationSnapshot;
		}
	}

	public class IFWScatterViewItemInertiaBehavior : Behavior<IFWScatterViewItem>
	{
		#region Private Fields

		private const int s_defaultSamplingRate = 120;

		/// <summary>
		/// Linear velocity in parent-size fractions per millisecond.
		/// </summary>
		private Vector m_vctCurrentVelocity = new Vector(0, 0);
		/// <summary>
		/// Newest sample at index 0, at most ten kept; cleared when the item is touched again.
		/// </summary>
		private List<InertiaSnapshot> m_lstPreviousSnapshot = new List<InertiaSnapshot>();
		private IFWScatterViewItem m_refAttachedElement;
		private double m_dCurrentAngularVelocity;
		/// <summary>
		/// Time of the last rendered frame or center change, used as the base for each frame's
		/// elapsed time.
		/// </summary>
		private DateTime s_timPrevRenderingTime = new DateTime();
		/// <summary>
		/// IsInertiaActive as of the previous frame, so velocity is seeded only on the first frame
		/// of a run.
		/// </summary>
		private bool m_bWasInertiaActive;
		/// <summary>
		/// Whether OnRendering is subscribed; keeps StartInertia and StopInertia from adding or
		/// removing it twice.
		/// </summary>
		private bool s_bHasRenderingHandler;

		#endregion

		#region Properties

		#region Dependency Properties

		/// <summary>
		/// Set true on release and false on touch when AutoActiveInertia is on; also cleared when
		/// the item is hidden or its motion has died out.
		/// </summary>
		public static readonly DependencyProperty IsInertiaActiveProperty =
            DependencyProperty.Register("IsInertiaActive", typeof(bool), typeof(IFWScatterViewItemInertiaBehavior), new FrameworkPropertyMetadata(false));
		public bool IsInertiaActive
		{
			get { return (bool)GetValue(IsInertiaActiveProperty); }
			set { SetValue(IsInertiaActiveProperty, value); }
		}

		public static readonly DependencyProperty AutoActiveInertiaProperty =
            DependencyProperty.Register("AutoActiveInertia", typeof(bool), typeof(IFWScatterViewItemInertiaBehavior), new FrameworkPropertyMetadata(true));
		public bool AutoActiveInertia
		{
			get { return (bool)GetValue(AutoActiveInertiaProperty); }
			set { SetValue(AutoActiveInertiaProperty, value); }
		}

		/// <summary>
		/// Per-frame multiplier on linear velocity; with .95, ten frames leave about 0.60 of the
		/// speed, so the decay follows the frame count rather than elapsed time.
		/// </summary>
		public static readonly DependencyProperty SpeedDecelerationProperty =
            DependencyProperty.Register("SpeedDeceleration", typeof(double), typeof(IFWScatterViewItemInertiaBehavior), new FrameworkPropertyMetadata(.95));
		public double SpeedDeceleration
		{
			get { return (double)GetValue(SpeedDecelerationProperty); }
			set { SetValue(SpeedDecelerationProperty, value); }
		}

		/// <summary>
		/// Per-frame multiplier on angular velocity; .8 leaves about 0.11 of the spin after ten
		/// frames.
		/// </summary>
		public static readonly DependencyProperty RotationDecelerationProperty =
            DependencyProperty.Register("RotationDeceleration", typeof(double), typeof(IFWScatterViewItemInertiaBehavior), new FrameworkPropertyMetadata(.8));
		public double RotationDeceleration
		{
			get { return (double)GetValue(RotationDecelerationProperty); }
			set { SetValue(RotationDecelerationProperty, value); }
		}

		#endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// The item is notified only when the subscription is newly added.
        /// </summary>
        private void StartInertia()
        {
            if (!s_bHasRenderingHandler)
            {
                CompositionTarget.Rendering += OnRendering;
                s_bHasRenderingHandler = true;
                if (AssociatedObject != null)
                {
                    AssociatedObject.NotifyStartInertia();
                }
            }
        }

        public void StopInertia()
        {
            if (s_bHasRenderingHandler)
            {
                CompositionTarget.Rendering -= OnRendering;
                s_bHasRenderingHandler = false;
                if (AssociatedObject != null)
                {
                    AssociatedObject.NotifyStopInertia();
                }
            }
        }
		#endregion

		#region Behavior Methods

		protected override void OnAttached()
		{
			base.OnAttached();

			m_refAttachedElement = AssociatedObject;
			m_refAttachedElement.IsActiveChanged += OnAttachedElementIsActiveChanged;
            m_refAttachedElement.CenterChanged += OnAttachedElementCenterChanged;
		}

        /// <summary>
        /// CompositionTarget.Rendering is a static event, so it must be unsubscribed or it keeps
        /// calling into the detached behavior.
        /// </summary>
        protected override void OnDetaching()
        {
            StopInertia();
            base.OnDetaching();

            if (m_refAttachedElement != null)
            {
                m_refAttachedElement.IsActiveChanged -= OnAttachedElementIsActiveChanged;
                m_refAttachedElement.CenterChanged -= OnAttachedElementCenterChanged;
                m_refAttachedElement = null;
            }
        }

		#endregion

		#region Event Handlers

        void OnRendering(object sender, EventArgs e)
        {
            var curTime = DateTime.Now;
            var elapsedTime = curTime - s_timPrevRenderingTime;
            bool hasInertiaEnded = true;
            IFWScatterViewItem attachedElement = AssociatedObject;
            if (attachedElement == null)
            {
                return;
            }

            var attachedElementCenterInPercentage = attachedElement.Center;

            // Positions are kept relative to the parent's size; the zero-size check guards the
            // divisions below and the conversion back to pixels.
            var parentScatteredView = VisualTreeHelper.GetParent(attachedElement) as FrameworkElement;
            if (attachedElement.Visibility != Visibility.Visible)
            {
                IsInertiaActive = false;
            }
            if (parentScatteredView != null && !IFWMathHelper.Equal(parentScatteredView.ActualWidth, 0) && !IFWMathHelper.Equal(parentScatteredView.ActualHeight, 0))
            {
                attachedElementCenterInPercentage.X /= parentScatteredView.ActualWidth;
                attachedElementCenterInPercentage.Y /= parentScatteredView.ActualHeight;
                if (IsInertiaActive)
                {
                    // Velocity is seeded only on the first inertia frame. The reference is the
                    // oldest of up to ten samples, so moving from 0.40 to 0.45 of the width over
                    // 50 ms gives 0.001 per ms. With no samples, the previous velocity is kept.
                    if (!m_bWasInertiaActive && m_lstPreviousSnapshot.Count() != 0)
                    {
                        var prevSnapshot = m_lstPreviousSnapshot[m_lstPreviousSnapshot.Count() - 1];
                        var dtDateElapsed = curTime - prevSnapshot.Time;
                        m_vctCurrentVelocity = (attachedElementCenterInPercentage - prevSnapshot.Position) / dtDateElapsed.TotalMilliseconds;

                        var dRotDiff = attachedElement.Orientation - prevSnapshot.Orientation;
                        // A jump above 180 degrees is taken the short way round: -170 to 170 turns
                        // the raw 340 into -20, and 170 to -170 turns the raw -340 into 20.
                        if (Math.Abs(dRotDiff) > 180)
                        {
                            if (attachedElement.Orientation > 0)
                            {
                                dRotDiff = -(360 - dRotDiff);
                            }
                            else
                            {
                                dRotDiff = 360 + dRotDiff;
                            }
                        }
                        m_dCurrentAngularVelocity = dRotDiff / dtDateElapsed.TotalMilliseconds;
                    }
                    // Decay comes before the move, so even the first frame uses reduced velocity:
                    // at 0.00095 per ms and a 16 ms frame, the center moves 0.0152 of the parent
                    // width.
                    m_vctCurrentVelocity *= SpeedDeceleration;
                    m_dCurrentAngularVelocity *= RotationDeceleration;
                    attachedElementCenterInPercentage += m_vctCurrentVelocity * elapsedTime.TotalMilliseconds;
                    attachedElement.Center = new Point(attachedElementCenterInPercentage.X * parentScatteredView.ActualWidth, attachedElementCenterInPercentage.Y * parentScatteredView.ActualHeight);
                    attachedElement.Orientation += m_dCurrentAngularVelocity * elapsedTime.TotalMilliseconds;
                    // Angular velocity is compared by magnitude, so a spin in either direction
                    // slows down before it counts as stopped.
                    if (m_vctCurrentVelocity.Length < 0.00001 && Math.Abs(m_dCurrentAngularVelocity) < 0.001)
                    {
                        IsInertiaActive = false;
                    }
                }
            }
            // The handler stays subscribed while the item is held and stops itself only once
            // neither inertia nor a touch is active.
            m_bWasInertiaActive = IsInertiaActive;
            if (IsInertiaActive || attachedElement.IsActive)
            {
                hasInertiaEnded = false;
            }
            s_timPrevRenderingTime = curTime;

            if (hasInertiaEnded)
            {
                StopInertia();
            }
        }

        private void OnAttachedElementCenterChanged(object sender, IFWGenericRoutedEventArgs<Point, Point> e)
        {
            var curTime = DateTime.Now;
            IFWScatterViewItem attachedElemT = AssociatedObject;
            var attachedElementCenterInPercentageT = attachedElemT.Center;
            var parentScatteredViewT = VisualTreeHelper.GetParent(attachedElemT) as FrameworkElement;

            if (attachedElemT.Visibility != Visibility.Visible)
            {
                IsInertiaActive = false;
            }
            // Samples are taken only while inertia is off, so the moves made by inertia itself are
            // not recorded.
            if (IsInertiaActive == false && parentScatteredViewT != null && !IFWMathHelper.Equal(parentScatteredViewT.ActualWidth, 0) && !IFWMathHelper.Equal(parentScatteredViewT.ActualHeight, 0))
            {
                attachedElementCenterInPercentageT.X /= parentScatteredViewT.ActualWidth;
                attachedElementCenterInPercentageT.Y /= parentScatteredViewT.ActualHeight;
                m_lstPreviousSnapshot.Insert(0, new InertiaSnapshot(curTime, attachedElementCenterInPercentageT, attachedElemT.Orientation));
                if (m_lstPreviousSnapshot.Count() > 10)
                {
                    m_lstPreviousSnapshot.RemoveAt(m_lstPreviousSnapshot.Count() - 1);
                }
            }
            s_timPrevRenderingTime = DateTime.Now;
        }

        private void OnAttachedElementIsActiveChanged(object sender, RoutedEventArgs e)
        {
            // Routed event: ignore activation changes raised by nested items.
            if (e.OriginalSource != m_refAttachedElement)
            {
                return;
            }

            if (AutoActiveInertia)
            {
                // With AutoActiveInertia off, IsInertiaActive is left unchanged here, but the
                // rendering loop still starts on release.
                IsInertiaActive = !m_refAttachedElement.IsActive;
            }

            if (!m_refAttachedElement.IsActive)
            {
                StartInertia();
            }
            else
            {
                // A new touch starts a fresh gesture, so samples from the previous one are
                // dropped.
                m_lstPreviousSnapshot.Clear();
            }
        }
		#endregion
	}
}
