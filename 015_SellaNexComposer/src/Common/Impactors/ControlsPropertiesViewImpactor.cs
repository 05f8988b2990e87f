/*
 * Keeps the visibility of control-related editors in a properties view in step with three boolean
 * design properties of a composite: show controls, platform styling for controls, and allow
 * interaction. Initialize stores the composite and view, looks up each property, subscribes to its
 * ValueChanged and applies its current state at once. The handlers reapply the same updates on
 * later changes, and Clear detaches them. Show controls decides whether the platform-styling
 * editor appears, both together decide the style and tracking-bar icon editors, and allow
 * interaction swaps the feedback and thumbnails editors.
 */
using SellaNex.Composer.Common.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Services;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Impactors
{
	public class ControlsPropertiesViewImpactor : IPropertiesViewImpactor
	{
		#region Properties
		public DesignLocalCompositeVM Composite { get; set; }
		public PropertiesViewVM PropertiesView { get; set; }
		
		public DesignPropertyVM AllowInteractionProperty { get; set; }
		public DesignPropertyVM ShowControlsProperty { get; set; }
		public DesignPropertyVM UseExperienceStyleProperty { get; set; }
		#endregion Properties

		#region Implementation of IPropertiesViewImpactor
		/// <summary>
		/// Composite and PropertiesView are stored first because every lookup and update method
		/// below reads them.
		/// </summary>
		public virtual void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
		{
			Composite = refComposite;
			PropertiesView = refPropertiesView;


			#region Properties

			// Show Controls is ShowControls
			ShowControlsProperty = Composite.GetProperty("Visual", "Show controls");
			// While UseExperienceStyleProperty is still null, as on a first Initialize, the nested
			// style pass does nothing; the pass after the lookup below applies the styling flag
			// with bShowProperties at its default true.
			if (ShowControlsProperty != null)
			{
				ShowControlsProperty.ValueChanged += OnShowControlsValueChanged;
				
                // Update UseExperienceStyle dependencies
				UpdateUseExperienceStyleEditor();
			}

			// Use CFL's platform styling is UseExperienceStyle
			UseExperienceStyleProperty = Composite.GetPropertyForBindingPath("UseExperienceStyle" + StylablePropertyType.Control, "CPEI_I");
			// The key passed to the lookup is released through RemoveReference once the initial
			// update has run; the property and its ValueChanged subscription are kept until Clear.
			if (UseExperienceStyleProperty != null)
			{
				UseExperienceStyleProperty.ValueChanged += OnUseExperienceStyleValueChanged;

				// Update to default value
				UpdateControlsStyleDependencies();
				
                UseExperienceStyleProperty.RemoveReference("CPEI_I");
			}
			#endregion Properties

			#region Buttons
			// Allow Interaction With Item is AllowInteraction
			AllowInteractionProperty = Composite.GetProperty("Visual", "Allow interaction with item");
			if (AllowInteractionProperty != null)
			{
				AllowInteractionProperty.ValueChanged += OnAllowInteractionValueChanged;

				// Update iInteraction dependencies
				UpdateAllowInteractionDependencies();
			}
			#endregion Buttons
		}
		/// <summary>
		/// Each handler is detached here, so later value changes no longer run update methods that
		/// would read the now-null PropertiesView.
		/// </summary>
		public virtual void Clear()
		{
			Composite = null;
			PropertiesView = null;

			#region Controls
			// Show Controls is ShowControls
			if (ShowControlsProperty != null)
			{
				ShowControlsProperty.ValueChanged -= OnShowControlsValueChanged;
				ShowControlsProperty = null;
			}

			// Use CFL's platform styling is UseExperienceStyle
			if (UseExperienceStyleProperty != null)
			{
				UseExperienceStyleProperty.ValueChanged -= OnUseExperienceStyleValueChanged;
				UseExperienceStyleProperty = null;
			}
        #endregion Controls

        #region Buttons
			// Allow Interaction With Item is AllowInteraction
			if (AllowInteractionProperty != null)
			{
				AllowInteractionProperty.ValueChanged -= OnAllowInteractionValueChanged;
				AllowInteractionProperty = null;
			}
			#endregion Buttons
		}
		#endregion Implementation of IPropertiesViewImpactor

		#region Properties
		private void OnShowControlsValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			UpdateUseExperienceStyleEditor();
		}
		private void OnUseExperienceStyleValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			UpdateControlsStyleDependencies();
		}
        #endregion Properties
        #region Buttons
        /// <summary>
        /// A change to a null value is ignored and the two editors keep their visibility.
        /// </summary>
        private void OnAllowInteractionValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			if (args.NewValue != null)
				UpdateAllowInteractionDependencies();
		}

        #endregion Buttons

        #region Misc
        /// <summary>
        /// Shows or hides the controls platform-styling editor from the show-controls value, then
        /// passes that value on so hiding controls also hides every custom style editor. If the
        /// editor or its Editor is missing, neither step runs.
        /// </summary>
        protected void UpdateUseExperienceStyleEditor()
		{
			if (ShowControlsProperty != null)
			{
				// CurrentValue must hold a boxed bool; the unboxing cast throws otherwise.
				bool bShow = (bool)ShowControlsProperty.CurrentValue;

				// Use _CFL's platform styling is UseExperienceStyle
				var uesEditor = PropertiesView.GetPropertyEditor("UseExperienceStyle" + StylablePropertyType.Control);
				if (uesEditor != null && uesEditor.Editor != null)
				{
					uesEditor.IsVisible = bShow;

                    UpdateControlsStyleDependencies(bShow);
                }
			}
		}
        /// <summary>
        /// bShowProperties lets the caller hide all style editors at once; when true the editors
        /// simply follow the inverse of the platform-styling flag.
        /// </summary>
        protected virtual void UpdateControlsStyleDependencies(bool bShowProperties = true)
		{
			if (UseExperienceStyleProperty != null)
			{
				// Use CFL's platform styling is UseExperienceStyle
				bool bUseExperienceStyle = ((bool)UseExperienceStyleProperty.CurrentValue);
                // Styling on gives false whatever bShowProperties is; styling off with
                // bShowProperties true gives true; styling off with false gives false.
                bool bUseCPS = bUseExperienceStyle ? false : bShowProperties;

				#region _ControlsStyle

				#region Controls_Style

                // Flat appearance
                var ctrlsFlatEditor = PropertiesView.GetPropertyEditor("ControlsFlat");
                // Editors whose Editor is null are left untouched and keep their last visibility.
                if (ctrlsFlatEditor != null && ctrlsFlatEditor.Editor != null)
                {
                    ctrlsFlatEditor.IsVisible = bUseCPS;
                }

				// Shadow
				var ctrlsShadowEditor = PropertiesView.GetPropertyEditor("ControlsShadow");
				if (ctrlsShadowEditor != null && ctrlsShadowEditor.Editor != null)
				{
					ctrlsShadowEditor.IsVisible = bUseCPS;
				}

				// Radius
				var ctrlsRadiusEditor = PropertiesView.GetPropertyEditor("ControlsRadius");
				if (ctrlsRadiusEditor != null && ctrlsRadiusEditor.Editor != null)
				{
					ctrlsRadiusEditor.IsVisible = bUseCPS;
				}

                // Fill color
                var ctrlsFillColorEditor = PropertiesView.GetPropertyEditor("ControlsFillColor");
                if (ctrlsFillColorEditor != null && ctrlsFillColorEditor.Editor != null)
                {
                    ctrlsFillColorEditor.IsVisible = bUseCPS;
                }

				// Outline color
				var ctrlsOutlineColorEditor = PropertiesView.GetPropertyEditor("ControlsOutlineColor");
				if (ctrlsOutlineColorEditor != null && ctrlsOutlineColorEditor.Editor != null)
					ctrlsOutlineColorEditor.IsVisible = bUseCPS;

				// TrackingBar font color
				var tbFontColorEditor = PropertiesView.GetPropertyEditor("TrackingBarFontColor");
				// This one is set even when its Editor is null.
				if (tbFontColorEditor != null)
					tbFontColorEditor.IsVisible = bUseCPS;


				#endregion Controls_Style

				#region Controls_TrackingBar

				// Rewind Button Icon
				var rewindButtonIconEditor = PropertiesView.GetPropertyEditor("RewindButtonIcon");
				if (rewindButtonIconEditor != null && rewindButtonIconEditor.Editor != null)
				{
					rewindButtonIconEditor.IsVisible = bUseCPS;
				}

				// Play Button Icon
				var playButtonIconEditor = PropertiesView.GetPropertyEditor("PlayButtonIcon");
				if (playButtonIconEditor != null && playButtonIconEditor.Editor != null)
				{
					playButtonIconEditor.IsVisible = bUseCPS;
				}

				// Pause Button Icon
				var pauseButtonIconEditor = PropertiesView.GetPropertyEditor("PauseButtonIcon");
				if (pauseButtonIconEditor != null && pauseButtonIconEditor.Editor != null)
				{
					pauseButtonIconEditor.IsVisible = bUseCPS;
				}

				// Mute Icon
				var muteButtonIconEditor = PropertiesView.GetPropertyEditor("MuteIcon");
				if (muteButtonIconEditor != null && muteButtonIconEditor.Editor != null)
				{
					muteButtonIconEditor.IsVisible = bUseCPS;
				}

				// VolumeLevel1 Icon
				var volumeLevel1IconEditor = PropertiesView.GetPropertyEditor("VolumeLevel1Icon");
				if (volumeLevel1IconEditor != null && volumeLevel1IconEditor.Editor != null)
				{
					volumeLevel1IconEditor.IsVisible = bUseCPS;
				}

				// VolumeLevel2 Icon
				var volumeLevel2IconEditor = PropertiesView.GetPropertyEditor("VolumeLevel2Icon");
				if (volumeLevel2IconEditor != null && volumeLevel2IconEditor.Editor != null)
				{
					volumeLevel2IconEditor.IsVisible = bUseCPS;
				}

				// VolumeLevel3 Icon
				var volumeLevel3IconEditor = PropertiesView.GetPropertyEditor("VolumeLevel3Icon");
				if (volumeLevel3IconEditor != null && volumeLevel3IconEditor.Editor != null)
				{
					volumeLevel3IconEditor.IsVisible = bUseCPS;
				}

				// Keyboard Button Icon
				var kboardButtonIconEditor = PropertiesView.GetPropertyEditor("KeyboardButtonIcon");
				if (kboardButtonIconEditor != null && kboardButtonIconEditor.Editor != null)
				{
					kboardButtonIconEditor.IsVisible = bUseCPS;
				}


				// Refresh Button Icon
				var refreshButtonIconEditor = PropertiesView.GetPropertyEditor("RefreshButtonIcon");
				if (refreshButtonIconEditor != null && refreshButtonIconEditor.Editor != null)
				{
					refreshButtonIconEditor.IsVisible = bUseCPS;
				}


				// StopLoading Button Icon
				var stopLoadingButtonIconEditor = PropertiesView.GetPropertyEditor("StopLoadingButtonIcon");
				if (stopLoadingButtonIconEditor != null && stopLoadingButtonIconEditor.Editor != null)
				{
					stopLoadingButtonIconEditor.IsVisible = bUseCPS;
				}


				// Navigation Icon
				var navigationIconEditor = PropertiesView.GetPropertyEditor("NavigationIcon");
				if (navigationIconEditor != null && navigationIconEditor.Editor != null)
				{
					navigationIconEditor.IsVisible = bUseCPS;
				}


				// Reset Button Icon
				var resetButtonIconEditor = PropertiesView.GetPropertyEditor("ResetButtonIcon");
				if (resetButtonIconEditor != null && resetButtonIconEditor.Editor != null)
				{
					resetButtonIconEditor.IsVisible = bUseCPS;
				}


				#endregion Controls_TrackingBar

				#endregion _ControlsStyle
			}
		}

        /// <summary>
        /// Feedback and thumbnails editors are kept opposite: true shows ShowFeedback and hides
        /// DisplayThumbnails, false does the reverse. A missing editor is skipped without affecting
        /// the other.
        /// </summary>
        protected void UpdateAllowInteractionDependencies()
		{
			if (AllowInteractionProperty != null)
			{
				bool bAllowInteraction = (bool)AllowInteractionProperty.CurrentValue;

				if (bAllowInteraction)
				{
					// Show feedback
					var showFeedbackEditor = PropertiesView.GetPropertyEditor("ShowFeedback");
					if (showFeedbackEditor != null)
					{
						showFeedbackEditor.IsVisible = true;
					}
					

					// Display thumbnails
					var displayThumbnailsEditor = PropertiesView.GetPropertyEditor("DisplayThumbnails");
					if (displayThumbnailsEditor != null)
						displayThumbnailsEditor.IsVisible = false;
				}
				else
				{
					// Show feedback
					var showFeedbackEditor = PropertiesView.GetPropertyEditor("ShowFeedback");
					if (showFeedbackEditor != null)
						showFeedbackEditor.IsVisible = false;

					// Display thumbnails
					var displayThumbnailsEditor = PropertiesView.GetPropertyEditor("DisplayThumbnails");
					if (displayThumbnailsEditor != null)
						displayThumbnailsEditor.IsVisible = true;
				}
			}
		}
        #endregion Misc
    }
}
