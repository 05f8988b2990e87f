/*
 * Gives the deep-zoom image view its properties-panel layout and edition impactor. The layout is
 * built once in the static constructor and returned unchanged by every GetStructureDefinition
 * call. Each GetEditionImpactor call creates a fresh DefaultDeepZoomViewEditionImpactor.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Binds this definition to the "DefaultDeepZoomImage" asset view.
    /// </summary>
    [DesignPartAssetViewDefinitionAttribute(View = "DefaultDeepZoomImage")]
    public class DesignDeepZoomViewVM : DesignPartAssetViewDefinitionVM
    {
        #region Attributes

        /// <summary>
        /// Shared across all instances and assigned only by the static constructor.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        #endregion Attributes

        #region Constructors

        static DesignDeepZoomViewVM()
        {
            // The deep-zoom subcategory title appears in both categories, each time at index 0
            // within its own category. Appearance holds "Zoom" and "ShowCurtainShadows". Behavior
            // holds "AllowZoom", "MinZoom" and "MaxZoom".
            CategoryStructureDefinition[] arrBehaviorCategory = new CategoryStructureDefinition[]
            {
                new CategoryStructureDefinition(PropertyPanelRational.POS_APPEARANCE,
                                                PropertyPanelRational.TITLE_APPEARANCE,
                                                PropertyPanelRational.ICON_APPEARANCE,
                  new SubCategoryStructureDefinition[] 
                  {
                      new SubCategoryStructureDefinition(0,
                                                        PropertyPanelRational.TITLE_DEEP_ZOOM_IMAGE, 
                          new PropertyStructureDefinition[] 
                          {
                              new PropertyStructureDefinition(1, "Zoom"), 
                              new PropertyStructureDefinition(2, "ShowCurtainShadows"), 
                          }
                        ),
                  }
                ),
                
                new CategoryStructureDefinition(PropertyPanelRational.POS_BEHAVIOR,
                                                PropertyPanelRational.TITLE_BEHAVIOR,
                                                PropertyPanelRational.ICON_BEHAVIOR,
                  new SubCategoryStructureDefinition[] 
                  {
                      new SubCategoryStructureDefinition(0,
                                                        PropertyPanelRational.TITLE_DEEP_ZOOM_IMAGE,
                          new PropertyStructureDefinition[] 
                          {
                              new PropertyStructureDefinition(0, "AllowZoom"), 
                              new PropertyStructureDefinition(2, "MinZoom"), 
                              new PropertyStructureDefinition(3, "MaxZoom"), 
                          }
                        ),
                  }
                ),
            };

            // Wraps the category array in the structure that GetStructureDefinition returns.
            s_refStructure = new PropertiesStructureDefinition(arrBehaviorCategory);
        }

        /// <summary>
        /// Adds no per-instance setup; everything specific to deep zoom is static or created on
        /// demand.
        /// </summary>
        public DesignDeepZoomViewVM(IIFWServicesLocator refServicesLocator)
           : base(refServicesLocator)
        { }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Returns the same object to every caller, so any change made through it is seen by all
        /// deep-zoom views.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// Creates a new impactor on each call instead of caching one.
        /// </summary>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new DefaultDeepZoomViewEditionImpactor();
        }

        #endregion Properties
    }
}
