/*
 * Extends the title-and-tools behaviour for a space with two more properties, background type and
 * show drawing tools. Base Initialize runs first and wires the title and tool-button editors; this
 * class then wires and applies its own properties, so its drawing-tools pass runs last and sets
 * the final visibility of the tools platform-styling editor. A change to the tools styling flag
 * reruns both the base tool-button update and the drawing-tools update. Clear runs base.Clear
 * before detaching its own handlers.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Services;

namespace SellaNex.Composer.Common.Impactors
{
	public class SpacePropertiesViewImpactor : TitleAndToolsPropertiesViewImpactor
	{
		#region Properties
		public DesignPropertyVM ShowDrawingToolsProperty { get; set; }
		public DesignPropertyVM BackgroundTypeProperty { get; set; }
		#endregion Properties

		#region Implementation of TitleAndToolsPropertiesViewImpactor
		/// <summary>
		/// base.Initialize sets Composite and PropertiesView and must run before the lookups below.
		/// </summary>
		public override void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
		{
			base.Initialize(refComposite, refPropertiesView);

			#region Properties

			// Background Type is BackgroundType 
			BackgroundTypeProperty = Composite.GetProperty("Background");
			if (BackgroundTypeProperty != null)
			{
				BackgroundTypeProperty.ValueChanged += OnBackgroundTypeValueChanged;

				// Update BackgroundType dependencies
				UpdateBackground();
			}
			#endregion Properties

			#region Tools
			// Show Drawing Tools is ShowDrawingTools
			ShowDrawingToolsProperty = Composite.GetProperty("Visual", "Show drawing tools");
			if (ShowDrawingToolsProperty != null)
			{
				ShowDrawingToolsProperty.ValueChanged += OnShowDrawingToolsValueChanged;

				// Update UseExperienceStyle dependencies
				UpdateDrawingToolsDependencies();
			}
			#endregion Tools
		}
		public override void Clear()
		{
			base.Clear();

			#region Properties
			// Background Type is BackgroundType 
			if (BackgroundTypeProperty != null)
			{
				BackgroundTypeProperty.ValueChanged -= OnBackgroundTypeValueChanged;
				BackgroundTypeProperty = null;
			}
		#endregion Properties

			#region Tools

			// Show Drawing Tools is ShowDrawingTools
			if (ShowDrawingToolsProperty != null)
			{
				ShowDrawingToolsProperty.ValueChanged -= OnShowDrawingToolsValueChanged;
				ShowDrawingToolsProperty = null;
			}
			#endregion Tools
		}
		#endregion Implementation of TitleAndToolsPropertiesViewImpactor

		#region EventHandlers
		/// <summary>
		/// Both handlers here ignore a change to a null value.
		/// </summary>
		protected void OnShowDrawingToolsValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			if (args.NewValue != null)
				UpdateDrawingToolsDependencies();
		}
		protected void OnBackgroundTypeValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			if (args.NewValue != null)
				UpdateBackground();
		}

		/// <summary>
		/// Reruns the drawing-tools pass after the base tool-button pass, because the two
		/// drawing-tools icon editors also depend on the tools platform-styling flag.
		/// </summary>
		protected override void OnUseExperienceStyleValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{            
            base.OnUseExperienceStyleValueChanged(sender, args);
            UpdateDrawingToolsDependencies();
		}
        #endregion EventHandlers

        #region Misc
        /// <summary>
        /// Hiding drawing tools hides the colour, stroke, location and size editors and the tools
        /// platform-styling editor. It also passes false to UpdateToolButtonsStyleDependencies, so
        /// every tool-button style editor is hidden too. The two icon editors need both conditions:
        /// for example, drawing tools shown with platform styling on keeps them hidden.
        /// </summary>
        protected void UpdateDrawingToolsDependencies()
		{
			if (ShowDrawingToolsProperty != null)
			{
				bool bShowDrawingTools = (bool)ShowDrawingToolsProperty.CurrentValue;

				#region Tools

				// Available Color
				var availableColorsEditor = PropertiesView.GetPropertyEditor("AvailableColors");
				if (availableColorsEditor != null)
					availableColorsEditor.IsVisible = bShowDrawingTools;

				// Available Stroke
				var availableStrokesEditor = PropertiesView.GetPropertyEditor("AvailableStrokes");
				if (availableStrokesEditor != null)
					availableStrokesEditor.IsVisible = bShowDrawingTools;

				// Use CFL's platform styling is UseExperienceStyle
				var uesEditor = PropertiesView.GetPropertyEditor("UseExperienceStyle" + StylablePropertyType.Tool);
				// When found, the tool-button pass is recomputed with drawing tools as the gate,
				// replacing what the sharing-button pass set.
				if (uesEditor != null)
				{
					uesEditor.IsVisible = bShowDrawingTools;

					// Also update UESFT dependencies
					UpdateToolButtonsStyleDependencies(bShowDrawingTools);
				}

				// DrawingTool Location X
				var dtLocationXEditor = PropertiesView.GetPropertyEditor("DrawingToolLocationX");
				if (dtLocationXEditor != null)
					dtLocationXEditor.IsVisible = bShowDrawingTools;

				// DrawingTool Location Y
				var dtLocationYEditor = PropertiesView.GetPropertyEditor("DrawingToolLocationY");
				if (dtLocationYEditor != null)
					dtLocationYEditor.IsVisible = bShowDrawingTools;

				// DrawingTool Icon Width
				var dtIconWidthEditor = PropertiesView.GetPropertyEditor("DrawingToolIconWidth");
				if (dtIconWidthEditor != null)
					dtIconWidthEditor.IsVisible = bShowDrawingTools;

				// DrawingTool Icon Height
				var dtIconHeightEditor = PropertiesView.GetPropertyEditor("DrawingToolIconHeight");
				if (dtIconHeightEditor != null)
					dtIconHeightEditor.IsVisible = bShowDrawingTools;


				// Read only if the base class found the property; otherwise the two icon editors
				// are not touched.
				if (UseExperienceStyleForToolsProperty != null)
				{
					// Use CFL's platform styling is UseExperienceStyle
					bool bUseExperienceStyle = ((bool)UseExperienceStyleForToolsProperty.CurrentValue);
                    bool bUseCPS = bUseExperienceStyle ? false : bShowDrawingTools;

                    // DrawingTool Icon
                    var dtIconEditor = PropertiesView.GetPropertyEditor("DrawingToolsIcon");
					if (dtIconEditor != null)
						dtIconEditor.IsVisible = bUseCPS;

					// DrawingTool Icon Activated
					var dtIconActivatedEditor = PropertiesView.GetPropertyEditor("DrawingToolsIconActivated");
					if (dtIconActivatedEditor != null)
						dtIconActivatedEditor.IsVisible = bUseCPS;
				}
				#endregion Tools
			}
		}
		/// <summary>
		/// Visibility follows the text of the explicit value. Color hides the image, video and
		/// effects editors; Image shows image and effects and hides video; Video shows video and
		/// effects and hides image. Any other text, or a value that is not a
		/// DesignExplicityValueVM, leaves all three as they were.
		/// </summary>
		protected void UpdateBackground()
		{
			if (BackgroundTypeProperty != null && BackgroundTypeProperty.Value is DesignExplicityValueVM)
			{
				string strBkgType = (BackgroundTypeProperty.Value as DesignExplicityValueVM).ExplicitValue.ToString();

				// Background Image
				var bkgImageEditor = PropertiesView.GetPropertyEditor("Image");
				// Background Video
				var bkgVideoEditor = PropertiesView.GetPropertyEditor("Video");
				// Background Effects
				var bkgEffectsEditor = PropertiesView.GetPropertyEditor("BackgroundEffects");


				if (strBkgType == "Color")
				{
					// Background Image
					if (bkgImageEditor != null)
						bkgImageEditor.IsVisible = false;

					// Background Video
					if (bkgVideoEditor != null)
						bkgVideoEditor.IsVisible = false;

					// Background Effects
					if (bkgEffectsEditor != null)
						bkgEffectsEditor.IsVisible = false;
				}
				else if (strBkgType == "Image")
				{
					// Background Image
					if (bkgImageEditor != null)
						bkgImageEditor.IsVisible = true;

					// Background Video
					if (bkgVideoEditor != null)
						bkgVideoEditor.IsVisible = false;

					// Background Effects
					if (bkgEffectsEditor != null)
						bkgEffectsEditor.IsVisible = true;
				}
				else if (strBkgType == "Video")
				{
					// Background Image
					if (bkgImageEditor != null)
						bkgImageEditor.IsVisible = false;

					// Background Video
					if (bkgVideoEditor != null)
						bkgVideoEditor.IsVisible = true;

					// Background Effects
					if (bkgEffectsEditor != null)
						bkgEffectsEditor.IsVisible = true;
				}
            }
		}
        #endregion Misc
    }
}
