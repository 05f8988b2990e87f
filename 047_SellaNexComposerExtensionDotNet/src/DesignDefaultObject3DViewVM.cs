/*
 * Declares the property layout, a custom property and a viewport action for the 3D model part
 * view, registered as "Default3DModel". A static constructor builds one structure with Appearance
 * and Behavior categories under the same 3D-model sub-category id, and GetStructureDefinition
 * returns it to all instances. DeclareCustomAction supplies a SetViewport action built from the
 * part's "SetViewport" method. DeclareIgnoredGeneratedActions adds that same name to the base's
 * ignored list, so the two strings have to match. DeclareCustomProperties appends an
 * experience-style property to the base list, and GetEditionImpactor supplies a 3D-specific
 * impactor.
 */
#region Using directives
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extension.DotNet.Actions;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Presentation.Model.Services;
using System.Collections.Generic;
#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Implement the DesignDefaultObject3DViewVM class
    /// </summary>
    [DesignPartAssetViewDefinition(View = "Default3DModel")]
    public class DesignDefaultObject3DViewVM : DesignPartAssetViewDefinitionVM
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignDefaultObject3DViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The service locator</param>
        public DesignDefaultObject3DViewVM(IIFWServicesLocator refServicesLocator)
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

        #region Methods

        #region Public

        /// <summary>
        /// Statics the constructor.
        /// </summary>
        static DesignDefaultObject3DViewVM()
        {
            // The Appearance category lists seven properties whose ids and names both come from
            // the same enum members, e.g. Zoom gives its integer value and "Zoom". The Behavior
            // category reuses the same sub-category id and title, but its four entries use literal
            // ids 4 to 7 paired with literal names, so each number and its name must be kept
            // matched by hand.
            CategoryStructureDefinition[] arrViewCategoryStructureDefinitions = 
            {
                new CategoryStructureDefinition
                (
                    PropertyPanelRational.POS_APPEARANCE,
                    PropertyPanelRational.TITLE_APPEARANCE, 
                    PropertyPanelRational.ICON_APPEARANCE,
                    new SubCategoryStructureDefinition(
                                                        (int)DesignDefaultObject3DViewVMSubCategory.Default3DModel, 
                                                        PropertyPanelRational.TITLE_THIRD_DIM_MODEL,             
                                                        new PropertyStructureDefinition((int)DesignDefaultObject3DViewVMProperties.EnableCameras, DesignDefaultObject3DViewVMProperties.EnableCameras.ToString()),
                                                        new PropertyStructureDefinition((int)DesignDefaultObject3DViewVMProperties.XRotation, DesignDefaultObject3DViewVMProperties.XRotation.ToString()),
                                                        new PropertyStructureDefinition((int)DesignDefaultObject3DViewVMProperties.YRotation, DesignDefaultObject3DViewVMProperties.YRotation.ToString()),
                                                        new PropertyStructureDefinition((int)DesignDefaultObject3DViewVMProperties.ZRotation, DesignDefaultObject3DViewVMProperties.ZRotation.ToString()),
                                                        new PropertyStructureDefinition((int)DesignDefaultObject3DViewVMProperties.Zoom, DesignDefaultObject3DViewVMProperties.Zoom.ToString()),
                                                        new PropertyStructureDefinition((int)DesignDefaultObject3DViewVMProperties.EnableLights, DesignDefaultObject3DViewVMProperties.EnableLights.ToString()),
                                                        new PropertyStructureDefinition((int)DesignDefaultObject3DViewVMProperties.ShowCurtainShadows, DesignDefaultObject3DViewVMProperties.ShowCurtainShadows.ToString())
                                                        )
                ), 
                new CategoryStructureDefinition
                (
                    PropertyPanelRational.POS_BEHAVIOR,
                    PropertyPanelRational.TITLE_BEHAVIOR, 
                    PropertyPanelRational.ICON_BEHAVIOR,
                    new SubCategoryStructureDefinition((int)DesignDefaultObject3DViewVMSubCategory.Default3DModel,
                                                       PropertyPanelRational.TITLE_THIRD_DIM_MODEL,
                                                       new PropertyStructureDefinition(4, "AllowZoom"),
                                                       new PropertyStructureDefinition(5, "MinZoom"),
                                                       new PropertyStructureDefinition(6, "MaxZoom"),
                                                       new PropertyStructureDefinition(7, "AllowInteraction"))
                )
            };
            // Runs once per type, after which all instances share this one structure.
            s_refStructure = new PropertiesStructureDefinition(arrViewCategoryStructureDefinitions);
        }
        #region Behavior

        #endregion
        /// <summary>
        /// Gets the structure definition of the properties.
        /// </summary>
        /// <returns>Structure of properties definition</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Hands back the shared instance rather than building a new one on each call.
            return s_refStructure;
        }

        /// <summary>
        /// Extends the base property definitions with one experience-style property, built from the
        /// composite's services locator.
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refComposite)
        {
            // The base list is extended in place and returned.
            List<DesignPropertyDefinitionVM> result = base.DeclareCustomProperties(refComposite);

            result.Add(new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator,StylablePropertyType.Flash));

            return result;
        }

        /// <summary>
        /// Does not call the base. The result contains exactly one action, SetViewport, created
        /// from the part's method info.
        /// </summary>
        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // "SetViewport" is looked up by name on Part, so it must match the wrapped method's
            // name and the string added in DeclareIgnoredGeneratedActions.
            return new List<DesignActionDefinitionVM>()
            {
                new DesignObject3DSetViewportActionDefinition( base.ServicesLocator,refCompositeDefinition.GetWrapperMethodInfos(Part, "SetViewport") )
            };
        }

        /// <summary>
        /// Pairs with DeclareCustomAction by adding "SetViewport" to whatever ignored names the
        /// base returns.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> result = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);
            // List.Add makes no duplicate check, so a name the base already lists would appear
            // twice.
            result.Add("SetViewport");

            return result;
        }

        /// <summary>
        /// Gets the properties edition impactor associated with the view.
        /// </summary>
        /// <returns>The Properties edition impactor.</returns>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // Each call creates a separate impactor instance specific to the 3D model view.
            return new DefaultObject3DViewEditionImpactor();
        }

        #endregion

        #endregion
    }
}
