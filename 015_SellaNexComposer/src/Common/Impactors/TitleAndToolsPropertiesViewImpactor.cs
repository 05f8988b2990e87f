/*
 * Adds tool-button editor visibility to the title behaviour, driven by the show-sharing-button
 * property and the tools platform-styling flag. After base.Initialize wires the title, both
 * properties are looked up, subscribed and applied, and Clear detaches them after base.Clear.
 * Sharing decides whether the tools platform-styling editor appears. The styling flag, the show
 * argument and sharing together decide which tool-button style and export icon editors appear.
 * SpacePropertiesViewImpactor overrides the styling handler and calls the style update with its
 * own gate.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Services;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Impactors
{
public class TitleAndToolsPropertiesViewImpactor : TitlePropertiesViewImpactor
	{
		#region Properties
		public DesignPropertyVM ShowToolSharingButtonProperty { get; set; }
		public DesignPropertyVM UseExperienceStyleForToolsProperty { get; set; }
		#endregion Properties

		#region Implementation of TitlePropertiesViewImpactor
		public override void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
		{
			// Runs first so Composite and PropertiesView are set before the lookups.
			base.Initialize(refComposite, refPropertiesView);

			#region Tools
			// Show Sharing Button is ShowSharingButton
			ShowToolSharingButtonProperty = Composite.GetProperty("Visual", "Show sharing button");
			// While UseExperienceStyleForToolsProperty is still null, as on a first Initialize,
			// the nested style pass does nothing; the pass after the lookup below applies it with
			// bShowProperties true.
			if (ShowToolSharingButtonProperty != null)
			{
				ShowToolSharingButtonProperty.ValueChanged += OnShowToolSharingButtonValueChanged;

				// Update UseExperienceStyle dependencies
				UpdateUseExperienceStyleForToolsEditor();
			}

			// Use CFL's platform styling is UseExperienceStyle
			UseExperienceStyleForToolsProperty = Composite.GetPropertyForBindingPath("UseExperienceStyle" + StylablePropertyType.Tool, "TATPEI_I");
			if (UseExperienceStyleForToolsProperty != null)
			{
				UseExperienceStyleForToolsProperty.ValueChanged += OnUseExperienceStyleValueChanged;

				// Update to default value
				UpdateToolButtonsStyleDependencies();

				// The key given to the lookup is released after the first style pass; the
				// ValueChanged subscription remains until Clear.
				UseExperienceStyleForToolsProperty.RemoveReference("TATPEI_I");
			}
			#endregion Tools
		}
		public override void Clear()
		{
			base.Clear();

			#region Tools
			// Show Sharing Button is ShowSharingButton
			if (ShowToolSharingButtonProperty != null)
			{
				ShowToolSharingButtonProperty.ValueChanged -= OnShowToolSharingButtonValueChanged;
				ShowToolSharingButtonProperty = null;
			}

			// Use CFL's platform styling is UseExperienceStyle
			if (UseExperienceStyleForToolsProperty != null)
			{
				UseExperienceStyleForToolsProperty.ValueChanged -= OnUseExperienceStyleValueChanged;
				UseExperienceStyleForToolsProperty = null;
			}
			#endregion Tools
		}
		#endregion Implementation of TitlePropertiesViewImpactor

		#region EventHandlers
		private void OnShowToolSharingButtonValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			UpdateUseExperienceStyleForToolsEditor();
		}
		/// <summary>
		/// SpacePropertiesViewImpactor overrides this to also refresh its drawing-tool editors on
		/// the same change.
		/// </summary>
		protected virtual void OnUseExperienceStyleValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			UpdateToolButtonsStyleDependencies();
		}
		#endregion EventHandlers

		#region Misc
		/// <summary>
		/// Shows the tools platform-styling editor only while the sharing button is shown, and
		/// passes that value on as the gate for the tool-button style editors. Nothing happens if
		/// the editor or its Editor is missing.
		/// </summary>
		protected virtual void UpdateUseExperienceStyleForToolsEditor()
		{
			if (ShowToolSharingButtonProperty != null)
			{
				bool bShow = (bool)ShowToolSharingButtonProperty.CurrentValue;

				#region Tools
				// Use CFL's platform styling is UseExperienceStyle
				var uesEditor = PropertiesView.GetPropertyEditor("UseExperienceStyle" + StylablePropertyType.Tool);
				if (uesEditor != null && uesEditor.Editor != null)
				{
					uesEditor.IsVisible = bShow;

					UpdateToolButtonsStyleDependencies(bShow);
				}
				#endregion Tools

			}
		}
		protected virtual void UpdateToolButtonsStyleDependencies(bool bShowProperties = true)
		{
			if (UseExperienceStyleForToolsProperty != null)
			{
				#region Tools
				// Use CFL's platform styling is UseExperienceStyle
				bool bUseExperienceStyle = ((bool)UseExperienceStyleForToolsProperty.CurrentValue);
                // Styling off with bShowProperties true gives true; styling on gives false
                // regardless.
                bool bUseCPS = bUseExperienceStyle ? false : bShowProperties;

                #region _ToolsButtonsStyle


                #region ToolsButtons_Style

				// Flat appearance
				var toolsButtonsFlatEditor = PropertiesView.GetPropertyEditor("ToolButtonsFlat");
				if (toolsButtonsFlatEditor != null)
				{
					toolsButtonsFlatEditor.IsVisible = bUseCPS;
				}

				// Shadow
				var toolsButtonsShadowEditor = PropertiesView.GetPropertyEditor("ToolButtonsShadow");
				if (toolsButtonsShadowEditor != null)
				{
					toolsButtonsShadowEditor.IsVisible = bUseCPS;
				}

				// Radius
				var toolsButtonsRadiusEditor = PropertiesView.GetPropertyEditor("ToolButtonsRadius");
				if (toolsButtonsRadiusEditor != null)
				{
					toolsButtonsRadiusEditor.IsVisible = bUseCPS;
				}

				// Fill color
				var toolsButtonsFillColorEditor = PropertiesView.GetPropertyEditor("ToolButtonsFillColor");
				if (toolsButtonsFillColorEditor != null)
				{
					toolsButtonsFillColorEditor.IsVisible = bUseCPS;
				}

				// Outline color
				var toolsButtonsOutlineColorEditor = PropertiesView.GetPropertyEditor("ToolButtonsOutlineColor");
				if (toolsButtonsOutlineColorEditor != null)
				{
					toolsButtonsOutlineColorEditor.IsVisible = bUseCPS;
				}

				// Pressed color
				var toolsButtonsPressedColorEditor = PropertiesView.GetPropertyEditor("ToolButtonsPressedColor");
				if (toolsButtonsPressedColorEditor != null)
				{
					toolsButtonsPressedColorEditor.IsVisible = bUseCPS;
				}

				// Activated color
				var toolsButtonsActivatedColorEditor = PropertiesView.GetPropertyEditor("ToolButtonsActivatedColor");
				if (toolsButtonsActivatedColorEditor != null)
				{
					toolsButtonsActivatedColorEditor.IsVisible = bUseCPS;
				}

				#endregion ToolsButtons_Style

				#region ToolsButtons_Sharing

				// Extra condition : if sharing button isn't active, we don't need to show those properties
				if (ShowToolSharingButtonProperty != null)
				{
					// Export icon editors also need the sharing button. With styling off, show
					// true and sharing false, the seven style editors above stay visible while
					// both export icons are hidden. If the sharing property was not found, the
					// export editors are left untouched.
					bUseCPS = ((bool)ShowToolSharingButtonProperty.CurrentValue) ? bUseCPS : false;

					// Export Icon
					var exportButtonIconEditor = PropertiesView.GetPropertyEditor("ExportButtonIcon");
					if (exportButtonIconEditor != null)
					{
						exportButtonIconEditor.IsVisible = bUseCPS;
					}

					// Export Icon Selected
					var exportButtonSelIconEditor = PropertiesView.GetPropertyEditor("ExportButtonIconSelected");
					if (exportButtonSelIconEditor != null)
					{
						exportButtonSelIconEditor.IsVisible = bUseCPS;
					}
				}
				#endregion ToolsButtons_Sharing
				#endregion _ToolsButtonsStyle
				#endregion Tools
			}
		}
        #endregion Misc
	}
}
