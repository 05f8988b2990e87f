using SellaNex.Assets.AssetViews.Medias;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Assets.DomainComponents.Medias;
using SellaNex.Assets.ViewControls;
using SellaNex.Controls.Common.Media;
using SellaNex.MGRE.Gestures;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.Styles.Strato.Controls;
using SellaNex.WebBrowser;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SellaNex.Assets.AssetViewControls.Medias
{
	/// <summary>
	/// <para>IFWYoutubeViewControl class.</para>
	/// </summary>
	[TemplatePart(Name = "PART_ManipulationFeedback", Type = typeof(IFWStratoFeedback))]
	[TemplatePart(Name = "PART_Video", Type = typeof(IFWMedia))]
	[IFWViewControlDefinitionAttribute(InterfaceType = typeof(IFWYoutubeViewVM))]
	[TemplatePart(Name = "PART_YoutubePlayer", Type = typeof(IFWYoutubeControl))]
	public class IFWYoutubeViewControl : IFWAbstractAssetViewControl<IFWYoutubeViewVM, IIFWYoutubeContract>
	{
		/// <summary>
		/// <para>Initializes the IFWYoutubeViewControl class. </para>
		/// </summary>
		static IFWYoutubeViewControl()
		{
			// Makes the control look up its own default style instead of the base class style.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWYoutubeViewControl), new FrameworkPropertyMetadata(typeof(IFWYoutubeViewControl)));
		}

		/// <summary>
		/// <para>IFWYoutubeViewControl constructor.</para>
		/// </summary>
		public IFWYoutubeViewControl()
		{
			// Hiding the control hides the browser UI of the player, which would otherwise stay
			// drawn above other content.
			IsVisibleChanged += OnIsVisibleChanged;

			// Registered with handledEventsToo so gesture handling still sees input that the
			// embedded player has already marked handled.
			AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(HandleMouseDown), true);
			AddHandler(PreviewMouseMoveEvent, new MouseEventHandler(HandleMouseMove), true);
			AddHandler(PreviewMouseUpEvent, new MouseButtonEventHandler(HandleMouseUp), true);
			AddHandler(PreviewTouchDownEvent, new EventHandler<TouchEventArgs>(HandleTouchDown), true);
			AddHandler(PreviewTouchMoveEvent, new EventHandler<TouchEventArgs>(HandleTouchMove), true);
			AddHandler(PreviewTouchUpEvent, new EventHandler<TouchEventArgs>(HandleTouchUp), true);
		}

		/// <summary>
		/// <para>Unbinds from event of template parts.</para>
		/// </summary>
		protected override void UnbindFromTemplateParts()
		{
			if (m_refPARTYoutubePlayer != null)
			{
				m_refPARTYoutubePlayer.Ended -= OnEnded;
				m_refPARTYoutubePlayer.Playing -= OnPlaying;
				m_refPARTYoutubePlayer.Paused -= OnPaused;
				m_refPARTYoutubePlayer.Rewound-= OnRewound;
				m_refPARTYoutubePlayer.TimelineMoved -= OnTimelineMoved;
				m_refPARTYoutubePlayer.FinishLoading -= OnYoutubePlayerFinishLoading;
			}
		}

		/// <summary>
		/// <para>Links to event of template parts.</para>
		/// </summary>
		protected override void BindToTemplateParts()
		{
			if (m_refPARTYoutubePlayer != null)
			{
				m_refPARTYoutubePlayer.FinishLoading += OnYoutubePlayerFinishLoading;
				m_refPARTYoutubePlayer.Ended += OnEnded;
				m_refPARTYoutubePlayer.Playing += OnPlaying;
				m_refPARTYoutubePlayer.Paused += OnPaused;
				m_refPARTYoutubePlayer.Rewound += OnRewound;
				m_refPARTYoutubePlayer.TimelineMoved += OnTimelineMoved;
			}
		}

		/// <summary>
		/// <para>Clears template parts.</para>
		/// </summary>
		protected override void ClearTemplateParts()
		{
			if(m_refPARTYoutubePlayer != null)
			{
				// The player is disposed and dropped here; Bind and Unbind do nothing until
				// GetTemplateParts sets it again.
				m_refPARTYoutubePlayer.Dispose();
				m_refPARTYoutubePlayer = null;
			}

			m_refPARTManipulationFeedback = null;
		}

		/// <summary>
		/// <para>Called when the web browser has finished loading</para>
		/// </summary>
		private void OnYoutubePlayerFinishLoading(object sender, RoutedEventArgs e)
		{
			if(DomainComponent != null)
			{
				DomainComponent.IsLoading = false;
			}
		}

		/// <summary>
		/// <para>Gets template part.</para>
		/// </summary>
		private T GetPART<T>(string name, bool isCritical)
		{
			object refTemplateChild = GetTemplateChild(name);

			// Only a missing child throws, and an optional part that is missing throws too; a
			// child of the wrong type reaches the cast and fails there instead.
			if (refTemplateChild == null && (isCritical || !(refTemplateChild is T)))
			{
				throw new Exception("An IFWYoutubeViewControl must have a " + name + " with " + typeof(T).Name + " type");
			}

			return (T)refTemplateChild;
		}

		/// <summary>
		/// <para>Updates the visual state of the control.</para>
		/// </summary>
		protected void UpdatePlayingVisualState()
		{
			if (m_refPARTYoutubePlayer != null)
			{
				switch (m_refPARTYoutubePlayer.State)
				{
					case YoutubePlayerState.Playing:
						// States other than Playing, Stopped and Paused leave the visual state
						// unchanged.
						VisualStateManager.GoToState(this, "Playing", true);
						break;
					case YoutubePlayerState.Stopped:
						VisualStateManager.GoToState(this, "Stopped", true);
						break;
					case YoutubePlayerState.Paused:
						VisualStateManager.GoToState(this, "Paused", true);
						break;
				}
			}
		}

		/// <summary>
		/// <para>Manage source.</para>
		/// </summary>
		protected void UpdateSource(IFWYoutubeViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && refAssetViewVM.DomainComponent != null && m_refPARTYoutubePlayer != null)
			{
				// A null id keeps the player's current source rather than clearing it.
				if (refAssetViewVM.DomainComponent.YoutubeURLOrID != null)
				{
					m_refPARTYoutubePlayer.YoutubeURLOrID = refAssetViewVM.DomainComponent.YoutubeURLOrID;
				}
			}
		}

		/// <summary>
		/// <para>Updates the control according to current container relation state.</para>
		/// </summary>
		protected void UpdateOnContainerState(ContainerContentRelations state)
		{
			// wait for template parts to finish binding when this function is called from the template binding done function
			if (AreTemplatePartsResolved)
			{
				bool bIsHitTestVisible = false;

				switch (state)
				{
					case ContainerContentRelations.ContainedByOwner:
					case ContainerContentRelations.ContainedByInstantiator:
						// Only the owned and instantiated relations give feedback and make the
						// player clickable; every other relation turns hit testing off.
						m_refPARTManipulationFeedback.DoFeedback(ServicesLocator);
						bIsHitTestVisible = true;
						break;
				}

				if (m_refPARTYoutubePlayer != null)
				{
					m_refPARTYoutubePlayer.IsHitTestVisible = bIsHitTestVisible;
				}
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of WebEngine property of asset viewVM object.</para>
		/// </summary>
		private void OnAssetViewVM_WebEngineChanged(object sender, IFWPropertyChangedEventArgs<string> args)
		{
			UpdateWebEngine(args.NewValue);
		}


		private static ILookup<string, IWebEngineMetadata> m_engineToMetadatas;

		/// <summary>
		/// <para>Updates the web engine which will be used to browse.</para>
		/// </summary>
		/// <param name="p_strEngineName">Engine designation</param>
		private void UpdateWebEngine(string p_strEngineName)
		{
			if (m_refPARTYoutubePlayer != null)
			{
				// Skipped while the player part is absent, so a later call after template
				// resolution builds it then.
				if (m_engineToMetadatas == null)
				{
					// First resolution : build ILookup
					IIFWPlugInsService refPlugInsService = ServicesLocator.Resolve<IIFWPlugInsService>();
					// Built once and cached in a static field, so every instance shares it and
					// plug-ins added later are not picked up.
					m_engineToMetadatas = (from metadata in refPlugInsService.GetMetadataOfType<IWebEngineMetadata, AbstractIFWWebView>() select metadata).ToLookup(k => k.WebEngine);
				}

				// Find matching metadata in lookup
				IWebEngineMetadata refMetadata = null;
				if (m_engineToMetadatas.Contains(p_strEngineName))
				{
					// Several plug-ins may claim the same engine name; the highest priority one
					// wins.
					refMetadata = (from m in m_engineToMetadatas[p_strEngineName] orderby m.Priority descending select m).FirstOrDefault();
				}

				// Use found metadata engine, else use default engine
				if (refMetadata != null)
				{
					m_refPARTYoutubePlayer.WebEngine = refMetadata.WebEngineType;
				}
				else
				{
					// Null leaves the choice to the player's default engine; this covers unknown
					// names, and a null name counts as unknown too.
					m_refPARTYoutubePlayer.WebEngine = null;
				}
			}
		}

		/// <summary>
		/// <para>Manage autoplay.</para>
		/// </summary>
		protected void UpdateAutoplay(IFWYoutubeViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null)
			{
				IIFWRuntimeService refRuntimeService = null;
				// Checked first so a host without a runtime service counts as not in design mode.
				if ((ServicesLocator != null) && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
				{
					refRuntimeService = ServicesLocator.Resolve<IIFWRuntimeService>();
				}

				// In design mode the video never starts on load, whatever Autoplay says.
				if ((refRuntimeService != null) && refRuntimeService.IsInDesignMode)
				{
					if (m_refPARTYoutubePlayer != null)
					{
						m_refPARTYoutubePlayer.IsPlayAtLoad = false;
					}
				}
				else
				{
					if (m_refPARTYoutubePlayer != null)
					{
						m_refPARTYoutubePlayer.IsPlayAtLoad = refAssetViewVM.Autoplay;
					}
				}
			}
		}

		/// <summary>
		/// <para>Manage loop.</para>
		/// </summary>
		protected void UpdatePlayLoop(IFWYoutubeViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && m_refPARTYoutubePlayer != null)
			{
				m_refPARTYoutubePlayer.IsLoop = refAssetViewVM.PlayLoop;
			}
		}

		/// <summary>
		/// <para>Manage pause when hidden.</para>
		/// </summary>
		protected void UpdatePauseWhenHidden(IFWYoutubeViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && m_refPARTYoutubePlayer != null)
			{
				m_refPARTYoutubePlayer.PauseWhenHidden = refAssetViewVM.PauseWhenHidden;
			}
		}

		/// <summary>
		/// <para>Manage auto play on rewind.</para>
		/// </summary>
		protected void UpdateAutoplayOnRewind(IFWYoutubeViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && m_refPARTYoutubePlayer != null)
			{
				m_refPARTYoutubePlayer.AutoplayOnRewind = refAssetViewVM.AutoplayOnRewind;
			}
		}

		/// <summary>
		/// <para>Manage speed.</para>
		/// </summary>
		protected void UpdateSpeed(IFWYoutubeViewVM refAssetViewVM)
		{
			if (refAssetViewVM != null && m_refPARTYoutubePlayer != null)
			{
				m_refPARTYoutubePlayer.Speed = refAssetViewVM.Speed;
			}
		}

		/// <summary>
		/// <para>Manage triggered events.</para>
		/// </summary>
		protected override void OnDomainComponentChanged(IIFWYoutubeContract refOldValue, IIFWYoutubeContract refNewValue)
		{
			base.OnDomainComponentChanged(refOldValue, refNewValue);

			if (refNewValue != null)
			{
				if (m_refPARTYoutubePlayer != null)
				{
					// Throws if the id is null or not an absolute URI, because a bare video id
					// cannot be parsed as a Uri.
					m_refPARTYoutubePlayer.Navigate(new Uri(TypedInterface.DomainComponent.YoutubeURLOrID));
					UpdatePlayingVisualState();
				}
			}

			// Runs even when the new value is null, so settings still get re-applied.
			InitializeTemplatePartsFromAssetViewVM(TypedInterface);
		}

		/// <summary>
		/// <para>Manage triggered events.</para>
		/// </summary>
		protected override void OnTypedInterfaceChanged(IFWYoutubeViewVM refOldValue, IFWYoutubeViewVM refNewValue)
		{
			base.OnTypedInterfaceChanged(refOldValue, refNewValue);

			if (refOldValue != null)
			{
				// Player events are rebound with the view model so that player events always
				// report to the current view model.
				UnbindFromTemplateParts();
				refOldValue.WebEngineChanged -= OnAssetViewVM_WebEngineChanged;
				refOldValue.AutoplayChanged -= OnAutoplayChanged;
				refOldValue.PlayLoopChanged -= OnPlayLoopChanged;
				refOldValue.PauseWhenHiddenChanged -= OnPauseWhenHiddenChanged;
				refOldValue.AutoplayOnRewindChanged -= OnAutoplayOnRewindChanged;
				refOldValue.SpeedChanged -= OnSpeedChanged;
				refOldValue.PlayRequested -= OnPlayRequested;
				refOldValue.PauseRequested -= OnPauseRequested;
				refOldValue.StopRequested -= OnStopRequested;
				refOldValue.RewindRequested -= OnRewindRequested;
				refOldValue.TimeChanged -= OnAssetViewVMPositionChanged;
				if (refOldValue.DomainComponent != null)
				{
					((IFWYoutubeDCVM)refOldValue.DomainComponent).YoutubeURLOrIDChanged -= OnYoutubeURLOrIDChanged;
				}
				refOldValue.ContainerContentRelationChanged -= OnAssetViewVMContainerContentRelationChanged;
			}

			if (refNewValue != null)
			{
				BindToTemplateParts();
				refNewValue.WebEngineChanged += OnAssetViewVM_WebEngineChanged;
				refNewValue.AutoplayChanged += OnAutoplayChanged;
				refNewValue.PlayLoopChanged += OnPlayLoopChanged;
				refNewValue.PauseWhenHiddenChanged += OnPauseWhenHiddenChanged;
				refNewValue.AutoplayOnRewindChanged += OnAutoplayOnRewindChanged;
				refNewValue.SpeedChanged += OnSpeedChanged;
				refNewValue.PlayRequested += OnPlayRequested;
				refNewValue.PauseRequested += OnPauseRequested;
				refNewValue.StopRequested += OnStopRequested;
				refNewValue.RewindRequested += OnRewindRequested;
				refNewValue.TimeChanged += OnAssetViewVMPositionChanged;
				if (refNewValue.DomainComponent != null)
				{
					((IFWYoutubeDCVM)refNewValue.DomainComponent).YoutubeURLOrIDChanged += OnYoutubeURLOrIDChanged;
				}
				refNewValue.ContainerContentRelationChanged += OnAssetViewVMContainerContentRelationChanged;
				// Pushes current settings at once, since change events only report later edits.
				InitializeTemplatePartsFromAssetViewVM(refNewValue);
			}
		}

		/// <summary>
		/// <para>Applies the control template.</para>
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			UpdatePlayingVisualState();
		}

		/// <summary>
		/// <para>Manage temples parts from AssetViewVM.</para>
		/// </summary>
		protected override void InitializeTemplatePartsFromAssetViewVM(IFWYoutubeViewVM refAssetViewVM)
		{
			// These setters skip a missing player, so they may run before template parts are
			// resolved.
			UpdateAutoplay(refAssetViewVM);
			UpdatePlayLoop(refAssetViewVM);
			UpdatePauseWhenHidden(refAssetViewVM);
			UpdateAutoplayOnRewind(refAssetViewVM);
			UpdateSpeed(refAssetViewVM);

			// when template parts are resolved (from template loading)
			if (AreTemplatePartsResolved)
			{
				UpdateSource(refAssetViewVM);

				if (refAssetViewVM != null)
				{
					if (refAssetViewVM.DomainComponent != null)
					{
						// Loading is cleared here as well as on FinishLoading, so the loading
						// indicator never waits for a browser event that may not come.
						refAssetViewVM.DomainComponent.IsLoading = false;
					}
					UpdateOnContainerState(refAssetViewVM.ContainerContentRelation);
					UpdateWebEngine(refAssetViewVM.WebEngine);
				}
			}
		}

		/// <summary>
		/// <para>Gets template parts.</para>
		/// </summary>
		protected override void GetTemplateParts()
		{
			// Direct cast with no null check: a missing part leaves the field null and every user
			// checks it, but a wrong type throws here.
			m_refPARTYoutubePlayer = (IFWYoutubeControl)GetTemplateChild("PART_YoutubePlayer");
			m_refPARTManipulationFeedback = GetPART<IFWStratoFeedback>("PART_ManipulationFeedback", false);
			// Applies the current visibility at once, since IsVisibleChanged may have fired before
			// the player part existed.
			SetUIVisibility(IsVisible);
		}

		/// <summary>
		/// <para>Handles PropertyChange event of above displayed object.</para>
		/// </summary>
		protected void OnPlayRequested(object sender, EventArgs e)
		{
			if (m_refPARTYoutubePlayer != null)
			{
				m_refPARTYoutubePlayer.PlayVideo();
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of above displayed object.</para>
		/// </summary>
		protected void OnPauseRequested(object sender, EventArgs e)
		{
			if (m_refPARTYoutubePlayer != null)
			{
				m_refPARTYoutubePlayer.PauseVideo();
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of above displayed object.</para>
		/// </summary>
		protected void OnStopRequested(object sender, EventArgs e)
		{
			if (m_refPARTYoutubePlayer != null)
			{
				m_refPARTYoutubePlayer.StopVideo();
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of above displayed object.</para>
		/// </summary>
		protected void OnRewindRequested(object sender, EventArgs e)
		{
			if (m_refPARTYoutubePlayer != null)
			{
				m_refPARTYoutubePlayer.RewindVideo();
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of above displayed object.</para>
		/// </summary>
		protected void OnAutoplayChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
		{
			UpdateAutoplay(TypedInterface);
		}

		/// <summary>
		/// <para>Handles PropertyChange event of above displayed object.</para>
		/// </summary>
		protected void OnPlayLoopChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
		{
			UpdatePlayLoop(TypedInterface);
		}

		/// <summary>
		/// <para>Handles PropertyChange event of above displayed object.</para>
		/// </summary>
		protected void OnPauseWhenHiddenChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
		{
			UpdatePauseWhenHidden(TypedInterface);
		}

		/// <summary>
		/// <para>Handles PropertyChange event of above displayed object.</para>
		/// </summary>
		protected void OnAutoplayOnRewindChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
		{
			UpdateAutoplayOnRewind(TypedInterface);
		}

		/// <summary>
		/// <para>Handles PropertyChange event of above displayed object.</para>
		/// </summary>
		protected void OnSpeedChanged(object sender, IFWPropertyChangedEventArgs<double> e)
		{
			UpdateSpeed(TypedInterface);
		}

		/// <summary>
		/// <para>Handles PropertyChange event of above displayed object.</para>
		/// </summary>
		protected void OnAssetViewVMPositionChanged(object sender, IFWPropertyChangedEventArgs<TimeSpan> args)
		{
			if (TypedInterface != null && m_refPARTYoutubePlayer != null)
			{
				// Seeks the player, then reports the whole second reached.
				m_refPARTYoutubePlayer.Time = TypedInterface.Time;
				// Truncates toward zero, so 12.9 s reports 12 s and -0.5 s reports 0 s.
				int nrWholeSeconds = (int)Math.Truncate(TypedInterface.Time.TotalSeconds);
				TypedInterface.RaiseReachedTime(TimeSpan.FromSeconds((nrWholeSeconds)));
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of above displayed object.</para>
		/// </summary>
		protected void OnAssetViewVMContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
		{
			UpdateOnContainerState(args.NewValue);
		}

		/// <summary>
		/// <para>Handles PropertyChange event of above displayed object.</para>
		/// </summary>
		protected void OnYoutubeURLOrIDChanged(object sender, IFWPropertyChangedEventArgs<string> args)
		{
			if (m_refPARTYoutubePlayer != null)
			{
				m_refPARTYoutubePlayer.YoutubeURLOrID = TypedInterface.DomainComponent.YoutubeURLOrID;
			}
		}

		/// <summary>
		/// <para>Handles visibility change.</para>
		/// </summary>
		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			SetUIVisibility((bool)e.NewValue);
		}

		/// <summary>
		/// <para>Controls visibility for web browser UI.</para>
		/// </summary>
		private void SetUIVisibility(bool bIsVisible)
		{
			if (m_refPARTYoutubePlayer != null)
			{
				m_refPARTYoutubePlayer.IsUIVisible = bIsVisible;
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of the youtube player.</para>
		/// </summary>
		protected void OnEnded(object sender, EventArgs e)
		{
			if (TypedInterface != null)
			{
				// A looping video reports a loop plus a rewind instead of an end, since playback
				// restarts.
				if (TypedInterface.PlayLoop)
				{
					TypedInterface.RaiseLooped();
					TypedInterface.RaiseRewound();
				}
				else
				{
					TypedInterface.RaiseEnded();
				}
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of the youtube player.</para>
		/// </summary>
		protected void OnPlaying(object sender, RoutedEventArgs e)
		{
			if (TypedInterface != null)
			{
				TypedInterface.RaisePlaying();
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of the youtube player.</para>
		/// </summary>
		protected void OnPaused(object sender, RoutedEventArgs e)
		{
			if (TypedInterface != null)
			{
				TypedInterface.RaisePaused();
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of the youtube player.</para>
		/// </summary>
		protected void OnRewound(object sender, RoutedEventArgs e)
		{
			if (TypedInterface != null)
			{
				TypedInterface.RaiseRewound();
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of the youtube player.</para>
		/// </summary>
		protected void OnTimelineMoved(object sender, RoutedEventArgs e)
		{
			if (TypedInterface != null)
			{
				TypedInterface.RaiseTimelineMoved();
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of the player.</para>
		/// </summary>
		private void HandleMouseDown(object sender, MouseButtonEventArgs args)
		{
			MultitouchGestureManager.ProcessTouchDown(this, args.Device);
		}

		/// <summary>
		/// <para>Handles PropertyChange event of the player.</para>
		/// </summary>
		private void HandleMouseMove(object sender, MouseEventArgs args)
		{
			// Moves without a pressed left or right button are hover and are not passed to
			// gestures.
			if (args.LeftButton == MouseButtonState.Pressed ||
				args.RightButton == MouseButtonState.Pressed)
			{
				MultitouchGestureManager.ProcessTouchMove(this, args.Device);
			}
		}

		/// <summary>
		/// <para>Handles PropertyChange event of the player.</para>
		/// </summary>
		private void HandleMouseUp(object sender, MouseButtonEventArgs args)
		{
			MultitouchGestureManager.ProcessTouchUp(this, args.Device);
		}

		/// <summary>
		/// <para>Handles PropertyChange event of the player.</para>
		/// </summary>
		private void HandleTouchDown(object sender, TouchEventArgs args)
		{
			MultitouchGestureManager.ProcessTouchDown(this, args.Device);
		}

		/// <summary>
		/// <para>Handles PropertyChange event of the player.</para>
		/// </summary>
		private void HandleTouchMove(object sender, TouchEventArgs args)
		{
			MultitouchGestureManager.ProcessTouchMove(this, args.Device);
		}

		/// <summary>
		/// <para>Handles PropertyChange event of the player.</para>
		/// </summary>
		private void HandleTouchUp(object sender, TouchEventArgs args)
		{
			MultitouchGestureManager.ProcessTouchUp(this, args.Device);
		}

		#region members

		private IFWYoutubeControl m_refPARTYoutubePlayer = null;
		private IFWStratoFeedback m_refPARTManipulationFeedback = null;
		#endregion
	}
}
