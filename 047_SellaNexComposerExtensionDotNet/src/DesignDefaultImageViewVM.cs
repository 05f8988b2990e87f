/*
 * Configures the default image part view, registered as "DefaultImage", around its drawing-board
 * tools. A static constructor builds one Tools category listing the drawing-tool properties, and
 * GetStructureDefinition shares it with every instance. The view offers a custom ChangeStroke
 * action and also adds that name to the ignored generated actions, so the two strings must stay
 * identical. It appends a gesture trigger to the base triggers and adds an experience-style
 * property of Image type to the base properties. GetEditionImpactor supplies an image-specific
 * impactor.
 */
#region Using directives
using System;
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model;
using SellaNex.Composer.Extensibility;
using System.Windows;
using SellaNex.Composer.Common.Impactors;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.Extension.DotNet.Actions;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Services;
using SellaNex.Composer.Extension.DotNet.Triggers;
#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// View VM DesignDefaultImageViewVM
    /// </summary>
    [DesignPartAssetViewDefinition(View = "DefaultImage")]
    public class DesignDefaultImageViewVM : DesignPartAssetViewDefinitionVM
    {
        #region Fields

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignDefaultImageViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        public DesignDefaultImageViewVM(IIFWServicesLocator refServicesLocator)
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

        #region Private

        #endregion

        #region Public

        /// <summary>
        /// Statics the constructor.
        /// </summary>
        static DesignDefaultImageViewVM()
        {
            // One Tools category with one Drawing Tools sub-category holds eight properties in the
            // order listed: three for drawing visibility, colours and strokes, then grid, labels
            // and the annotation veil colour. Each id is the enum's integer value and each name is
            // the same member's ToString, so the two always match.
            CategoryStructureDefinition[] arrDefaultImageViewCategoryStructureDefinitions = 
            {
                new CategoryStructureDefinition(
                    PropertyPanelRational.POS_TOOLS,
                    PropertyPanelRational.TITLE_TOOLS,
                    PropertyPanelRational.ICON_TOOLS,

                    #region Drawing Tools

                    new SubCategoryStructureDefinition(
                        (int)DesignDefaultImageViewSubCategory.DrawingTools,
                        PropertyPanelRational.TITLE_TOOLS_DRAWING_TOOLS,

                        #region Drawing Tools Line
                        new PropertyStructureDefinition((int)DesignDefaultImageViewVMProperties.ShowDrawingTools, DesignDefaultImageViewVMProperties.ShowDrawingTools.ToString()),
                        new PropertyStructureDefinition((int)DesignDefaultImageViewVMProperties.AvailableColors, DesignDefaultImageViewVMProperties.AvailableColors.ToString()),
                        new PropertyStructureDefinition((int)DesignDefaultImageViewVMProperties.AvailableStrokes, DesignDefaultImageViewVMProperties.AvailableStrokes.ToString()),
                        #endregion

                        #region Drawing Tools label
                        new PropertyStructureDefinition((int)DesignDefaultImageViewVMProperties.ShowDrawingGrid, DesignDefaultImageViewVMProperties.ShowDrawingGrid.ToString()),
                        new PropertyStructureDefinition((int)DesignDefaultImageViewVMProperties.ShowDrawingLabel, DesignDefaultImageViewVMProperties.ShowDrawingLabel.ToString()),
                        new PropertyStructureDefinition((int)DesignDefaultImageViewVMProperties.DrawingLabel, DesignDefaultImageViewVMProperties.DrawingLabel.ToString()),
                        new PropertyStructureDefinition((int)DesignDefaultImageViewVMProperties.EraseAllLabel, DesignDefaultImageViewVMProperties.EraseAllLabel.ToString()),
                        new PropertyStructureDefinition((int)DesignDefaultImageViewVMProperties.AnnotationVeilColor, DesignDefaultImageViewVMProperties.AnnotationVeilColor.ToString())
                        #endregion
                    )
                    #endregion
                )
            };
            // Built once per type in the static constructor; every instance returns this same
            // object.
            s_refStructure = new PropertiesStructureDefinition(arrDefaultImageViewCategoryStructureDefinitions);
        }


        /// <summary>
        /// Does not call the base. The result holds exactly one action, ChangeStroke, built from
        /// the part's "ChangeStroke" method info and tagged with the DrawingBoard part type.
        /// </summary>
        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The method is looked up on Part by name, so "ChangeStroke" must match both the
            // wrapped method's name and the string added in DeclareIgnoredGeneratedActions.
            return new List<DesignActionDefinitionVM>()
            {
                new DesignDotNetChangeStrokeActionDefinition( base.ServicesLocator,refCompositeDefinition.GetWrapperMethodInfos(Part, "ChangeStroke"), PartEnumType.DrawingBoard),
            };
        }

        /// <summary>
        /// Adds "ChangeStroke" to the base's ignored list, pairing with the custom action declared
        /// above.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> result = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);
            // List.Add makes no duplicate check, so if the base already lists this name it appears
            // twice.
            result.Add("ChangeStroke");

            return result;
        }

        #region Behavior

        #region Trigger

        /// <summary>
        /// Same pattern as the shape views: the base triggers plus one touch-gesture trigger
        /// appended at the end.
        /// </summary>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            List<DesignTriggerDefinitionVM> result = base.DeclareCustomEventTrigger(refComposite);


            // Resolves the part's "GestureDetected" event by name, so the string has to match the
            // event on the wrapped part.
            IFWEventInfo eventGestureDetected = refComposite.GetWrapperEventInfos(this.Part, "GestureDetected");
            // The trigger is created with this view's own services locator.
            result.Add(new DesignTouchGestureTriggerDefinitionVM(this.ServicesLocator, eventGestureDetected));
            return result;
        }

        #endregion

        #region Action

        #endregion
        #endregion

        /// <summary>
        /// Declares the custom properties.
        /// </summary>
        /// <returns>List of property definitions.</returns>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refComposite)
        {
            // Starts from the base property definitions and then adds the experience-style
            // property of Image type.
            List<DesignPropertyDefinitionVM> result = base.DeclareCustomProperties(refComposite);
            // A null base result is replaced by an empty list, so this method always returns a
            // non-null list holding at least the style property.
            if (result == null)
            {
                result = new List<DesignPropertyDefinitionVM>();
            }
            result.Add(new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator, StylablePropertyType.Image));

            return result;
        }

        /// <summary>
        /// Returns the shared static structure built once in the static constructor.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// Gets the properties edition impactor associated with the view.
        /// </summary>
        /// <returns>The Properties edition impactor.</returns>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // Each call gets its own impactor instance; this view does not use the basic-shapes
            // impactor.
            return new DefaultImageViewEditionImpactor();
        }

        #endregion

        #endregion
    }
}
