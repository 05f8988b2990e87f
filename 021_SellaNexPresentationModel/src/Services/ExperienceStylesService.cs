/*
 * Keeps an in-memory list of ExperienceStyleModel objects, plus a static catalog of the properties
 * that a style can set. LoadStyles(string) builds styles from .dax files on disk.
 * LoadStyles(PresentationModel) then matches the presentation's "style" resources against that
 * list by name. A matching resource is attached to the existing style; an unmatched resource that
 * has templates becomes a new style. Loading a directory first therefore lets presentation
 * resources reuse disk styles instead of creating new ones. Lookups work by name, by associated
 * resource or through a visual's templates, and Dispose disposes every held style and empties the
 * list.
 */
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Style;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SellaNex.SystemCore;
using System.Reflection;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Presentation.Model.Services
{
    public class ExperienceStylesService : IExperienceStylesService
	{
        #region Properties
        /// <summary>
        /// Handed to each ExperienceStyleModel built here at construction time, so assigning a new
        /// locator later does not reach styles already created.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }
        #endregion

        #region Constants
        /// <summary>
        /// GetDefaultStyle looks this value up as a style Name with an exact, case-sensitive
        /// comparison, so the default exists only if a loaded style carries exactly this name.
        /// </summary>
        public const string TELVEFEN_DEFAULT_STYLE_DIR = "TelveFen White Style";
        #endregion

        #region Constructors
        /// <summary>
        /// Runs once, before the first use of the type, and fills the catalog shared by every
        /// instance. Display entries use PartEnumType.Container and all others use Visual. The
        /// third argument marks icon properties; where it is omitted it defaults to false, so
        /// "DisplayButtonsFillColor" is not an icon.
        /// </summary>
        static ExperienceStylesService()
        {
            // The order of this list is the order every Get*Properties method returns, because
            // Where and ToList keep source order.
            _stylableProperties = new List<StylableProperty>
            {
                //IDisplay
                new StylableProperty( "DisplayButtonsFillColor", PartEnumType.Container ) { StylablePropertyType = StylablePropertyType.Display },
                new StylableProperty( "DisplayButtonsOutlineColor",  PartEnumType.Container ) { StylablePropertyType = StylablePropertyType.Display },
                new StylableProperty( "DisplayButtonsPressedColor",  PartEnumType.Container ) { StylablePropertyType = StylablePropertyType.Display },
                new StylableProperty( "DisplayButtonsCheckedColor",  PartEnumType.Container ) { StylablePropertyType = StylablePropertyType.Display },
                new StylableProperty( "DisplayButtonsRadius",  PartEnumType.Container, false ) { StylablePropertyType = StylablePropertyType.Display },
                new StylableProperty( "DisplayButtonsFlat",   PartEnumType.Container, false) { StylablePropertyType = StylablePropertyType.Display },
                new StylableProperty( "DisplayButtonsShadow",  PartEnumType.Container, false ) { StylablePropertyType = StylablePropertyType.Display },
                new StylableProperty( "CloseButtonIcon", PartEnumType.Container, true ) { StylablePropertyType = StylablePropertyType.Display },
                new StylableProperty( "MinimizeButtonIcon", PartEnumType.Container, true ) { StylablePropertyType = StylablePropertyType.Display },
                new StylableProperty( "MaximizeButtonIcon", PartEnumType.Container, true ) { StylablePropertyType = StylablePropertyType.Display },
                new StylableProperty( "UnmaximizeButtonIcon", PartEnumType.Container, true ) { StylablePropertyType = StylablePropertyType.Display },
                new StylableProperty( "PinButtonIcon", PartEnumType.Container, true ) { StylablePropertyType = StylablePropertyType.Display },
                new StylableProperty( "UnpinButtonIcon", PartEnumType.Container, true ) { StylablePropertyType = StylablePropertyType.Display },
                
                //IDrawingTool
                new StylableProperty( "ToolButtonsFillColor", PartEnumType.Visual, false) { StylablePropertyType = StylablePropertyType.Tool },
                new StylableProperty( "ToolButtonsOutlineColor", PartEnumType.Visual, false ) { StylablePropertyType = StylablePropertyType.Tool },
                new StylableProperty( "ToolButtonsPressedColor", PartEnumType.Visual, false ) { StylablePropertyType = StylablePropertyType.Tool },
                new StylableProperty( "ToolButtonsActivatedColor", PartEnumType.Visual, false ) { StylablePropertyType = StylablePropertyType.Tool },
                new StylableProperty( "ToolButtonsRadius", PartEnumType.Visual, false ) { StylablePropertyType = StylablePropertyType.Tool },
                new StylableProperty( "ToolButtonsFlat", PartEnumType.Visual, false ) { StylablePropertyType = StylablePropertyType.Tool },
                new StylableProperty( "ToolButtonsShadow", PartEnumType.Visual, false ) { StylablePropertyType = StylablePropertyType.Tool },
                new StylableProperty( "DrawingToolsIcon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Tool },
                new StylableProperty( "DrawingToolsIconActivated", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Tool },
                new StylableProperty( "AnnotationPenIcon", PartEnumType.Visual, true) { StylablePropertyType = StylablePropertyType.DrawingTool },
                new StylableProperty( "AnnotationPenIconSelected", PartEnumType.Visual, true) { StylablePropertyType = StylablePropertyType.DrawingTool },
                new StylableProperty( "AnnotationHighlighterIcon", PartEnumType.Visual, true) { StylablePropertyType = StylablePropertyType.DrawingTool },
                new StylableProperty( "AnnotationHighlighterIconSelected", PartEnumType.Visual, true) { StylablePropertyType = StylablePropertyType.DrawingTool },
                new StylableProperty( "AnnotationBrushLightIcon", PartEnumType.Visual, true) { StylablePropertyType = StylablePropertyType.DrawingTool },
                new StylableProperty( "AnnotationBrushLightIconSelected", PartEnumType.Visual, true) { StylablePropertyType = StylablePropertyType.DrawingTool },
                new StylableProperty( "AnnotationBrushLargeIcon", PartEnumType.Visual, true) { StylablePropertyType = StylablePropertyType.DrawingTool },
                new StylableProperty( "AnnotationBrushLargeIconSelected", PartEnumType.Visual, true) { StylablePropertyType = StylablePropertyType.DrawingTool },
                new StylableProperty( "AnnotationEraserIcon", PartEnumType.Visual, true) { StylablePropertyType = StylablePropertyType.DrawingTool },
                new StylableProperty( "AnnotationEraserIconSelected", PartEnumType.Visual, true) { StylablePropertyType = StylablePropertyType.DrawingTool },
                new StylableProperty( "AnnotationWipeIcon", PartEnumType.Visual, true) { StylablePropertyType = StylablePropertyType.DrawingTool },
                new StylableProperty( "AnnotationTakeSnapshotIcon", PartEnumType.Visual, true) { StylablePropertyType = StylablePropertyType.DrawingTool },
                new StylableProperty( "ExportButtonIcon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Tool },
                new StylableProperty( "ExportButtonIconSelected", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Tool },

                //IControl
                new StylableProperty( "ControlsFillColor", PartEnumType.Visual, false ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "ControlsOutlineColor", PartEnumType.Visual, false ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "TrackingBarFontColor", PartEnumType.Visual, false ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "ControlsRadius", PartEnumType.Visual, false ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "ControlsFlat", PartEnumType.Visual, false ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "ControlsShadow", PartEnumType.Visual, false ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "RewindButtonIcon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "PlayButtonIcon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "PauseButtonIcon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "MuteIcon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "VolumeLevel1Icon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "VolumeLevel2Icon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "VolumeLevel3Icon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "NavigationIcon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "ResetButtonIcon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "RefreshButtonIcon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "StopLoadingButtonIcon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Control },
                new StylableProperty( "KeyboardButtonIcon", PartEnumType.Visual, true ) { StylablePropertyType = StylablePropertyType.Control }
            };
        }
        #endregion

        #region IExperienceStylesService
        /// <summary>
        /// Derives the path from the entry assembly's folder: an entry assembly in folder D gives
        /// D\Resources\Styles. Returns null when there is no managed entry assembly, for example
        /// under an unmanaged host. The folder's existence is not checked here; LoadStyles(string)
        /// simply returns when it is absent.
        /// </summary>
        public string GetDefaultStylesDirectory()
        {
            Assembly refEntryAssembly = Assembly.GetEntryAssembly();
            if (refEntryAssembly != null)
            {
                string strEntryAssemblyPath = Path.GetDirectoryName( Assembly.GetEntryAssembly().Location );
                return Path.Combine(strEntryAssemblyPath, "Resources", "Styles");
            }
            return null;
        }

        public void LoadStyles(string directoryPath)
        {
            // A null or missing path makes Directory.Exists false, so the call adds no styles and
            // raises no error.
            if (!Directory.Exists(directoryPath))
                return;

            // Searches subfolders too. Nothing here checks for styles already loaded from the same
            // file, so loading the same directory twice adds each file's style again.
            var dirStyleFiles = Directory.GetFiles(directoryPath, "*.dax", SearchOption.AllDirectories);
            foreach (var strFileName in dirStyleFiles)
            {
                // Both the file path and the root directory are passed to the style model.
                var refStyle = new ExperienceStyleModel(ServicesLocator, strFileName, directoryPath);
                m_refStyles.Add(refStyle);
            }
        }

        /// <summary>
        /// Returns without change when the presentation or its Resources is null. Only resources
        /// whose Type is exactly "style" are considered.
        /// </summary>
        public void LoadStyles(PresentationModel presentation)
        {
            if (presentation == null)
                return;

            if (presentation.Resources == null)
                return;

            var lstStyleResources = presentation.Resources.Where(model => model.Type == "style").ToList();

            foreach (var styleResource in lstStyleResources)
            {
                // The match is case-insensitive under the current culture, so a resource value
                // "telvefen white style" attaches to a loaded style named "TelveFen White Style".
                // Styles with a null or empty name never match. The first match in list order
                // wins.
                var refStyle = m_refStyles.FirstOrDefault(style => !string.IsNullOrEmpty(style.Name) && style.Name.Equals(styleResource.DefaultValue.Data.ToString(), StringComparison.CurrentCultureIgnoreCase));
                if (refStyle != null)
                {
                    refStyle.AssociateToResource( styleResource, false );
                }
                else
                {
                    // Check if resource is style (has templates)
                    if ( styleResource.Templates != null )
                    {
                        var refSytleModel = new ExperienceStyleModel(ServicesLocator, styleResource);
                        m_refStyles.Add(refSytleModel);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list, so callers can add or remove entries without touching the service's
        /// list; the style objects themselves are shared.
        /// </summary>
        public List<ExperienceStyleModel> GetStyles()
        {
            return m_refStyles.ToList();
        }

        /// <summary>
        /// Uses an exact, case-sensitive == comparison, unlike the case-insensitive match in
        /// LoadStyles(PresentationModel). Returns null when no style matches and the first style
        /// when several share a name.
        /// </summary>
        public ExperienceStyleModel GetStyle(string styleName)
        {
            return m_refStyles.FirstOrDefault(style => style.Name == styleName);
        }

        public ExperienceStyleModel GetStyle(ResourceModel resourceModel)
        {
            if (resourceModel == null)
                return null;

            // Finds the style whose AssociatedResource equals the given resource; null if none is
            // associated.
            return m_refStyles.FirstOrDefault(style => style.AssociatedResource == resourceModel);
        }

        /// <summary>
        /// Null when no style with that exact name has been loaded or created.
        /// </summary>
        public ExperienceStyleModel GetDefaultStyle()
        {
            return GetStyle(TELVEFEN_DEFAULT_STYLE_DIR);
        }

        /// <summary>
        /// Follows one chain only. The visual's Templates must be a ResourcePropertyValueModel, its
        /// Resource non-null, and that resource's DefaultValue a ValuePropertyValueModel. That
        /// value's ExplicitValue is then used as the style name for the exact-name lookup. Any
        /// other shape returns null.
        /// </summary>
        public ExperienceStyleModel GetCurrentStyle(VisualModel refModel)
        {
	        if (refModel != null && (refModel.Templates is ResourcePropertyValueModel))
	        {
		        ResourcePropertyValueModel refRVModel = refModel.Templates as ResourcePropertyValueModel;
		        ResourceModel refResource = refRVModel.Resource;
		        if (refResource != null && refResource.DefaultValue is ValuePropertyValueModel)
		        {
			        ValuePropertyValueModel refDefaultValue = refResource.DefaultValue as ValuePropertyValueModel;
			        return GetStyle(refDefaultValue.ExplicitValue);
		        }
	        }
	        return null;
        }

        /// <summary>
        /// Owned by the service: shared by the loading, lookup and CreateStyle methods, and emptied
        /// by Dispose after each entry is disposed.
        /// </summary>
        protected List<ExperienceStyleModel> m_refStyles = new List<ExperienceStyleModel>();

        public List<StylableProperty> GetStylableProperties()
        {
            // Returns a copy, so callers cannot change the shared static catalog through it.
            return _stylableProperties.ToList();
        }

        public List<StylableProperty> GetStylablePropertiesForType(StylablePropertyType type)
        {
            // Exact category match: Tool returns the ToolButtons, DrawingToolsIcon and
            // ExportButton entries, but not the Annotation icons, which are DrawingTool.
            return _stylableProperties.Where(property => property.StylablePropertyType == type).ToList();
        }

        public List<StylableProperty> GetStylablePropertiesForTypes(List<StylablePropertyType> types)
        {
            // A null or empty filter yields an empty list rather than the whole catalog.
            if ( types == null || !types.Any())
            {
                return new List<StylableProperty>(); //We don't want all properties when no types in parameter.
            }
            
            // Returns entries whose category appears anywhere in the filter, in catalog order.
            return _stylableProperties.Where(property => types.Contains(property.StylablePropertyType)).ToList();
        }

        public List<StylableProperty> GetStylableIconProperties()
        {
            // Selects the entries built with the icon flag set to true, whatever their category.
            return _stylableProperties.Where(property => property.IsIconProperty).ToList();
        }
        
        /// <summary>
        /// The reference is readonly but the list is mutable; it is only handed out as copies.
        /// </summary>
        protected static readonly List<StylableProperty> _stylableProperties;

        /// <summary>
        /// Returns the style already associated with this resource if there is one. Otherwise it
        /// builds a new style from the resource and registers it, so repeated calls with the same
        /// resource give the same instance.
        /// </summary>
        public ExperienceStyleModel CreateStyle( ResourceModel baseModel )
        {
            ExperienceStyleModel style = GetStyle( baseModel );
            if ( style != null )
                return style;
            
            style = new ExperienceStyleModel( ServicesLocator, baseModel );
            m_refStyles.Add(style);
            return style;
        }

        public void Dispose()
        {
            // foreach casts each held style to IFWDisposableObject before disposing it.
            foreach (IFWDisposableObject style in m_refStyles)
            {
                style.Dispose();
            }
            // Clearing the list after disposal means later lookups return null until styles are
            // loaded again.
            m_refStyles.Clear();
        }

        #endregion

	}
}
