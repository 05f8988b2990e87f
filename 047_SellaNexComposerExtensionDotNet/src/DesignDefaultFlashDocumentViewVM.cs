/*
 * Defines the property panel layout and the custom properties for a Flash document part view,
 * registered under "DefaultFlash". A static constructor builds one structure with an Appearance
 * category and a Behavior category, both using the Flash sub-category id, and
 * GetStructureDefinition returns that shared instance. DeclareCustomProperties adds an
 * experience-style property of Flash type to whatever the base declares. GetEditionImpactor
 * supplies a title, tools and controls impactor. The CefSharp Flash view derives from this class
 * and overrides nothing, so it inherits this structure, property list and impactor unchanged.
 */
#region Using directives
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Services;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.Common.Impactors;
using SellaNex.Composer.Services;
using SellaNex.Composer.Extension.DotNet.Triggers;
#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Implement the <see cref="DesignDefaultFlashDocumentViewVM"/> class.
    /// </summary>
    [DesignPartAssetViewDefinition(View = "DefaultFlash")]
    public class DesignDefaultFlashDocumentViewVM : DesignPartAssetViewDefinitionVM
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignDefaultFlashDocumentViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        public DesignDefaultFlashDocumentViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {

        }

        #endregion

        #region Properties

        #region Static

        /// <summary>
        /// Gets or sets the static structure definition.
        /// </summary>
        /// <value>The structure definition.</value>
        protected static PropertiesStructureDefinition s_refStructure;

        #endregion

        #endregion
        #region Fields

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Statics the constructor.
        /// </summary>
        static DesignDefaultFlashDocumentViewVM()
        {
            // The two categories share the same Flash sub-category id and title: render size and
            // transparency go under Appearance, while Autoplay and PlayLoop go under Behavior.
            // Each property takes its id from the Flash enum value and its name from the same
            // member's ToString, e.g. Flash.RenderWidth yields its numeric value and
            // "RenderWidth".
            CategoryStructureDefinition[] arrDefaultFlashViewCategoryStructureDefinitions = 
            {
                 new CategoryStructureDefinition
                (
                    PropertyPanelRational.POS_APPEARANCE,
                    PropertyPanelRational.TITLE_APPEARANCE, 
                    PropertyPanelRational.ICON_APPEARANCE,
                    new SubCategoryStructureDefinition(
                        (int)DesignDefaultFlashViewVM_Subcategory.Flash, 
                        PropertyPanelRational.TITLE_FLASH,             
                        new PropertyStructureDefinition((int)Flash.UseCustomRenderSize, Flash.UseCustomRenderSize.ToString()),
                        new PropertyStructureDefinition((int)Flash.RenderWidth, Flash.RenderWidth.ToString()),
                        new PropertyStructureDefinition((int)Flash.RenderHeight, Flash.RenderHeight.ToString()),
                        new PropertyStructureDefinition((int)Flash.IsTransparent, Flash.IsTransparent.ToString()))
                ),

                new CategoryStructureDefinition
                (
                    PropertyPanelRational.POS_BEHAVIOR,
                    PropertyPanelRational.TITLE_BEHAVIOR, 
                    PropertyPanelRational.ICON_BEHAVIOR,
                    new SubCategoryStructureDefinition((int)DesignDefaultFlashViewVM_Subcategory.Flash,
                                                       PropertyPanelRational.TITLE_FLASH,
                                                       new PropertyStructureDefinition((int)Flash.Autoplay, Flash.Autoplay.ToString()),
                                                       new PropertyStructureDefinition((int)Flash.PlayLoop, Flash.PlayLoop.ToString()))
                )
            };
            // The static constructor runs once for this type, so every instance shares this one
            // object, including instances of the CefSharp subclass, which uses the inherited
            // GetStructureDefinition.
            s_refStructure = new PropertiesStructureDefinition(arrDefaultFlashViewCategoryStructureDefinitions);
        }


        #region Behavior

        #region Trigger


        #endregion
        #endregion

        /// <summary>
        /// Gets the structure definition of the properties.
        /// </summary>
        /// <returns>Structure of properties definition</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the shared instance built by the static constructor; no copy is made.
            return s_refStructure;
        }

        /// <summary>
        /// Extends the base property list with one style property, so the result is the base
        /// entries followed by the experience-style entry.
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refComposite)
        {
            // The base list is extended in place rather than copied.
            List<DesignPropertyDefinitionVM> result = base.DeclareCustomProperties(refComposite);

            // The style property is built from the composite's services locator rather than from
            // this view's.
            result.Add(new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator, StylablePropertyType.Flash));

            return result;
        }

        /// <summary>
        /// Gets the properties edition impactor associated with the view.
        /// </summary>
        /// <returns>The Properties edition impactor.</returns>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // A fresh impactor is created on each call. This view uses the title, tools and
            // controls impactor rather than the basic-shapes impactor used by the ellipse and
            // rectangle views.
            return new TitleAndToolsAndControlsPropertiesViewImpactor();
        }

        #endregion

        #endregion
    }
}
