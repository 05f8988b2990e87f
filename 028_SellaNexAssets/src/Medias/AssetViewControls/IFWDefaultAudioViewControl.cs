/*
 * Displays an audio asset in a templated WPF control: it ties a typed view model
 * (IFWDefaultAudioViewVM) and its domain component (IIFWAudioContract) to template parts, namely a
 * media element, play, pause and rewind buttons, a position slider, a volume popup, time captions
 * and a title. Settings flow from the view model to the parts through the Update methods, which
 * InitializeTemplatePartsFromAssetViewVM calls all together and the change handlers call one at a
 * time. Button clicks call Play, Pause or Rewind on the view model, and the control drives the
 * media when the view model raises the matching request event. Playback position is copied both
 * ways between media and view model, and a flag stops one copy from echoing back as the other. A
 * five-second timer, together with the list of sliders whose thumb is being dragged, decides
 * whether the navigation bar visual state is shown or hidden.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.Assets.Medias.Controls;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.Converters;
using SellaNex.Assets.ViewControls;
using SellaNex.Common;
using SellaNex.Controls.Common;
using SellaNex.Controls.Common.Media;
using SellaNex.Controls.Common.Media.Events;
using SellaNex.Controls.Features;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Styles.Strato.Controls;
using SellaNex.SystemCore;
using Timer = System.Timers.Timer;

namespace SellaNex.Assets.Medias.AssetViewControls
{
	// GetTemplateParts looks parts up by these names with "as" casts, so a part that is missing or
	// of another type becomes null, and the update methods check for that before they use it. The
	// media state names must match the IFWMediaState names, because UpdateVisualStates passes the
	// enum name straight to the VisualStateManager.
	[TemplatePart(Name = "PART_ManipulationFeedbackWhenPaused", Type = typeof(IIFWFeedbackProvider))]
	[TemplatePart(Name = "PART_ControlsBar", Type = typeof(IFWStratoButtonsBar))]
	[TemplatePart(Name = "PART_RewindContainer", Type = typeof(Panel))]
	[TemplatePart(Name = "PART_btnPause", Type = typeof(IFWButton))]
	[TemplatePart(Name = "PART_TextTitle", Type = typeof(TextBlock))]
	[TemplatePart(Name = "PART_btnPlay", Type = typeof(IFWButton))]
	[TemplatePart(Name = "PART_btnRewind", Type = typeof(IFWButton))]
	[TemplatePart(Name = "PART_CurrentTime", Type = typeof(TextBlock))]
	[TemplatePart(Name = "PART_TotalTime", Type = typeof(TextBlock))]
	[TemplatePart(Name = "PART_PositionTracker", Type = typeof(Grid))]
	[TemplatePart(Name = "PART_AudioPositionSlider", Type = typeof(IFWSlider))]
	[TemplatePart(Name = "PART_VolumeController", Type = typeof(IFWPopupVolumeController))]
	[TemplatePart(Name = "PART_Audio", Type = typeof(IFWMedia))]
	[TemplatePart(Name = "PART_ManipulationFeedbackWhenPlaying", Type = typeof(IIFWFeedbackProvider))]
	[TemplateVisualState(Name = "Playing", GroupName = "IFWMediaStatesGroup")]
	[IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultAudioViewVM))]
	[TemplateVisualState(Name = "NavigationBarHidden", GroupName = "NavigationBarStatesGroup")]
	[TemplateVisualState(Name = "Stopped", GroupName = "IFWMediaStatesGroup")]
	[TemplateVisualState(Name = "Paused", GroupName = "IFWMediaStatesGroup")]
	[TemplateVisualState(Name = "NavigationBarVisible", GroupName = "NavigationBarStatesGroup")]
	public class IFWDefaultAudioViewControl
		: IFWAbstractAssetViewControl<IFWDefaultAudioViewVM, IIFWAudioContract>
	{
		// Registers both dependency properties as read-only, so outside code can only read them
		// and changes go through the protected setters that use the private keys.
		static IFWDefaultAudioViewControl()
		{
			// Interactivity starts out true; UpdateManipulation sets it false unless the container
			// relation is ModalManipulated or Interacted.
			IsInteractivityEnabledPropertyKey = DependencyProperty.RegisterReadOnly(
				"IsInteractivityEnabled", typeof(bool), typeof(IFWDefaultAudioViewControl),
				new FrameworkPropertyMetadata(true, OnIsInteractivityEnabledChanged));
			IsInteractivityEnabledProperty = IsInteractivityEnabledPropertyKey.DependencyProperty;

			IsManipulatingPositionThumbPropertyKey = DependencyProperty.RegisterReadOnly(
				"IsManipulatingPositionThumb", typeof(bool), typeof(IFWDefaultAudioViewControl),
				new FrameworkPropertyMetadata(false, OnIsManipulatingPositionThumbChanged));
			IsManipulatingPositionThumbProperty = IsManipulatingPositionThumbPropertyKey.DependencyProperty;

			// Points the default style lookup at this type, so the control's template comes from
			// the style keyed by IFWDefaultAudioViewControl.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDefaultAudioViewControl),
			                                         new FrameworkPropertyMetadata(
				                                         typeof(IFWDefaultAudioViewControl)));
		}

		// Wires input, slider-drag and visibility handlers for the life of the control; Dispose
		// detaches all of them except IsVisibleChanged.
		public IFWDefaultAudioViewControl()
		{
			// Preview events tunnel, so this control sees every press before its child buttons or
			// sliders handle it.
			PreviewTouchDown += OnPreviewTouchDown;
			PreviewMouseDown += OnPreviewMouseDown;

			// The true argument (handledEventsToo) makes the handler run even when an inner slider
			// has already marked the event handled, so drags on any IFWSlider in the template are
			// tracked.
			AddHandler(IFWSlider.IsThumbDraggingChangedEvent, new RoutedEventHandler(OnAnyThumbDraggingChanged), true);

			// Init temporary toolbar timer
			m_timTemporaryToolbarTimer.Elapsed += OnToolbarTimerElapsed;

			IsVisibleChanged += OnIsVisibleChanged;
		}

		///
		/// Measurement override. Implemented to allow to set stretching into Infinite space (e.g. into ItemsControl)
		/// 
		/// <returns>Desired element size.</returns>
		protected override Size MeasureOverride(Size refConstraintSize)
		{
			// Starts from a copy of the constraint; it may hold infinity when the parent, for
			// example an ItemsControl, imposes no limit.
			var refSize = new Size(refConstraintSize.Width, refConstraintSize.Height);

			double dblVideoWidth = 0;
			double dblVideoHeight = 0;

			// If the media element reports a positive natural width and height, the size is
			// rescaled to keep that aspect ratio.
			if (m_refPARTVideo != null)
			{
				dblVideoWidth = m_refPARTVideo.NaturalVideoWidth;
				dblVideoHeight = m_refPARTVideo.NaturalVideoHeight;

				if (IFWMathHelper.IsPositiveNumeric(dblVideoWidth) && IFWMathHelper.IsPositiveNumeric(dblVideoHeight))
				{
					// The helper's ratio is applied to each axis; for example, a 640×360 natural
					// size with a returned ratio of 0.5 on both axes gives 320×180.
					Size refSizeRatio = IFWVisualHelper.ComputeUniformRatio(new Size(dblVideoWidth, dblVideoHeight),
					                                                        refSize);
					refSize = new Size(dblVideoWidth*refSizeRatio.Width, dblVideoHeight*refSizeRatio.Height);
				}
			}

			// A height that is still not a valid number, such as an infinite constraint with no
			// usable natural size, falls back to the natural height, which is 0 when there is no
			// media part.
			if (!IFWMathHelper.IsValidNumeric(refSize.Height))
			{
				refSize.Height = dblVideoHeight;
			}

			if (!IFWMathHelper.IsValidNumeric(refSize.Width))
			{
				refSize.Width = dblVideoWidth;
			}

			// When the template has produced a child, that child's desired size is what gets
			// reported; the computed size is used only when there is no child.
			if (VisualChildrenCount > 0)
			{
				UIElement refVisualChild = GetVisualChild(0) as UIElement;
				if (refVisualChild != null)
				{
					refVisualChild.Measure(refSize);
					return refVisualChild.DesiredSize;
				}
			}

			return refSize;
		}

		///
		/// When overridden in a derived class, positions child elements and determines a size for a <see cref = "T:System.Windows.FrameworkElement" /> derived class.
		/// 
		/// <param name = "arrangeBounds">The area in which the parent should position itself and its children.
		///                       </param>
		/// <returns>
		/// The actual size that is used after the element is arranged in layout.
		/// </returns>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			// Places the template root at the origin at the size it asked for during measure, and
			// reports that size instead of the offered bounds.
			if (VisualChildrenCount > 0)
			{
				UIElement refVisualChild = GetVisualChild(0) as UIElement;
				if (refVisualChild != null)
				{
					refVisualChild.Arrange(new Rect(0, 0, refVisualChild.DesiredSize.Width, refVisualChild.DesiredSize.Height));
					return refVisualChild.DesiredSize;
				}
			}
			return arrangeBounds;
		}

		// The source changed on the domain component, so the media source is reloaded from it;
		// this puts the view model back into the loading state until OnMediaOpened runs.
		protected void OnSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
		{
			UpdateSource(DomainComponent);
		}

		// The request handlers carry out what the view model asks for on the media part and do
		// nothing while no template media part exists.
		protected void OnPlayRequested(object sender, EventArgs e)
		{
			if (m_refPARTVideo != null)
			{
				m_refPARTVideo.Play();
			}
		}

		protected void OnPauseRequested(object sender, EventArgs e)
		{
			if (m_refPARTVideo != null)
			{
				m_refPARTVideo.Pause();
			}
		}

		protected void OnStopRequested(object sender, EventArgs e)
		{
			if (m_refPARTVideo != null)
			{
				m_refPARTVideo.Stop();
			}
		}

		// The rewind button gives feedback only when the rewind started from a click:
		// OnRewindButtonClick sets m_bUserActionEnabled around its call to TypedInterface.Rewind,
		// so the flag is set here only if the view model raises RewindRequested during that call.
		protected void OnRewindRequested(object sender, EventArgs e)
		{
			if (m_refPARTVideo != null)
			{
				m_refPARTVideo.Rewind();

				if (m_bUserActionEnabled &&
				    (m_refPARTRewindButton is IIFWFeedbackProvider) &&
				    m_refPARTRewindButton != null)
				{
					(m_refPARTRewindButton as IIFWFeedbackProvider).DoFeedback(ServicesLocator);
				}
			}
		}

		// These handlers ignore the event arguments and read the current value again from
		// TypedInterface through the matching Update method.
		protected void OnSpeedChanged(object sender, IFWPropertyChangedEventArgs<double> e)
		{
			UpdateSpeed(TypedInterface);
		}

		protected void OnVolumeChanged(IFWTreeViewModel refSource, IFWVolumeChangedTreeEventArgs refArgs)
		{
			UpdateVolume(TypedInterface);
		}

		protected void OnVolumePopupDisplayTimeChanged(object sender, IFWPropertyChangedEventArgs<double> e)
		{
			UpdateVolumePopupDisplayTime(TypedInterface);
		}

		// Runs whenever the view model's position changes, whether the media, the slider or other
		// code set it.
		protected void OnAssetViewVMPositionChanged(object sender, IFWPropertyChangedEventArgs<TimeSpan> args)
		{
			// While the thumb is being dragged the slider already shows the user's position, so
			// writing it back from the view model is skipped.
			if (!IsManipulatingPositionThumb)
			{
				UpdateAudioPositionSlider(TypedInterface);
			}

			// The flag is set only while UpdateTypedInterfacePosition copies the media position
			// into the view model; in that case sending the value back to the media would be a
			// needless seek.
			if (!m_bSettingTypedInterfacePositionFromAudioPosition)
			{
				// Seeking a stopped view model turns it to Paused. If the view model raises
				// CurrentStateChanged, OnCurrentStateChanged pauses the media, so it leaves
				// Stopped and the slider and captions, which show zero while the media is Stopped,
				// show the new position.
				if (TypedInterface != null && TypedInterface.CurrentState == IFWMediaState.Stopped)
				{
					TypedInterface.SetCurrentState(IFWMediaState.Paused);
				}

				if (m_refPARTVideo != null && TypedInterface != null)
				{
					m_refPARTVideo.Position = TypedInterface.Position;
				}
			}

			UpdateAudioPositionCaptions(TypedInterface);
		}

		protected void OnPauseWhenHiddenChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
		{
			UpdatePauseWhenHidden(TypedInterface);
		}

		protected void OnCurrentStateChanged(object sender, IFWPropertyChangedEventArgs<IFWMediaState> e)
		{
			UpdateCurrentAudioState(TypedInterface);
			UpdateVisualStates(TypedInterface);
		}

		protected void OnAutoplayChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
		{
			UpdateAutoplay(TypedInterface);
		}

		protected void OnAutoplayOnRewindChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
		{
			UpdateAutoplayOnRewind(TypedInterface);
		}

		protected void OnPlayLoopChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
		{
			UpdatePlayLoop(TypedInterface);
		}

		protected void OnSoundDeviceChanged(object sender, IFWPropertyChangedEventArgs<int> e)
		{
			UpdateSoundDevice(TypedInterface);
		}

		protected void OnLoadSourceChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
		{
			UpdateLoadSource(TypedInterface);
		}

		// Selected shows the toolbar for one timer period; ModalManipulated or Interacted stops
		// the timer, leaving UpdateVisualStates to choose from the media state and relation alone.
		// Every change also refreshes interactivity and closes the volume popup.
		private void OnContainerContentRelationChanged(object sender,
		                                               IFWPropertyChangedEventArgs<ContainerContentRelations> args)
		{
			if (args.NewValue == ContainerContentRelations.Selected)
			{
				RestartTemporaryToolbarTimer();
			}
			else if (args.NewValue == ContainerContentRelations.ModalManipulated ||
			         args.NewValue == ContainerContentRelations.Interacted)
			{
				StopTemporaryToolbarTimer();
			}

			UpdateManipulation(TypedInterface);
			CloseVolumePopupMenu();
		}

		// The visual-setting handlers pass the new value from the event arguments straight on,
		// without reading it again from the view model.
		private void OnAssetViewVMControlsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			UpdateControlsFlat(args.NewValue);
		}

		private void OnAssetViewVMControlsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
		{
			UpdateControlsRadius(args.NewValue);
		}

		private void OnAssetViewVMControlsOutlineColorChanged(
			object sender, IFWPropertyChangedEventArgs<IFWColor> args)
		{
			UpdateControlsOutlineColor(args.NewValue);
		}

		private void OnAssetViewVMControlsFillColorChanged(
			object sender, IFWPropertyChangedEventArgs<IFWColor> args)
		{
			UpdateControlsFillColor(args.NewValue);
		}

		protected void OnAssetViewVMShowPositionTrackingBarChanged(
			object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			UpdatePositionTrackerVisibility(args.NewValue);
		}

		protected void OnAssetViewVMShowVolumeControllerChanged(
			object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			UpdateVolumeControllerVisibility(args.NewValue);
		}

		protected void OnAssetViewVMShowControlsChanged(
			object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			UpdateShowControlsBar(args.NewValue);
		}

		private void OnAssetViewVMControlsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			UpdateControlsShadow(args.NewValue);
		}

		private void OnAssetViewVMShowTitleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			UpdateShowTitle(args.NewValue);
		}

		private void OnAssetViewVMTextColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
		{
			UpdateTextColor(args.NewValue);
		}

		private void OnVolumeIconsChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
		{
			UpdateVolumeControllerIcons();
		}

		// With looping on, the end of the media is reported as a loop followed by a rewind;
		// otherwise two end events are raised.
		protected void OnMediaEnded(object sender, RoutedEventArgs e)
		{
			if (TypedInterface != null)
			{
				if (TypedInterface.PlayLoop)
				{
					TypedInterface.RaiseLooped();
					TypedInterface.RaiseRewound();
				}
				else
				{
					TypedInterface.RaiseMediaEnded();
					TypedInterface.RaiseEnded();
				}
			}
		}

		// Runs once the media element has opened its source: records the duration, syncs the
		// state, ends the loading state begun in UpdateSource, and refreshes the slider and
		// captions.
		protected void OnMediaOpened(object sender, RoutedEventArgs e)
		{
			if (DomainComponent != null && TypedInterface != null)
			{
				// Duration stays zero when the media's natural duration carries no TimeSpan, as a
				// WPF Duration of Automatic or Forever does.
				var refMediaDuration = new TimeSpan();

				Duration refMediaNaturalDuration = m_refPARTVideo.NaturalDuration;
				if (refMediaNaturalDuration.HasTimeSpan)
				{
					refMediaDuration = m_refPARTVideo.NaturalDuration.TimeSpan;
				}

				// This runs before the slider and caption updates below, so any duration it stores
				// on the domain component is the one they read for the slider maximum and the
				// total time.
				DomainComponent.InitializeAudioAttributes(refMediaDuration);

				TypedInterface.SetCurrentState(m_refPARTVideo.CurrentState);

				// The natural size is known only after opening, so a new measure pass lets
				// MeasureOverride use it.
				InvalidateMeasure();

				SwitchToNominal();

				UpdateAudioPositionSlider(TypedInterface);
				UpdateAudioPositionCaptions(TypedInterface);
			}
		}

		// Copies the media position into the view model and raises ReachedTime at most once for
		// each whole second crossed.
		protected void OnMediaPositionChanged(object sender, IFWGenericRoutedEventArgs<TimeSpan, TimeSpan> args)
		{
			if (TypedInterface != null && m_refPARTVideo != null)
			{
				UpdateTypedInterfacePosition();

				TimeSpan refCurrentPosition = m_refPARTVideo.Position;

				// Truncate from floating point number to full number
				int currentPosSeconds = (int) Math.Truncate(refCurrentPosition.TotalSeconds);
				var lastPosSeconds = (int) Math.Truncate(m_refLastSavedPosition.TotalSeconds);

				// Compares whole seconds: with a last saved value of 3 s, a position of 3.8 s
				// gives 3 − 3 = 0 and nothing happens, while 4.2 s gives 4 − 3 = 1 ≥ 1, so 4 s is
				// saved. A jump back from 10 s to 2 s also counts, giving 8.
				if (Math.Abs(currentPosSeconds - lastPosSeconds) >= PRECISION_IN_SECONDS_FOR_RAISING_REACHED_TIME_EVENT)
				{
					// The saved position moves even when no event is raised, for example while
					// paused without dragging, so a later event is measured from the new second.
					m_refLastSavedPosition = TimeSpan.FromSeconds(currentPosSeconds);
					if (m_refPARTVideo.CurrentState == IFWMediaState.Playing ||
					    ((m_refPARTVideoPositionSlider != null) && m_refPARTVideoPositionSlider.IsThumbDragging))
					{
						TypedInterface.RaiseReachedTime(m_refLastSavedPosition);
					}
				}
			}
		}

		// Clicks are ignored until the media has loaded a source. The flag marks the view model
		// call as coming from the user for the duration of that synchronous call only.
		protected void OnPauseButtonClick(object sender, RoutedEventArgs e)
		{
			if (m_refPARTVideo != null && m_refPARTVideo.IsSourceLoaded)
			{
				m_bUserActionEnabled = true;
				TypedInterface.Pause();
				m_bUserActionEnabled = false;
			}
		}

		protected void OnPlayButtonClick(object sender, RoutedEventArgs e)
		{
			if (m_refPARTVideo != null && m_refPARTVideo.IsSourceLoaded)
			{
				m_bUserActionEnabled = true;
				TypedInterface.Play();
				m_bUserActionEnabled = false;
			}
		}

		protected void OnRewindButtonClick(object sender, RoutedEventArgs e)
		{
			if (m_refPARTVideo != null && m_refPARTVideo.IsSourceLoaded)
			{
				m_bUserActionEnabled = true;
				TypedInterface.Rewind();
				m_bUserActionEnabled = false;
			}
		}

		// Only changes made by dragging the thumb are sent to the view model; values the code sets
		// in UpdateAudioPositionSlider do not loop back.
		protected void OnVideoPositionSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (TypedInterface != null && m_refPARTVideoPositionSlider.IsThumbDragging)
			{
				// The slider works in ticks (10,000,000 per second), so a value of 450,000,000
				// becomes 45 s; the cast to long drops any fraction.
				TypedInterface.Position = TimeSpan.FromTicks((long) e.NewValue);
			}
		}

		// Dragging sets IsManipulatingPositionThumb, which through
		// OnIsManipulatingPositionThumbChanged pauses the media. Releasing it seeks the media,
		// clears the flag (which plays again if the view model is still Playing) and raises
		// TimelineMoved.
		protected void OnVideoPositionSliderIsThumbDraggingChanged(object sender, RoutedEventArgs e)
		{
			if (TypedInterface != null)
			{
				if (m_refPARTVideoPositionSlider.IsThumbDragging)
				{
					SetIsManipulatingPositionThumb(true);
				}
				else
				{
					TimeSpan refVideoPosition = TypedInterface.Position;

					if (m_refPARTVideo != null)
					{
						// The media is moved to the final position before the flag is cleared, so
						// any playback that resumes starts from the new place.
						m_refPARTVideo.Position = refVideoPosition;
					}

					SetIsManipulatingPositionThumb(false);
					TypedInterface.RaiseTimelineMoved();
				}
			}
		}

		// Volume set by the user goes to the view model; its VolumeChanged then calls
		// UpdateVolume, which applies it to the media.
		protected void OnVideoVolumeValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (TypedInterface != null)
			{
				TypedInterface.Volume = e.NewValue;
			}
		}

		// State changes made on the media itself are copied into the view model. They are ignored
		// while the thumb is dragged, because the forced pause would otherwise overwrite the state
		// the view model should return to afterwards.
		protected void OnMediaCurrentStateChanged(object sender, IFWMediaStateChangedRoutedEventArgs e)
		{
			if (TypedInterface != null &&
			    TypedInterface.CurrentState != e.NewState &&
			    !IsManipulatingPositionThumb)
			{
				//Someone can change the current state directly on the media (keyboard of speedylaunch...)
				TypedInterface.SetCurrentState(e.NewState);
			}
		}

		protected void OnMediaRewound(object sender, RoutedEventArgs e)
		{
			if (TypedInterface != null)
			{
				TypedInterface.RaiseRewound();
			}
		}

		// Keeps the list of sliders in the template whose thumb is held down; while any is held
		// the navigation bar stays visible, and releasing one restarts the timer so the bar stays
		// visible for one more timer period.
		protected void OnAnyThumbDraggingChanged(object sender, RoutedEventArgs e)
		{
			var refSlider = e.OriginalSource as IFWSlider;
			if (refSlider != null)
			{
				// The Contains checks keep each slider in the list at most once, even when the
				// drag event is repeated.
				if (refSlider.IsThumbDragging && !m_lstSlidersWithThumbDragging.Contains(refSlider))
				{
					m_lstSlidersWithThumbDragging.Add(refSlider);
				}
				else if (!refSlider.IsThumbDragging && m_lstSlidersWithThumbDragging.Contains(refSlider))
				{
					m_lstSlidersWithThumbDragging.Remove(refSlider);
					RestartTemporaryToolbarTimer();
				}

				UpdateVisualStates(TypedInterface);
			}
		}

		// Passes the control's visibility on to the media element.
		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (m_refPARTVideo != null)
			{
				m_refPARTVideo.IsUIVisible = (bool) e.NewValue;
			}
		}

		// System.Timers.Timer raises Elapsed on a thread-pool thread, so the stop and the
		// visual-state change are sent to the UI thread through the Dispatcher.
		protected void OnToolbarTimerElapsed(object sender, ElapsedEventArgs e)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) StopTemporaryToolbarTimer);
		}

		protected void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			OnPreviewInputDown(sender, e);
		}

		protected void OnPreviewTouchDown(object sender, TouchEventArgs e)
		{
			OnPreviewInputDown(sender, e);
		}

		// While playing in an active container relation, any press shows the navigation bar and
		// restarts its timer.
		protected void OnPreviewInputDown(object sender, InputEventArgs e)
		{
			if (TypedInterface != null && TypedInterface.CurrentState == IFWMediaState.Playing)
			{
				if (TypedInterface.ContainerContentRelation == ContainerContentRelations.ModalManipulated ||
				    TypedInterface.ContainerContentRelation == ContainerContentRelations.Interacted ||
				    TypedInterface.ContainerContentRelation == ContainerContentRelations.Selected)
				{
					RestartTemporaryToolbarTimer();
					VisualStateManager.GoToState(this, "NavigationBarVisible", true);
				}
			}


			//Close popup before clicking to stop other clicks
			//otherwise it can be stop an user clicking
			if (m_refPARTVolumeController != null)
			{
				// Visual.IsAncestorOf accepts only a Visual or Visual3D, so other sources, such as
				// content elements, are skipped and do not close the popup.
				if (e.OriginalSource is Visual || e.OriginalSource is Visual3D)
				{
					if (!m_refPARTVolumeController.IsAncestorOf(e.OriginalSource as DependencyObject))
					{
						CloseVolumePopupMenu();
					}
				}
			}
		}

		// These helpers forward the loading, nominal and error states to the view model and do
		// nothing without one.
		protected void SwitchToLoading()
		{
			if (TypedInterface != null)
			{
				TypedInterface.SwitchStateToLoading();
			}
		}

		protected void SwitchToNominal()
		{
			if (TypedInterface != null)
			{
				TypedInterface.SwitchStateToNominal();
			}
		}

		protected void SwitchToError(string strError)
		{
			if (TypedInterface != null)
			{
				TypedInterface.SwitchStateToError(strError);
			}
		}

		// Pushes every view model setting into the template parts. A null view model or domain
		// component puts the view model into the error state instead of loading a source.
		protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultAudioViewVM refAssetViewVM)
		{
			UpdateAutoplay(refAssetViewVM);
			UpdateAutoplayOnRewind(refAssetViewVM);
			UpdatePlayLoop(refAssetViewVM);
			UpdateSoundDevice(refAssetViewVM);
			UpdateLoadSource(refAssetViewVM);
			UpdatePauseWhenHidden(refAssetViewVM);
			UpdateVolume(refAssetViewVM);
			UpdateVolumePopupDisplayTime(refAssetViewVM);
			UpdateSpeed(refAssetViewVM);
			UpdateAudioPositionSlider(refAssetViewVM);
			UpdateAudioPositionCaptions(refAssetViewVM);
			UpdateCurrentAudioState(refAssetViewVM);
			if (refAssetViewVM != null && refAssetViewVM.DomainComponent != null)
			{
				UpdateSource(refAssetViewVM.DomainComponent);
			}
			else
			{
				SwitchToError("Incomplete media element !");
			}

			UpdateVisualStates(refAssetViewVM);
			UpdateManipulation(refAssetViewVM);

			// The visual settings need the view model itself, so none of them are applied when it
			// is null.
			if (refAssetViewVM != null)
			{
				UpdateControlsFillColor(refAssetViewVM.ControlsFillColor);
				UpdateControlsOutlineColor(refAssetViewVM.ControlsOutlineColor);
				UpdateControlsRadius(refAssetViewVM.ControlsRadius);
				UpdatePositionTrackerVisibility(refAssetViewVM.ShowPositionTrackingBar);
				UpdateVolumeControllerVisibility(refAssetViewVM.ShowVolumeController);
				UpdateVolumeControllerIcons();
				UpdateShowControlsBar(refAssetViewVM.ShowControls);
				UpdateControlsFlat(refAssetViewVM.ControlsFlat);
				UpdateControlsShadow(refAssetViewVM.ControlsShadow);

				if (refAssetViewVM.DomainComponent != null)
				{
					UpdateTitle(refAssetViewVM.DomainComponent.Title);
				}

				UpdateShowTitle(refAssetViewVM.ShowTitle);
				UpdateTextColor(refAssetViewVM.TextColor);
			}
		}

		// The drag list is emptied because it may hold sliders from a previous template that will
		// never report their release.
		protected override void GetTemplateParts()
		{
			m_lstSlidersWithThumbDragging.Clear();

			m_refPARTPauseButton = GetTemplateChild("PART_btnPause") as IFWButton;
			m_refPARTPlayButton = GetTemplateChild("PART_btnPlay") as IFWButton;

			m_refPARTRewindButton = GetTemplateChild("PART_btnRewind") as IFWButton;

			m_refPARTRewindContainer = GetTemplateChild("PART_RewindContainer") as Panel;

			m_refPARTVideo = GetTemplateChild("PART_Audio") as IFWMedia;

			m_refPARTManipulationFeedbackWhenPlaying =
				GetTemplateChild("PART_ManipulationFeedbackWhenPlaying") as IIFWFeedbackProvider;
			m_refPARTManipulationFeedbackWhenPaused = GetTemplateChild("PART_ManipulationFeedbackWhenPaused") as IIFWFeedbackProvider;

			m_refPARTControlsBar = GetTemplateChild("PART_ControlsBar") as IFWStratoButtonsBar;

			m_refPARTPositionTracker = GetTemplateChild("PART_PositionTracker") as Grid;

			m_refPARTVideoPositionSlider = GetTemplateChild("PART_AudioPositionSlider") as IFWSlider;

			m_refPARTVolumeController = GetTemplateChild("PART_VolumeController") as IFWPopupVolumeController;

			m_refPARTCurrentTime = GetTemplateChild("PART_CurrentTime") as TextBlock;
			m_refPARTTotalTime = GetTemplateChild("PART_TotalTime") as TextBlock;

			m_refPARTTitle = GetTemplateChild("PART_TextTitle") as TextBlock;
		}

		// Detaches exactly what BindToTemplateParts attached, so a part replaced by a new template
		// stops calling into this control.
		protected override void UnbindFromTemplateParts()
		{
			if (m_refPARTVideo != null)
			{
				m_refPARTVideo.MediaOpened -= OnMediaOpened;
				m_refPARTVideo.MediaEnded -= OnMediaEnded;
				m_refPARTVideo.CurrentStateChanged -= OnMediaCurrentStateChanged;
				m_refPARTVideo.PositionChanged -= OnMediaPositionChanged;
				m_refPARTVideo.Rewound -= OnMediaRewound;
			}

			if (m_refPARTPlayButton != null)
			{
				m_refPARTPlayButton.Click -= OnPlayButtonClick;
			}

			if (m_refPARTPauseButton != null)
			{
				m_refPARTPauseButton.Click -= OnPauseButtonClick;
			}

			if (m_refPARTRewindButton != null)
			{
				m_refPARTRewindButton.Click -= OnRewindButtonClick;
			}

			if (m_refPARTVideoPositionSlider != null)
			{
				m_refPARTVideoPositionSlider.IsThumbDraggingChanged -= OnVideoPositionSliderIsThumbDraggingChanged;
				m_refPARTVideoPositionSlider.ValueChanged -= OnVideoPositionSliderValueChanged;
			}

			if (m_refPARTVolumeController != null)
			{
				m_refPARTVolumeController.CurrentValueChanged -= OnVideoVolumeValueChanged;
			}
		}

		// Subscribes to the media, buttons, slider and volume controller, then copies the media
		// position into the view model so both start in agreement.
		protected override void BindToTemplateParts()
		{
			if (m_refPARTVideo != null)
			{
				m_refPARTVideo.MediaOpened += OnMediaOpened;
				m_refPARTVideo.MediaEnded += OnMediaEnded;
				m_refPARTVideo.CurrentStateChanged += OnMediaCurrentStateChanged;
				m_refPARTVideo.PositionChanged += OnMediaPositionChanged;
				m_refPARTVideo.Rewound += OnMediaRewound;
			}

			if (m_refPARTPlayButton != null)
			{
				m_refPARTPlayButton.Click += OnPlayButtonClick;
			}

			if (m_refPARTPauseButton != null)
			{
				m_refPARTPauseButton.Click += OnPauseButtonClick;
			}

			if (m_refPARTRewindButton != null)
			{
				m_refPARTRewindButton.Click += OnRewindButtonClick;
			}

			if (m_refPARTVideoPositionSlider != null)
			{
				m_refPARTVideoPositionSlider.IsThumbDraggingChanged += OnVideoPositionSliderIsThumbDraggingChanged;
				m_refPARTVideoPositionSlider.ValueChanged += OnVideoPositionSliderValueChanged;
			}

			if (m_refPARTVolumeController != null)
			{
				m_refPARTVolumeController.CurrentValueChanged += OnVideoVolumeValueChanged;
			}

			UpdateTypedInterfacePosition();
		}

		// The media element is disposed here, so it must not be used again after the template
		// parts are cleared.
		protected override void ClearTemplateParts()
		{
			if (m_refPARTVideo != null)
			{
				m_refPARTVideo.Dispose();

				m_refPARTVideo = null;
			}

			m_refPARTRewindContainer = null;
			m_refPARTRewindButton = null;

			m_refPARTPauseButton = null;
			m_refPARTPlayButton = null;

			m_refPARTManipulationFeedbackWhenPlaying = null;
			m_refPARTManipulationFeedbackWhenPaused = null;

			m_refPARTControlsBar = null;
			m_refPARTVolumeController = null;
		}

		// Handlers are moved from the old domain component to the new one around the base call,
		// then all parts are set up again from the view model.
		protected override void OnDomainComponentChanged(
			IIFWAudioContract refOldValue, IIFWAudioContract refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.SourceChanged -= OnSourceChanged;
				refOldValue.CanSeekChanged -= OnCanSeekChanged;
				refOldValue.TitleChanged -= OnTitleChanged;
			}

			base.OnDomainComponentChanged(refOldValue, refNewValue);

			if (refNewValue != null)
			{
				refNewValue.SourceChanged += OnSourceChanged;
				refNewValue.CanSeekChanged += OnCanSeekChanged;
				refNewValue.TitleChanged += OnTitleChanged;

				InitializeTemplatePartsFromAssetViewVM(TypedInterface);
			}
		}

		// Seekability affects both the position tracker and the rewind button, which stay
		// collapsed while CanSeek is false.
		private void OnCanSeekChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			if (TypedInterface != null)
			{
				UpdatePositionTrackerVisibility(TypedInterface.ShowPositionTrackingBar);
				UpdateRewindButtonVisibility(TypedInterface.ShowRewindButton);
			}
		}

		// The title part is updated only while a view model is attached.
		private void OnTitleChanged(object sender, IFWPropertyChangedEventArgs<string> args)
		{
			if (TypedInterface != null)
			{
				UpdateTitle(args.NewValue);
			}
		}

		// The subscription lists for the old and new view model mirror each other; an event added
		// to one list must be added to the other, or the old view model keeps calling into this
		// control.
		protected override void OnTypedInterfaceChanged(
			IFWDefaultAudioViewVM refOldValue, IFWDefaultAudioViewVM refNewValue)
		{
			base.OnTypedInterfaceChanged(refOldValue, refNewValue);

			if (refOldValue != null)
			{
				// PropertyRows Changed
				refOldValue.AutoplayChanged -= OnAutoplayChanged;
				refOldValue.AutoplayOnRewindChanged -= OnAutoplayOnRewindChanged;
				refOldValue.PlayLoopChanged -= OnPlayLoopChanged;
				refOldValue.SoundDeviceChanged -= OnSoundDeviceChanged;
				refOldValue.LoadSourceChanged -= OnLoadSourceChanged;
				refOldValue.CurrentStateChanged -= OnCurrentStateChanged;
				refOldValue.PauseWhenHiddenChanged -= OnPauseWhenHiddenChanged;
				refOldValue.VolumeChanged -= OnVolumeChanged;
				refOldValue.VolumePopupDisplayTimeChanged -= OnVolumePopupDisplayTimeChanged;
				refOldValue.SpeedChanged -= OnSpeedChanged;
				refOldValue.PositionChanged -= OnAssetViewVMPositionChanged;

				// Requests events subscription
				refOldValue.PlayRequested -= OnPlayRequested;
				refOldValue.PauseRequested -= OnPauseRequested;
				refOldValue.StopRequested -= OnStopRequested;
				refOldValue.RewindRequested -= OnRewindRequested;

				refOldValue.ContainerContentRelationChanged -= OnContainerContentRelationChanged;
				refOldValue.ShowVolumeControllerChanged -= OnAssetViewVMShowVolumeControllerChanged;
				refOldValue.ShowPositionTrackingBarChanged -= OnAssetViewVMShowPositionTrackingBarChanged;

				//Visual changed
				refOldValue.ShowControlsChanged -= OnAssetViewVMShowControlsChanged;
				refOldValue.ControlsFillColorChanged -= OnAssetViewVMControlsFillColorChanged;
				refOldValue.ControlsOutlineColorChanged -= OnAssetViewVMControlsOutlineColorChanged;
				refOldValue.ControlsRadiusChanged -= OnAssetViewVMControlsRadiusChanged;
				refOldValue.ControlsFlatChanged -= OnAssetViewVMControlsFlatChanged;
				refOldValue.ControlsShadowChanged -= OnAssetViewVMControlsShadowChanged;
				refOldValue.ShowTitleChanged -= OnAssetViewVMShowTitleChanged;
				refOldValue.TextColorChanged -= OnAssetViewVMTextColorChanged;

				refOldValue.MuteIconChanged -= OnVolumeIconsChanged;
				refOldValue.VolumeLevel1IconChanged -= OnVolumeIconsChanged;
				refOldValue.VolumeLevel2IconChanged -= OnVolumeIconsChanged;
				refOldValue.VolumeLevel3IconChanged -= OnVolumeIconsChanged;
			}

			if (refNewValue != null)
			{
				// PropertyRows Changed
				refNewValue.AutoplayChanged += OnAutoplayChanged;
				refNewValue.AutoplayOnRewindChanged += OnAutoplayOnRewindChanged;
				refNewValue.PlayLoopChanged += OnPlayLoopChanged;
				refNewValue.SoundDeviceChanged += OnSoundDeviceChanged;
				refNewValue.LoadSourceChanged += OnLoadSourceChanged;
				refNewValue.CurrentStateChanged += OnCurrentStateChanged;
				refNewValue.PauseWhenHiddenChanged += OnPauseWhenHiddenChanged;
				refNewValue.VolumeChanged += OnVolumeChanged;
				refNewValue.VolumePopupDisplayTimeChanged += OnVolumePopupDisplayTimeChanged;
				refNewValue.SpeedChanged += OnSpeedChanged;
				refNewValue.PositionChanged += OnAssetViewVMPositionChanged;

				// Requests events subscription
				refNewValue.PlayRequested += OnPlayRequested;
				refNewValue.PauseRequested += OnPauseRequested;
				refNewValue.StopRequested += OnStopRequested;
				refNewValue.RewindRequested += OnRewindRequested;

				refNewValue.ContainerContentRelationChanged += OnContainerContentRelationChanged;
				refNewValue.ShowPositionTrackingBarChanged += OnAssetViewVMShowPositionTrackingBarChanged;
				refNewValue.ShowVolumeControllerChanged += OnAssetViewVMShowVolumeControllerChanged;

				//Visual changed
				refNewValue.ShowControlsChanged += OnAssetViewVMShowControlsChanged;
				refNewValue.ControlsFillColorChanged += OnAssetViewVMControlsFillColorChanged;
				refNewValue.ControlsOutlineColorChanged += OnAssetViewVMControlsOutlineColorChanged;
				refNewValue.ControlsRadiusChanged += OnAssetViewVMControlsRadiusChanged;
				refNewValue.ControlsFlatChanged += OnAssetViewVMControlsFlatChanged;
				refNewValue.ControlsShadowChanged += OnAssetViewVMControlsShadowChanged;
				refNewValue.ShowTitleChanged += OnAssetViewVMShowTitleChanged;
				refNewValue.TextColorChanged += OnAssetViewVMTextColorChanged;

				refNewValue.MuteIconChanged += OnVolumeIconsChanged;
				refNewValue.VolumeLevel1IconChanged += OnVolumeIconsChanged;
				refNewValue.VolumeLevel2IconChanged += OnVolumeIconsChanged;
				refNewValue.VolumeLevel3IconChanged += OnVolumeIconsChanged;
			}

			// Runs even when the new view model is null; the update methods then mostly do
			// nothing, and the error state is requested on a view model that is no longer there.
			InitializeTemplatePartsFromAssetViewVM(refNewValue);
		}

		// Sets the media state group from the view model state and chooses whether the navigation
		// bar is shown.
		protected void UpdateVisualStates(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null)
			{
				IFWMediaState refMediaState = refAssetViewVM.CurrentState;
				VisualStateManager.GoToState(this, Enum.GetName(typeof (IFWMediaState), refMediaState), true);

				// The bar shows while the toolbar timer runs or a thumb is held. Otherwise it
				// shows when not playing and not Manipulated; for example, Paused with relation
				// Selected shows it, while Playing with the timer stopped hides it.
				if (m_timTemporaryToolbarTimer.Enabled || m_lstSlidersWithThumbDragging.Count != 0)
				{
					VisualStateManager.GoToState(this, "NavigationBarVisible", true);
				}
				else if (refAssetViewVM.CurrentState != IFWMediaState.Playing &&
				         refAssetViewVM.ContainerContentRelation != ContainerContentRelations.Manipulated)
				{
					VisualStateManager.GoToState(this, "NavigationBarVisible", true);
				}
				else
				{
					VisualStateManager.GoToState(this, "NavigationBarHidden", true);
				}
			}
		}

		// Only ModalManipulated and Interacted enable interactivity; every other relation,
		// Selected included, turns it off.
		private void UpdateManipulation(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null)
			{
				if (refAssetViewVM.ContainerContentRelation == ContainerContentRelations.ModalManipulated ||
				    refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Interacted)
				{
					SetIsInteractivityEnabled(true);
				}
				else
				{
					SetIsInteractivityEnabled(false);
				}
			}
		}

		// The loading state is requested before the source is set; OnMediaOpened ends it once the
		// media has opened.
		protected void UpdateSource(IIFWAudioContract refDomainComponent)
		{
			SwitchToLoading();

			if (m_refPARTVideo != null && refDomainComponent != null)
			{
				m_refPARTVideo.Source = refDomainComponent.Source;

				if (TypedInterface != null)
				{
					UpdatePositionTrackerVisibility(TypedInterface.ShowPositionTrackingBar);
					UpdateRewindButtonVisibility(TypedInterface.ShowRewindButton);
				}
			}
		}

		// The rewind container is shown only when it is asked for and the domain component can
		// seek; without a domain component it is left as it is.
		protected void UpdateRewindButtonVisibility(bool bShowRewindButton)
		{
			if (m_refPARTRewindContainer != null && DomainComponent != null)
			{
				m_refPARTRewindContainer.Visibility = bShowRewindButton && DomainComponent.CanSeek
					                                      ? Visibility.Visible
					                                      : Visibility.Collapsed;
			}
		}

		protected void UpdateSpeed(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && m_refPARTVideo != null)
			{
				m_refPARTVideo.SpeedRatio = refAssetViewVM.Speed;
			}
		}

		// The volume goes both to the media element and to the volume controller, so the
		// controller shows the value even when the change came from the view model.
		protected void UpdateVolume(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null)
			{
				if (m_refPARTVideo != null)
				{
					m_refPARTVideo.Volume = refAssetViewVM.Volume;
				}

				if (m_refPARTVolumeController != null)
				{
					m_refPARTVolumeController.CurrentValue = refAssetViewVM.Volume;
				}
			}
		}

		protected void UpdateVolumePopupDisplayTime(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && m_refPARTVolumeController != null)
			{
				m_refPARTVolumeController.VolumePopupDisplayTime = refAssetViewVM.VolumePopupDisplayTime;
			}
		}

		// The slider maximum is the duration in ticks; for example, 90 s gives 900,000,000.
		protected void UpdateAudioPositionSlider(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && m_refPARTVideoPositionSlider != null)
			{
				if (refAssetViewVM.DomainComponent != null)
				{
					m_refPARTVideoPositionSlider.Maximum = refAssetViewVM.DomainComponent.Duration.Ticks;
				}

				// A stopped media element puts the thumb at zero whatever the view model position
				// is; with no media part the view model position is used.
				if (m_refPARTVideo == null || m_refPARTVideo.CurrentState != IFWMediaState.Stopped)
				{
					m_refPARTVideoPositionSlider.Value = refAssetViewVM.Position.Ticks;
				}
				else
				{
					m_refPARTVideoPositionSlider.Value = 0;
				}
			}
		}

		// The captions follow the same rule as the slider: zero while the media is Stopped, the
		// view model position otherwise.
		protected void UpdateAudioPositionCaptions(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null)
			{
				if (m_refPARTCurrentTime != null)
				{
					if (m_refPARTVideo == null || m_refPARTVideo.CurrentState != IFWMediaState.Stopped)
					{
						m_refPARTCurrentTime.Text =
							m_refTicksToDurationConverter.Convert((double) refAssetViewVM.Position.Ticks, null, null, null) as string;
					}
					else
					{
						m_refPARTCurrentTime.Text = m_refTicksToDurationConverter.Convert(0d, null, null, null) as string;
					}
				}

				if (m_refPARTTotalTime != null)
				{
					if (refAssetViewVM.DomainComponent != null)
					{
						m_refPARTTotalTime.Text =
							m_refTicksToDurationConverter.Convert((double) refAssetViewVM.DomainComponent.Duration.Ticks,
							                                      null, null, null) as string;
					}
					else
					{
						// With no domain component the converter is given null for the total time.
						m_refPARTTotalTime.Text = m_refTicksToDurationConverter.Convert(null, null, null, null) as string;
					}
				}
			}
		}

		protected void UpdatePauseWhenHidden(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && m_refPARTVideo != null)
			{
				m_refPARTVideo.PauseWhenHidden = refAssetViewVM.PauseWhenHidden;
			}
		}

		// While the thumb is dragged the media is kept paused; otherwise the media is told to
		// play, pause or stop only when its state differs from the view model's state.
		protected void UpdateCurrentAudioState(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null)
			{
				if (IsManipulatingPositionThumb)
				{
					//Always pause while sliding
					m_refPARTVideo.Pause();
				}
				else if (m_refPARTVideo != null)
				{
					if (m_refPARTVideo.CurrentState != refAssetViewVM.CurrentState)
					{
						switch (refAssetViewVM.CurrentState)
						{
							case IFWMediaState.Playing:
								m_refPARTVideo.Play();
								break;

							case IFWMediaState.Paused:
								m_refPARTVideo.Pause();
								break;

							case IFWMediaState.Stopped:
								m_refPARTVideo.Stop();
								break;
						}
					}
				}
			}
		}

		// In design mode autoplay is forced off; the runtime service is resolved only when the
		// locator has one registered, and without it the view model's Autoplay value applies.
		protected void UpdateAutoplay(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null)
			{
				IIFWRuntimeService refRuntimeService = null;

				if ((ServicesLocator != null) && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
				{
					refRuntimeService = ServicesLocator.Resolve<IIFWRuntimeService>();
				}

				if (refRuntimeService != null && refRuntimeService.IsInDesignMode)
				{
					if (m_refPARTVideo != null)
					{
						m_refPARTVideo.PlayAtLoad = false;
					}
				}
				else
				{
					if (m_refPARTVideo != null)
					{
						m_refPARTVideo.PlayAtLoad = refAssetViewVM.Autoplay;
					}
				}
			}
		}

		protected void UpdateAutoplayOnRewind(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && m_refPARTVideo != null)
			{
				m_refPARTVideo.PlayAfterRewind = refAssetViewVM.AutoplayOnRewind;
			}
		}

		protected void UpdatePlayLoop(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && m_refPARTVideo != null)
			{
				m_refPARTVideo.Loop = refAssetViewVM.PlayLoop;
			}
		}

		protected void UpdateSoundDevice(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && m_refPARTVideo != null)
			{
				m_refPARTVideo.SoundDevice = refAssetViewVM.SoundDevice;
			}
		}

		protected void UpdateLoadSource(IFWDefaultAudioViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && m_refPARTVideo != null)
			{
				m_refPARTVideo.LoadSource = refAssetViewVM.LoadSource;
			}
		}

		// The framework color's components are copied into a WPF Color, with A first; a null color
		// leaves both parts unchanged.
		protected void UpdateControlsFillColor(IFWColor color)
		{
			if (m_refPARTControlsBar != null && color != null)
			{
				m_refPARTControlsBar.BackgroundColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
			}

			if (m_refPARTVolumeController != null && color != null)
			{
				m_refPARTVolumeController.BackgroundColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
			}
		}

		protected void UpdateControlsOutlineColor(IFWColor color)
		{
			if (m_refPARTControlsBar != null && color != null)
			{
				m_refPARTControlsBar.BorderColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
			}

			if (m_refPARTVolumeController != null && color != null)
			{
				m_refPARTVolumeController.BorderColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
			}
		}

		protected void UpdateControlsRadius(double radius)
		{
			if (m_refPARTControlsBar != null)
			{
				m_refPARTControlsBar.CornerRadius = radius;
			}

			if (m_refPARTVolumeController != null)
			{
				m_refPARTVolumeController.CornerRadius = radius;
			}
		}

		// A flat look hides the Volume1 and Volume2 elements on both the controls bar and the
		// volume controller.
		protected void UpdateControlsFlat(bool bControlsFlat)
		{
			if (m_refPARTControlsBar != null)
			{
				m_refPARTControlsBar.IsVolume1Visible = !bControlsFlat;
				m_refPARTControlsBar.IsVolume2Visible = !bControlsFlat;
			}

			if (m_refPARTVolumeController != null)
			{
				m_refPARTVolumeController.IsVolume1Visible = !bControlsFlat;
				m_refPARTVolumeController.IsVolume2Visible = !bControlsFlat;
			}
		}

		// The title is shown only while a domain component is attached.
		protected void UpdateTitle(string strTitle)
		{
			if (m_refPARTTitle != null && DomainComponent != null)
			{
				m_refPARTTitle.Text = strTitle;
			}
		}

		// The tracker is shown only when it is asked for and the domain component can seek; for
		// example, ShowPositionTrackingBar true with CanSeek false collapses it.
		protected void UpdatePositionTrackerVisibility(bool bShowPositionTracker)
		{
			if (m_refPARTPositionTracker != null && DomainComponent != null)
			{
				m_refPARTPositionTracker.Visibility = bShowPositionTracker && DomainComponent.CanSeek
					                                      ? Visibility.Visible
					                                      : Visibility.Collapsed;
			}
		}

		protected void UpdateVolumeControllerVisibility(bool bShowVolumeController)
		{
			if (m_refPARTVolumeController != null)
			{
				m_refPARTVolumeController.Visibility = bShowVolumeController ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		// Builds volume bands in ascending order from the icons that are set, and gives the list
		// to the volume controller.
		protected void UpdateVolumeControllerIcons()
		{
			if (m_refPARTVolumeController == null)
			{
				return;
			}

			if (TypedInterface == null)
			{
				return;
			}

			// With all four icons the bands are: mute 0–0.0001, level 1 0.0001–0.333333, level 2
			// 0.333333–0.666666, and level 3 0.666666–1. With no icons the list stays empty.
			var lst = new IFWObservableCollection<IFWVolumeLevelDefinition>();
			double dCurrentMaxVolume = 0;
			// Each band after the first starts at dCurrentMaxVolume, the upper bound of the band
			// added before it.
			if (TypedInterface.MuteIcon != null)
			{
				lst.Add(new IFWVolumeLevelDefinition
					        {
						        ImageUri = TypedInterface.MuteIcon,
						        MinVolume = 0,
						        MaxVolume = 0.0001
					        });
				dCurrentMaxVolume = 0.0001;
			}

			if (TypedInterface.VolumeLevel1Icon != null)
			{
				lst.Add(new IFWVolumeLevelDefinition
					        {
						        ImageUri = TypedInterface.VolumeLevel1Icon,
						        MinVolume = dCurrentMaxVolume,
						        MaxVolume = 0.333333
					        });
				dCurrentMaxVolume = 0.333333;
			}

			if (TypedInterface.VolumeLevel2Icon != null)
			{
				lst.Add(new IFWVolumeLevelDefinition
					        {
						        ImageUri = TypedInterface.VolumeLevel2Icon,
						        MinVolume = dCurrentMaxVolume,
						        MaxVolume = 0.666666
					        });
				dCurrentMaxVolume = 0.666666;
			}
			else
			{
				// With no level-2 icon the last band added is stretched instead; for example,
				// mute, level 1 and level 3 give level 1 the range 0.0001–0.66666 and level 3 the
				// range 0.66666–1.
				IFWVolumeLevelDefinition refLastVolumeDefinition = lst.LastOrDefault();

				if (refLastVolumeDefinition != null)
				{
					refLastVolumeDefinition.MaxVolume = 0.66666;
					dCurrentMaxVolume = 0.66666;
				}
			}

			if (TypedInterface.VolumeLevel3Icon != null)
			{
				lst.Add(new IFWVolumeLevelDefinition
					        {
						        ImageUri = TypedInterface.VolumeLevel3Icon,
						        MinVolume = dCurrentMaxVolume,
						        MaxVolume = 1d
					        });
			}
			else
			{
				// With no level-3 icon the last band is stretched up to 1, so the top of the
				// volume range is always covered when any icon exists.
				IFWVolumeLevelDefinition refLastVolumeDefinition = lst.LastOrDefault();

				if (refLastVolumeDefinition != null)
				{
					refLastVolumeDefinition.MaxVolume = 1d;
				}
			}

			m_refPARTVolumeController.VolumeLevelDefinitions = lst;
		}

		private void UpdateShowControlsBar(bool showControls)
		{
			if (m_refPARTControlsBar != null)
			{
				m_refPARTControlsBar.Visibility = showControls ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		protected void UpdateShowTitle(bool bShowTitle)
		{
			if (m_refPARTTitle != null)
			{
				m_refPARTTitle.Visibility = bShowTitle ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private void UpdateTextColor(IFWColor color)
		{
			if (m_refPARTTitle != null)
			{
				m_refPARTTitle.Foreground = new SolidColorBrush(color.ToColor());
			}
		}

		protected void UpdateControlsShadow(bool bControlsShadow)
		{
			if (m_refPARTControlsBar != null)
			{
				m_refPARTControlsBar.IsShadowVisible = bControlsShadow;
			}

			if (m_refPARTVolumeController != null)
			{
				m_refPARTVolumeController.IsShadowVisible = bControlsShadow;
			}
		}

		// The flag is set only for the duration of this assignment, which lets
		// OnAssetViewVMPositionChanged tell a copy from the media apart from a seek request.
		protected void UpdateTypedInterfacePosition()
		{
			if (TypedInterface != null && m_refPARTVideo != null)
			{
				m_bSettingTypedInterfacePositionFromAudioPosition = true;
				TypedInterface.Position = m_refPARTVideo.Position;
				m_bSettingTypedInterfacePositionFromAudioPosition = false;
			}
		}

		// Stopping the timer ends the temporary visibility, and the visual states are checked
		// again at once.
		protected void StopTemporaryToolbarTimer()
		{
			if (m_timTemporaryToolbarTimer != null)
			{
				m_timTemporaryToolbarTimer.Stop();
				UpdateVisualStates(TypedInterface);
			}
		}

		// Stopping before starting resets the timer, so the full interval counts again from now.
		protected void RestartTemporaryToolbarTimer()
		{
			if (m_timTemporaryToolbarTimer != null)
			{
				m_timTemporaryToolbarTimer.Stop();
				m_timTemporaryToolbarTimer.Start();
				UpdateVisualStates(TypedInterface);
			}
		}

		protected void CloseVolumePopupMenu()
		{
			if (m_refPARTVolumeController != null)
			{
				m_refPARTVolumeController.ClosePopup();
			}
		}

		// The new delegate given to RemoveHandler still removes the handler added in the
		// constructor, because delegates compare equal by target and method.
		public override void Dispose()
		{
			base.Dispose();

			if (m_timTemporaryToolbarTimer != null)
			{
				m_timTemporaryToolbarTimer.Stop();
				m_timTemporaryToolbarTimer.Elapsed -= OnToolbarTimerElapsed;
				m_timTemporaryToolbarTimer = null;
			}

			RemoveHandler(IFWSlider.IsThumbDraggingChangedEvent, new RoutedEventHandler(OnAnyThumbDraggingChanged));

			PreviewTouchDown -= OnPreviewTouchDown;
			PreviewMouseDown -= OnPreviewMouseDown;
		}

		#region Constants

		// The smallest gap, in whole seconds, between two ReachedTime events;
		// OnMediaPositionChanged compares truncated seconds against it.
		public const int PRECISION_IN_SECONDS_FOR_RAISING_REACHED_TIME_EVENT = 1;

		#endregion

		#region Public dependency properties

		// The key is private, so only this class can set IsInteractivityEnabled, through
		// SetIsInteractivityEnabled.
		private static readonly DependencyPropertyKey IsInteractivityEnabledPropertyKey;

		public static readonly DependencyProperty IsInteractivityEnabledProperty;

		public bool IsInteractivityEnabled
		{
			get { return (bool) GetValue(IsInteractivityEnabledProperty); }
		}

		protected void SetIsInteractivityEnabled(bool value)
		{
			SetValue(IsInteractivityEnabledPropertyKey, value);
		}

		// The static callback forwards to the instance's virtual method, which derived controls
		// can override.
		private static void OnIsInteractivityEnabledChanged(DependencyObject d,
		                                                    DependencyPropertyChangedEventArgs e)
		{
			var refInstance = d as IFWDefaultAudioViewControl;
			// Get event arguments
			var bOldValue = (bool) e.OldValue;
			bool bNewValue = refInstance.IsInteractivityEnabled;

			// Call OnIsInteractivityEnabledChanged
			if (refInstance != null)
			{
				refInstance.OnIsInteractivityEnabledChanged(bOldValue, bNewValue);
			}
		}

		// When interactivity turns on, feedback is shown that matches the state: one provider
		// while playing and another while paused or stopped.
		protected virtual void OnIsInteractivityEnabledChanged(
			bool oldIsInteractivityEnabled, bool newIsInteractivityEnabled)
		{
			if (newIsInteractivityEnabled && TypedInterface != null)
			{
				if (TypedInterface.CurrentState == IFWMediaState.Playing &&
				    m_refPARTManipulationFeedbackWhenPlaying != null)
				{
					m_refPARTManipulationFeedbackWhenPlaying.DoFeedback(ServicesLocator);
				}
				else if (TypedInterface.CurrentState == IFWMediaState.Paused ||
				         TypedInterface.CurrentState == IFWMediaState.Stopped)
				{
					if (m_refPARTManipulationFeedbackWhenPaused != null)
					{
						m_refPARTManipulationFeedbackWhenPaused.DoFeedback(ServicesLocator);
					}
				}
			}
		}

		// The key is private, so only this class can set IsManipulatingPositionThumb, through
		// SetIsManipulatingPositionThumb.
		private static readonly DependencyPropertyKey IsManipulatingPositionThumbPropertyKey;

		public static readonly DependencyProperty IsManipulatingPositionThumbProperty;

		[Description("Gets the IsManipulatingPositionThumb property. " +
		             "This dependency property " +
		             "indicates whether the user is manipulating the position thumb.")]
		[Category("IFWDefaultAudioViewControl Properties")]
		public bool IsManipulatingPositionThumb
		{
			get { return (bool) GetValue(IsManipulatingPositionThumbProperty); }
		}

		protected void SetIsManipulatingPositionThumb(bool value)
		{
			SetValue(IsManipulatingPositionThumbPropertyKey, value);
		}

		private static void OnIsManipulatingPositionThumbChanged(
			DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var refInstance = d as IFWDefaultAudioViewControl;
			// Get event arguments
			var bOldValue = (bool) e.OldValue;
			bool bNewValue = refInstance.IsManipulatingPositionThumb;

			// Call OnIsManipulatingPositionThumbChanged 
			if (refInstance != null)
			{
				refInstance.OnIsManipulatingPositionThumbChanged(bOldValue, bNewValue);
			}
		}

		// Re-applies the media state, which pauses during a drag and restores the view model's
		// state after it.
		protected virtual void OnIsManipulatingPositionThumbChanged(
			bool oldIsManipulatingPositionThumb, bool newIsManipulatingPositionThumb)
		{
			UpdateCurrentAudioState(TypedInterface);
		}

		#endregion

		#region Members

		// The media element from "PART_Audio"; it carries playback, position and natural size, and
		// is disposed in ClearTemplateParts.
		protected IFWMedia m_refPARTVideo;

		protected IFWButton m_refPARTRewindButton;

		protected IFWButton m_refPARTPauseButton;

		protected IFWButton m_refPARTPlayButton;

		protected Panel m_refPARTRewindContainer;

		protected IIFWFeedbackProvider m_refPARTManipulationFeedbackWhenPlaying;
		protected IIFWFeedbackProvider m_refPARTManipulationFeedbackWhenPaused;

		protected IFWStratoButtonsBar m_refPARTControlsBar;

		protected Grid m_refPARTPositionTracker;

		// The position slider from "PART_AudioPositionSlider", with its values in ticks.
		protected IFWSlider m_refPARTVideoPositionSlider;

		protected IFWPopupVolumeController m_refPARTVolumeController;

		protected TextBlock m_refPARTCurrentTime;
		protected TextBlock m_refPARTTotalTime;

		// The interval is 5000 ms; while the timer is enabled the navigation bar stays visible.
		protected Timer m_timTemporaryToolbarTimer = new Timer(5000);

		protected TextBlock m_refPARTTitle;

		protected IFWMediaState m_refMediaStateBeforeDragging = IFWMediaState.Playing;

		// Sliders whose thumb is held down; while the list is not empty the navigation bar stays
		// visible.
		protected List<IFWSlider> m_lstSlidersWithThumbDragging = new List<IFWSlider>();

		protected IFWTicksToDurationStringConverter m_refTicksToDurationConverter =
			new IFWTicksToDurationStringConverter();

		// The last position, in whole seconds, at which ReachedTime was checked.
		protected TimeSpan m_refLastSavedPosition = TimeSpan.Zero;

		// True only while UpdateTypedInterfacePosition is copying the media position into the view
		// model.
		protected bool m_bSettingTypedInterfacePositionFromAudioPosition = false;

		// True only while a button click handler is calling the view model; OnRewindRequested
		// reads it to decide whether to show feedback.
		protected bool m_bUserActionEnabled = false;

		#endregion
	}
}
