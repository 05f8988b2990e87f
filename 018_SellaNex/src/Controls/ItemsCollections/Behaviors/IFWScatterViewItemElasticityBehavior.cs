/*
 * Gives a scatter view item a rubber-band feel at its size limits. When the item becomes active,
 * its resting min and max sizes are recomputed for its current size, and the live limits are
 * loosened by the elasticity ratios so a gesture can stretch past them; LayoutUpdated keeps the
 * max limits in step while it stays active. On release outside the resting range, a storyboard
 * overshoots and settles onto the violated bound, and its completion restores the resting limits
 * and fixes Width and Height there. Otherwise the resting limits are restored at once.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;
using SellaNex.Helpers;

namespace SellaNex.Controls.ItemsCollections.Behaviors
{
	public class IFWScatterViewItemElasticityBehavior : Behavior<IFWScatterViewItem>
	{

		#region Private Fields

		/// <summary>
		/// Resting limits. While active, the live limits are these loosened; on release they become
		/// the animation targets and the restored limits.
		/// </summary>
		private double m_dMinWidthBeforeActive;
		private double m_dMinHeightBeforeActive;
		private double m_dMaxWidthBeforeActive;
		private double m_dMaxHeightBeforeActive;
		/// <summary>
		/// Size the running storyboard settles on, applied as the local Width and Height when it
		/// completes.
		/// </summary>
		private double m_dElasticityAnimationTargetWidth;
		private double m_dElasticityAnimationTargetHeight;
		/// <summary>
		/// Non-null from the start of a snap-back until its completion runs with IsEnabled true.
		/// While it is set, a new activation stops it and keeps the stored resting limits.
		/// </summary>
		private Storyboard m_stbElasticityStoryboard;
		/// <summary>
		/// MaxWidth and MaxHeight as read at activation, used as the reference bound when layout
		/// updates.
		/// </summary>
		private double m_dInitialMaxHeight;
		private double m_dInitialMaxWidth;

		#endregion

		#region Properties

		/// <summary>
		/// Fraction by which the minimum limits are lowered while active; with the default 0.25, a
		/// resting minimum width of 200 becomes 150.
		/// </summary>
		public static readonly DependencyProperty MinElasticityRatioProperty =
		DependencyProperty.Register("MinElasticityRatio", typeof(double), typeof(IFWScatterViewItemElasticityBehavior), new FrameworkPropertyMetadata(0.25));
		public double MinElasticityRatio
		{
			get { return (double)GetValue(MinElasticityRatioProperty); }
			set { SetValue(MinElasticityRatioProperty, value); }
		}

		/// <summary>
		/// Fraction by which the maximum limits are raised while active; the default 0.25 turns a
		/// resting maximum of 400 into 500, and an infinite maximum stays infinite.
		/// </summary>
		public static readonly DependencyProperty MaxElasticityRatioProperty =
            DependencyProperty.Register("MaxElasticityRatio", typeof(double), typeof(IFWScatterViewItemElasticityBehavior), new FrameworkPropertyMetadata(0.25));
		public double MaxElasticityRatio
		{
			get { return (double)GetValue(MaxElasticityRatioProperty); }
			set { SetValue(MaxElasticityRatioProperty, value); }
		}

		/// <summary>
		/// When false, activation changes, layout updates and the limit restore after an animation
		/// are all skipped.
		/// </summary>
		public static readonly DependencyProperty IsEnabledProperty =
			DependencyProperty.Register("IsEnabled", typeof(bool), typeof(IFWScatterViewItemElasticityBehavior), new FrameworkPropertyMetadata(true, OnIsEnabledChanged));
		public bool IsEnabled
		{
			get { return (bool)GetValue(IsEnabledProperty); }
			set { SetValue(IsEnabledProperty, value); }
		}

		private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var behavior = (IFWScatterViewItemElasticityBehavior)d;
			var oldValue = (bool)e.OldValue;
			var newValue = behavior.IsEnabled;
			behavior.OnIsEnabledChanged(oldValue, newValue);
		}

		protected virtual void OnIsEnabledChanged(bool oldIsEnabled, bool newIsEnabled)
		{
		}
		#endregion

		#region Behavior Methods

		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.IsActiveChanged += OnScatterViewItemIsActiveChanged;
			AssociatedObject.LayoutUpdated += OnScatterViewItemLayoutUpdated;
		}

		/// <summary>
		/// Unhooking the completion handler and stopping the storyboard keeps a pending snap-back
		/// from touching the item after detach.
		/// </summary>
		protected override void OnDetaching()
		{
			AssociatedObject.IsActiveChanged -= OnScatterViewItemIsActiveChanged;
			AssociatedObject.LayoutUpdated -= OnScatterViewItemLayoutUpdated;
			if (m_stbElasticityStoryboard != null)
			{
				m_stbElasticityStoryboard.Completed -= OnResizeStoryboardCompleted;
				m_stbElasticityStoryboard.Stop();
				m_stbElasticityStoryboard = null;
			}
			base.OnDetaching();
		}

		#endregion

		#region Event Handlers

		private void OnScatterViewItemIsActiveChanged(object sender, RoutedEventArgs e)
		{
			// IsActiveChanged is routed, so checking the original source ignores events raised by
			// nested items.
			if (IsEnabled && e.OriginalSource == AssociatedObject)
			{
				if (AssociatedObject.IsActive)
				{
					// With no snap-back pending, the resting limits are read fresh from the item;
					// a pending one is stopped instead, dropping its animated size.
					if (m_stbElasticityStoryboard == null)
					{
						m_dMinWidthBeforeActive = AssociatedObject.MinWidth;
						m_dMinHeightBeforeActive = AssociatedObject.MinHeight;
						m_dMaxWidthBeforeActive = AssociatedObject.MaxWidth;
						m_dMaxHeightBeforeActive = AssociatedObject.MaxHeight;
						m_dInitialMaxWidth = AssociatedObject.MaxWidth;
						m_dInitialMaxHeight = AssociatedObject.MaxHeight;
					}
					else
					{
						m_stbElasticityStoryboard.Stop(AssociatedObject);
					}

					// The resting minimum is rescaled per axis to the current actual size, using
					// the fill ratio from IFWVisualHelper.
					var sizeMin = new Size(m_dMinWidthBeforeActive, m_dMinHeightBeforeActive);
					var resultSizeRatio = IFWVisualHelper.ComputeUniformToFillRatio(new Size(AssociatedObject.ActualWidth, AssociatedObject.ActualHeight), sizeMin);
					m_dMinWidthBeforeActive = AssociatedObject.ActualWidth * resultSizeRatio.Width;
					m_dMinHeightBeforeActive = AssociatedObject.ActualHeight * resultSizeRatio.Height;

					// The maximum is rescaled the same way with the uniform ratio, but an infinite
					// maximum is left untouched.
					var sizeMax = new Size(m_dMaxWidthBeforeActive, m_dMaxHeightBeforeActive);
					var resultSizeRatioMax = IFWVisualHelper.ComputeUniformRatio(new Size(AssociatedObject.ActualWidth, AssociatedObject.ActualHeight), sizeMax);
					if (!double.IsPositiveInfinity(m_dMaxWidthBeforeActive))
					{
						m_dMaxWidthBeforeActive = AssociatedObject.ActualWidth * resultSizeRatioMax.Width;
					}
					if (!double.IsPositiveInfinity(m_dMaxHeightBeforeActive))
					{
						m_dMaxHeightBeforeActive = AssociatedObject.ActualHeight * resultSizeRatioMax.Height;
					}

					// Loosen the live limits so the gesture can push past the resting range.
					AssociatedObject.MinWidth = m_dMinWidthBeforeActive * (1 - MinElasticityRatio);
					AssociatedObject.MinHeight = m_dMinHeightBeforeActive * (1 - MinElasticityRatio);
					AssociatedObject.MaxWidth = m_dMaxWidthBeforeActive * (1 + MaxElasticityRatio);
					AssociatedObject.MaxHeight = m_dMaxHeightBeforeActive * (1 + MaxElasticityRatio);
				}
				else
				{
					// The minimum is checked first, and both axes go to the resting minimum:
					// actual 180×160 against a minimum of 200×150 overshoots to 220×165 and
					// settles at 200×150. The live limits stay loose until the animation
					// completes.
					if (AssociatedObject.ActualWidth < m_dMinWidthBeforeActive ||
						AssociatedObject.ActualHeight < m_dMinHeightBeforeActive)
					{
						ConfigureAndStartResizeAnimation(m_dMinWidthBeforeActive, m_dMinHeightBeforeActive, 1.1);
					}
					else if (AssociatedObject.ActualWidth > m_dMaxWidthBeforeActive ||
							AssociatedObject.ActualHeight > m_dMaxHeightBeforeActive)
					{
						// .9 undershoots the maximum: a 400 wide maximum is first animated to 360,
						// then to 400.
						ConfigureAndStartResizeAnimation(m_dMaxWidthBeforeActive, m_dMaxHeightBeforeActive, .9);
					}
					else
					{
						AssociatedObject.MinWidth = m_dMinWidthBeforeActive;
						AssociatedObject.MinHeight = m_dMinHeightBeforeActive;
						AssociatedObject.MaxWidth = m_dMaxWidthBeforeActive;
						AssociatedObject.MaxHeight = m_dMaxHeightBeforeActive;
					}
				}
			}
		}

		/// <summary>
		/// While active, the resting maximum is recomputed from the limits read at activation
		/// against the current size, so the loosened maximum follows the item as it resizes; the
		/// minimum is not updated here.
		/// </summary>
		private void OnScatterViewItemLayoutUpdated(object sender, EventArgs e)
		{
			if (IsEnabled && AssociatedObject != null && AssociatedObject.IsActive)
			{
				var sizeMax = new Size(m_dInitialMaxWidth, m_dInitialMaxHeight);
				var resultSizeRatioMax = IFWVisualHelper.ComputeUniformRatio(new Size(AssociatedObject.ActualWidth, AssociatedObject.ActualHeight), sizeMax);
				if (!double.IsPositiveInfinity(m_dMaxWidthBeforeActive))
				{
					m_dMaxWidthBeforeActive = AssociatedObject.ActualWidth * resultSizeRatioMax.Width;
				}
				if (!double.IsPositiveInfinity(m_dMaxHeightBeforeActive))
				{
					m_dMaxHeightBeforeActive = AssociatedObject.ActualHeight * resultSizeRatioMax.Height;
				}
				AssociatedObject.MaxWidth = m_dMaxWidthBeforeActive * (1 + MaxElasticityRatio);
				AssociatedObject.MaxHeight = m_dMaxHeightBeforeActive * (1 + MaxElasticityRatio);
			}
		}

		/// <summary>
		/// Builds width and height key frame animations, each reaching target times dElasticityCoef
		/// at 200 ms on a decelerating spline and the target itself at 300 ms on an accelerating
		/// one. The storyboard is begun as controllable, so Stop(AssociatedObject) can remove it
		/// later.
		/// </summary>
		internal void ConfigureAndStartResizeAnimation(double dTargetWidth, double dTargetHeight, double dElasticityCoef)
		{
			m_dElasticityAnimationTargetWidth = dTargetWidth;
			m_dElasticityAnimationTargetHeight = dTargetHeight;
			m_stbElasticityStoryboard = new Storyboard();

			var resizeAnimWidth = new DoubleAnimationUsingKeyFrames();
			Storyboard.SetTarget(resizeAnimWidth, AssociatedObject);
			Storyboard.SetTargetProperty(resizeAnimWidth, new PropertyPath(FrameworkElement.WidthProperty));
			var keyFrameUpWidth = new SplineDoubleKeyFrame(
				m_dElasticityAnimationTargetWidth * dElasticityCoef,
				KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200)),
				new KeySpline(.1, 1, 1, 1));
			var keyFrameDownWidth = new SplineDoubleKeyFrame(
				m_dElasticityAnimationTargetWidth,
				KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300)),
				new KeySpline(1, .1, 1, 1));
			resizeAnimWidth.KeyFrames.Add(keyFrameUpWidth);
			resizeAnimWidth.KeyFrames.Add(keyFrameDownWidth);

			var resizeAnimHeight = new DoubleAnimationUsingKeyFrames();
			Storyboard.SetTarget(resizeAnimHeight, AssociatedObject);
			Storyboard.SetTargetProperty(resizeAnimHeight, new PropertyPath(FrameworkElement.HeightProperty));
			var keyFrameUpHeight = new SplineDoubleKeyFrame(
				m_dElasticityAnimationTargetHeight * dElasticityCoef,
				KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200)),
				new KeySpline(.1, 1, 1, 1));
			var keyFrameDownHeight = new SplineDoubleKeyFrame(
				m_dElasticityAnimationTargetHeight,
				KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300)),
				new KeySpline(1, .1, 1, 1));
			resizeAnimHeight.KeyFrames.Add(keyFrameUpHeight);
			resizeAnimHeight.KeyFrames.Add(keyFrameDownHeight);

			m_stbElasticityStoryboard.Children.Add(resizeAnimWidth);
			m_stbElasticityStoryboard.Children.Add(resizeAnimHeight);
			m_stbElasticityStoryboard.Completed += OnResizeStoryboardCompleted;
			m_stbElasticityStoryboard.Begin(AssociatedObject, true);
		}

		/// <summary>
		/// Stopping the storyboard releases the animated Width and Height. The limits are restored
		/// before the target size is set as local values, so the item rests exactly at the
		/// animation's end size.
		/// </summary>
		internal void OnResizeStoryboardCompleted(object sender, EventArgs e)
		{
			if (m_stbElasticityStoryboard != null && AssociatedObject != null)
			{
				m_stbElasticityStoryboard.Completed -= OnResizeStoryboardCompleted;
				m_stbElasticityStoryboard.Stop(AssociatedObject);

				if (IsEnabled)
				{
					AssociatedObject.MinWidth = m_dMinWidthBeforeActive;
					AssociatedObject.MinHeight = m_dMinHeightBeforeActive;
					AssociatedObject.MaxWidth = m_dMaxWidthBeforeActive;
					AssociatedObject.MaxHeight = m_dMaxHeightBeforeActive;
					m_stbElasticityStoryboard = null;
					AssociatedObject.Width = m_dElasticityAnimationTargetWidth;
					AssociatedObject.Height = m_dElasticityAnimationTargetHeight;
				}
			}
		}
		#endregion
	}
}
