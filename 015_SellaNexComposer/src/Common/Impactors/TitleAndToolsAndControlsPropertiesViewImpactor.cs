/*
 * Adds control-related editor visibility to the title-and-tools behaviour, with rules like
 * ControlsPropertiesViewImpactor's but without allow interaction and with fewer tracking-bar
 * icons. Base Initialize runs first; then show controls and the controls platform-styling flag are
 * looked up, subscribed and applied. Clear detaches them after base.Clear. Show controls decides
 * whether the controls platform-styling editor appears, and the two flags together decide the
 * style and icon editors.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Services;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Impactors
{
	public class TitleAndToolsAndControlsPropertiesViewImpactor : TitleAndToolsPropertiesViewImpactor
	{
		#region Properties
		public DesignPropertyVM ShowControlsProperty { get; set; }
		public DesignPropertyVM UseExperienceStyleForControlsProperty { get; set; }
		#endregion Properties

		#region Implementation of TitlePropertiesViewImpactor
		public override void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
		{
			// base.Initialize must run first because it sets PropertiesView, which every update
			// here reads.
			base.Initialize(refComposite, refPropertiesView);
			#region Controls_General

			// Show Controls is ShowControls
			ShowControlsProperty = Composite.GetProperty("Visual", "Show controls");
			// While UseExperienceStyleForControlsProperty is still null, as on a first Initialize,
			// the nested style pass does nothing; the pass after the lookup below applies it with
			// bShowProperties true.
			if (ShowControlsProperty != null)
			{
				ShowControlsProperty.ValueChanged += OnShowControlsValueChanged;

				// Update UseExperienceStyle dependencies
				UpdateUseExperienceStyleForControlsEditor();
			}

			// Use CFL's platform styling is UseExperienceStyle
			UseExperienceStyleForControlsProperty = Composite.GetPropertyForBindingPath("UseExperienceStyle" + StylablePropertyType.Control, "TATACPEI_I");
			// The key passed to the lookup is released through RemoveReference right after the
			// initial style pass; the subscription stays until Clear.
			if (UseExperienceStyleForControlsProperty != null)
			{
				UseExperienceStyleForControlsProperty.ValueChanged += OnUseExperienceStyleValueChanged;

				// Update to default value
				UpdateControlsStyleDependencies();

				UseExperienceStyleForControlsProperty.RemoveReference("TATACPEI_I");
			}
			#endregion Controls_General
		}
		/// <summary>
		/// Detaching both handlers stops later value changes from running updates against the null
		/// PropertiesView left by base.Clear.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			#region Controls
			// Show Controls is ShowControls
			if (ShowControlsProperty != null)
			{
				ShowControlsProperty.ValueChanged -= OnShowControlsValueChanged;
				ShowControlsProperty = null;
			}

			// Use CFL's platform styling is UseExperienceStyle
			if (UseExperienceStyleForControlsProperty != null)
			{
				UseExperienceStyleForControlsProperty.ValueChanged -= OnUseExperienceStyleValueChanged;
				UseExperienceStyleForControlsProperty = null;
			}
			#endregion Controls
		}
		#endregion Implementation of TitlePropertiesViewImpactor

		#region EventHandlers
		/// <summary>
		/// Reapplies on every change, including a change to null, since the update reads
		/// CurrentValue rather than the event's value.
		/// </summary>
		protected virtual void OnShowControlsValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			UpdateUseExperienceStyleForControlsEditor();
		}
		/// <summary>
		/// This private handler is the one Initialize here subscribes to the controls styling flag;
		/// the tools flag keeps the base class's handler.
		/// </summary>
		private void OnUseExperienceStyleValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			UpdateControlsStyleDependencies();
		}
		#endregion EventHandlers

		#region Misc
		/// <summary>
		/// If the editor or its Editor is missing, the style editors are not recomputed from here.
		/// </summary>
		protected void UpdateUseExperienceStyleForControlsEditor()
		{
			if (ShowControlsProperty != null)
			{
				bool bShow = (bool)ShowControlsProperty.CurrentValue;

				// Use CFL's platform styling is UseExperienceStyle
				var uesEditor = PropertiesView.GetPropertyEditor("UseExperienceStyle" + StylablePropertyType.Control);
				if (uesEditor != null && uesEditor.Editor != null)
				{
					uesEditor.IsVisible = bShow;

					UpdateControlsStyleDependencies(bShow);
				}
			}
		}
		/// <summary>
		/// bUseCPS is true only when platform styling is off and bShowProperties is true; for
		/// example, styling off with show controls false hides every editor below.
		/// </summary>
		protected virtual void UpdateControlsStyleDependencies(bool bShowProperties = true)
		{
			if (UseExperienceStyleForControlsProperty != null)
			{
				// Use CFL's platform styling is UseExperienceStyle
				bool bUseExperienceStyle = ((bool)UseExperienceStyleForControlsProperty.CurrentValue);
                bool bUseCPS = bUseExperienceStyle ? false : bShowProperties;

				#region _ControlsStyle

				#region Controls_Style

                // Flat appearance
                var ctrlsFlatEditor = PropertiesView.GetPropertyEditor("ControlsFlat");
                // The five style editors are set whenever found, while the icon editors below also
                // need a non-null Editor.
                if (ctrlsFlatEditor != null)
                {
                    ctrlsFlatEditor.IsVisible = bUseCPS;
                }

				// Shadow
				var ctrlsShadowEditor = PropertiesView.GetPropertyEditor("ControlsShadow");
				if (ctrlsShadowEditor != null)
				{
					ctrlsShadowEditor.IsVisible = bUseCPS;
				}

				// Radius
				var ctrlsRadiusEditor = PropertiesView.GetPropertyEditor("ControlsRadius");
				if (ctrlsRadiusEditor != null)
				{
					ctrlsRadiusEditor.IsVisible = bUseCPS;
				}

                // Fill color
                var ctrlsFillColorEditor = PropertiesView.GetPropertyEditor("ControlsFillColor");
                if (ctrlsFillColorEditor != null)
                {
                    ctrlsFillColorEditor.IsVisible = bUseCPS;
                }

				// Outline color
				var ctrlsOutlineColorEditor = PropertiesView.GetPropertyEditor("ControlsOutlineColor");
				if (ctrlsOutlineColorEditor != null)
					ctrlsOutlineColorEditor.IsVisible = bUseCPS;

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
        #endregion Misc
    }
}
