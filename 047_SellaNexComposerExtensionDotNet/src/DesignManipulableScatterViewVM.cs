/*
 * Supplies the shared design-time definition for manipulable scatter view containers. A static
 * panel layout, built once, groups position and size, container behaviour (initial view, display
 * buttons and their style, move, resize and rotate, minimize behaviour) and appearance. Width and
 * Height are declared as custom properties with scatter-view-specific property types and are
 * excluded from generated properties. Four drag and drop triggers are handled the same way, added
 * as custom triggers and excluded from generated ones. On attachment the base runs first, and then
 * default values are added for the minimized images and size limits that the model does not
 * already define.
 */
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Abstract, so concrete scatter views inherit the panel layout, the property and trigger
    /// declarations, the default values and the impactor defined here.
    /// </summary>
    public abstract class DesignManipulableScatterViewVM : DesignPartContainerDefinitionVM
    {
        #region staticField

        /// <summary>
        /// Panel layout shared by this class and its subclasses; the static constructor assigns it
        /// and GetStructureDefinition returns it as is.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        #endregion staticField

        #region staticConstructor

        /// <summary>
        /// Runs once, before the type is first used. The number passed first to each category,
        /// subcategory and property is its position within its parent.
        /// </summary>
        static DesignManipulableScatterViewVM()
        {
            CategoryStructureDefinition[] arrRefCategories = new CategoryStructureDefinition[]
            {
                new CategoryStructureDefinition(PropertyPanelRational.POS_POSITION_SIZE_ORIENTATION, PropertyPanelRational.TITLE_POSITION_SIZE_ORIENTATION, PropertyPanelRational.ICON_POSITION_SIZE_ORIENTATION,
                        new SubCategoryStructureDefinition(0, PropertyPanelRational.TITLE_POSITION_SIZE_ORIENTATION,
                            new PropertyStructureDefinition(0, "X"),
                            new PropertyStructureDefinition(1, "Y"),
                            new PropertyStructureDefinition(2, "Width"),
                            new PropertyStructureDefinition(3, "Height"),
                            new PropertyStructureDefinition(4, "Orientation")
                        )
                    ),

                new CategoryStructureDefinition(PropertyPanelRational.POS_CONTAINER_BEHAVIOR, PropertyPanelRational.TITLE_CONTAINER_BEHAVIOR, PropertyPanelRational.ICON_CONTAINER_BEHAVIOR,

                            new SubCategoryStructureDefinition(0, PropertyPanelRational.TITLE_INITIAL_VIEW,
                                new PropertyStructureDefinition(4, "InitialViewState")
                            ),

                            new SubCategoryStructureDefinition(10, PropertyPanelRational.TITLE_DISPLAY_BUTTON,
                                new PropertyStructureDefinition(0, "ShowMaximizeButton"),
                                new PropertyStructureDefinition(1, "ShowMinimizedButton"),
                                new PropertyStructureDefinition(2, "ShowCloseButton")
                            ),

                            new SubCategoryStructureDefinition(11, PropertyPanelRational.TITLE_DISPLAY_BUTTONS_STYLE,
                                new PropertyStructureDefinition(0, "UseExperienceStyle" + StylablePropertyType.Display),
                                new PropertyStructureDefinition(1, "DisplayButtonsFillColor"),
                                new PropertyStructureDefinition(2, "DisplayButtonsOutlineColor"),
                                new PropertyStructureDefinition(3, "DisplayButtonsPressedColor"),
                                new PropertyStructureDefinition(4, "DisplayButtonsCheckedColor"),
                                new PropertyStructureDefinition(5, "DisplayButtonsRadius"),
                                new PropertyStructureDefinition(6, "DisplayButtonsFlat"),
                                new PropertyStructureDefinition(7, "DisplayButtonsShadow"),
                                new PropertyStructureDefinition(8, "CloseButtonIcon"),
                                new PropertyStructureDefinition(9, "MinimizeButtonIcon"),
                                new PropertyStructureDefinition(10, "MaximizeButtonIcon"),
                                new PropertyStructureDefinition(11, "UnmaximizeButtonIcon"),
                                new PropertyStructureDefinition(12, "PinButtonIcon"),
                                new PropertyStructureDefinition(13, "UnpinButtonIcon")
                            ),

                            new SubCategoryStructureDefinition(20, PropertyPanelRational.TITLE_MOVE_RESIZE_AND_ROTATE,
                                new PropertyStructureDefinition(0, "AllowTranslate"),
                                new PropertyStructureDefinition(1, "TranslateDirection"),
                                new PropertyStructureDefinition(2, "AllowRotate"),
                                new PropertyStructureDefinition(3, "AllowResize"),
                                new PropertyStructureDefinition(4, "MinWidth"),
                                new PropertyStructureDefinition(5, "MinHeight"),
                                new PropertyStructureDefinition(6, "MaxWidth"),
                                new PropertyStructureDefinition(7, "MaxHeight")
                            ),

                            new SubCategoryStructureDefinition(30, "Minimize behavior",
                                new PropertyStructureDefinition(0, "MinimizedImage"),
                                new PropertyStructureDefinition(1, "MinimizedPressedImage"),
                                new PropertyStructureDefinition(2, "AllowMoveWhenMinimized"),
                                new PropertyStructureDefinition(3, "MinimizePosition"),
                                new PropertyStructureDefinition(4, "MinimizedWidth"),
                                new PropertyStructureDefinition(5, "MinimizedHeight"),
                                new PropertyStructureDefinition(6, "MinimizedOrientation")
                            )
                    ),

                new CategoryStructureDefinition(PropertyPanelRational.POS_APPEARANCE, PropertyPanelRational.TITLE_APPEARANCE, PropertyPanelRational.ICON_APPEARANCE,
                        new SubCategoryStructureDefinition(0, "",
                            new PropertyStructureDefinition(0, "ShowBorder")
                        )
                    )
            };

            s_refStructure = new PropertiesStructureDefinition(arrRefCategories);
        }

        #endregion staticContructor

        public DesignManipulableScatterViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        { }

        /// <summary>
        /// Override this method, if you want to add custom properties to trigger.
        /// </summary>
        /// <param name="refCompositeDefinition"></param>
        /// <returns></returns>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Builds a new list on every call. Width and Height keep the model property wrapper
            // but set ExplicitDesignPropertyType, which selects the scatter-view item size types
            // for them. The third entry adds the experience-style toggle for the Display group.
            return new List<DesignPropertyDefinitionVM>()
            {
                new DesignModelPropertyDefinitionVM( base.ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(Part, "Width")){
                    ExplicitDesignPropertyType = typeof(DesignItemWidthInScatterViewPropertyVM)
                },
                new DesignModelPropertyDefinitionVM( base.ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(Part, "Height")){
                    ExplicitDesignPropertyType = typeof(DesignItemHeightInScatterViewPropertyVM)
                },
                new DesignUseExperienceStylePropertyDefinitionVM(base.ServicesLocator, StylablePropertyType.Display)
            };
        }

        /// <summary>
        /// Override this method, if you want to declare properties that are not part of the default design definition.
        /// (view definition, triggers ,model definition) All the properties contained in the return List will be private properties.
        /// </summary>
        /// <returns></returns>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Appends Width and Height to the list the base returns. These are the two properties
            // declared in DeclareCustomProperties, so edit both overrides together.
            List<string> lstIgonredProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            lstIgonredProperties.Add("Width");
            lstIgonredProperties.Add("Height");
            return lstIgonredProperties;
        }

        /// <summary>
        /// Override this method, if you want to declare custom triggers.
        /// All the triggers contained in the return List will be added to triggers already defined via the designer's xml files.
        /// </summary>
        /// <returns></returns>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            // Extends the base trigger list with four drag and drop trigger definitions.
            // DeclareIgnoredGeneratedTriggers names the same four, so a change to one list needs
            // the matching change in the other.
            List<DesignTriggerDefinitionVM> lstTriggers = base.DeclareCustomEventTrigger(refComposite);
            lstTriggers.Add(new DesignDroppedOverTriggerDefinitionVM(ServicesLocator));
            lstTriggers.Add(new DesignDragEnterTriggerDefinitionVM(ServicesLocator));
            lstTriggers.Add(new DesignDragLeaveTriggerDefinitionVM(ServicesLocator));
            lstTriggers.Add(new DesignDragStartedTriggerDefinitionVM(ServicesLocator));
            return lstTriggers;
        }

        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refComposite)
        {
            // Appends the names of the four triggers declared in DeclareCustomEventTrigger to the
            // base list of ignored generated triggers.
            List<string> ignoredTriggers = base.DeclareIgnoredGeneratedTriggers(refComposite);
            ignoredTriggers.Add("DroppedOver");
            ignoredTriggers.Add("DragEnter");
            ignoredTriggers.Add("DragLeave");
            ignoredTriggers.Add("DragStarted");
            return ignoredTriggers;
        }

        public override void AttachedToDefinition(DesignLocalCompositeDefinitionVM refCompositeDefinition)
        {
            // The base attachment runs first, so properties it places in the model count as
            // existing when the check below runs.
            base.AttachedToDefinition(refCompositeDefinition);
            // Default values to add: both minimized images use the same default asset path, the
            // minimum size is 50 by 50 and the maximum is 4000 by 4000, all stored as explicit
            // strings.
            Dictionary<string, PropertyValueModel> dicAdditional = new Dictionary<string, PropertyValueModel>{
                { "MinimizedImage", new DataUriValueModel(){ DataRelativePath = "DefaultAssets/DefaultMinimized.png" }},
                { "MinimizedPressedImage", new DataUriValueModel(){ DataRelativePath = "DefaultAssets/DefaultMinimized.png" }},
                { "MinWidth", new ValuePropertyValueModel(){ ExplicitValue = "50" } },
                { "MinHeight", new ValuePropertyValueModel(){ ExplicitValue = "50" } },
                { "MaxWidth", new ValuePropertyValueModel(){ ExplicitValue = "4000" } },
                { "MaxHeight", new ValuePropertyValueModel(){ ExplicitValue = "4000" } },
            };

            // Drops every default whose name the model already has, so existing values are kept.
            // For example, if the model already defines MinWidth, only the other five defaults are
            // added.
            foreach (PropertyModel property in refCompositeDefinition.Model.Properties)
            {
                // Removing from dicAdditional here does not disturb the enumeration, because the
                // loop walks the model's Properties. Duplicate names in the model only cause a
                // second, empty check.
                if (dicAdditional.ContainsKey(property.Name))
                {
                    dicAdditional.Remove(property.Name);
                }
            }
            // Each remaining default becomes a new Style-type property; if all six names already
            // exist, the loop adds nothing.
            foreach (KeyValuePair<string, PropertyValueModel> pair in dicAdditional)
            {
                PropertyModel refValueDefinition = new PropertyModel()
                {
                    Name = pair.Key,
                    Type = PartEnumType.Style
                };
                // The property is added to the model's collection first and then given its value.
                refCompositeDefinition.Model.Properties.Add(refValueDefinition);
                refValueDefinition.Value = pair.Value;
            }
        }

        /// <summary>
        /// Returns the shared static layout rather than a copy.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// Creates a new scatter-view impactor on every call.
        /// </summary>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new ManipulableScatterViewEditionImpactor();
        }
    }
}
