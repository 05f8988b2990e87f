/*
 * Describes the "FlipChart" collection view to the composer. A static constructor builds, once per
 * type, the layout of its properties panel: an appearance category and a behavior category, each
 * holding item and collection subcategories. Every instance hands out that same layout. The class
 * also declares two "ReachedIndex" triggers, tells the base to skip generating a trigger of that
 * name, adds a movable experience-style property to the base properties, and supplies a controls
 * impactor for editing. No call order between the overrides is needed beyond construction with a
 * services locator.
 */
using System;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartCollectionViewDefinition(View = "FlipChart")]
    public class DesignFlipChartCollectionViewVM : DesignPartCollectionViewDefinitionVM
    {
        #region fields and properties
        /// <summary>
        /// Set only by the static constructor and shared by every instance of this class, so any
        /// change made through GetStructureDefinition's result is seen by all flip chart views.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        public override string Name
        {
            get { return "Flip Chart"; }
        }

        public override string Description
        {
            get { return ""; }
        }
        #endregion

        #region constructors
        /// <summary>
        /// The runtime runs this once, before the first instance or static access. The layout
        /// therefore exists before any GetStructureDefinition call. Behavior is placed with
        /// POS_BEHAVIOR and ICON_BEHAVIOR, while appearance passes null for both and uses only a
        /// title.
        /// </summary>
        static DesignFlipChartCollectionViewVM()
        {
            var s_arrCategories = new[]
            {
                new CategoryStructureDefinition(
                    null,
                    PropertyPanelRational.TITLE_APPEARANCE,
                    null,
                    new SubCategoryStructureDefinition(
                        0,
                        PropertyPanelRational.TITLE_ITEM_APPEARANCE,
                        new PropertyStructureDefinition(99, "SelectedIndex"),
                        new PropertyStructureDefinition(100, "ShowCurtainShadows"),
                        new PropertyStructureDefinition(102, "ShowIcons")),
                    new SubCategoryStructureDefinition(
                        1,
                        PropertyPanelRational.TITLE_APPEARANCE_BACKGROUND_STYLE,
                        new PropertyStructureDefinition(101, "BackgroundColor"),
                        new PropertyStructureDefinition(102, "ShowBorder"),
                        new PropertyStructureDefinition(103, "BackgroundOutlineColor"),
                        new PropertyStructureDefinition(104, "BackgroundRadius"),
                        new PropertyStructureDefinition(105, "BackgroundFlat"),
                        new PropertyStructureDefinition(106, "BackgroundShadow"))),

                new CategoryStructureDefinition(
                    PropertyPanelRational.POS_BEHAVIOR,
                    PropertyPanelRational.TITLE_BEHAVIOR,
                    PropertyPanelRational.ICON_BEHAVIOR,
                    new SubCategoryStructureDefinition(
                        null,
                        PropertyPanelRational.TITLE_COLLECTION_BEHAVIOR,
                        new PropertyStructureDefinition(103, "ScrollBy"),
                        new PropertyStructureDefinition(104, "InitialScrollEffect"),
                        new PropertyStructureDefinition(107, "SoftMoveSpeed")),
                    new SubCategoryStructureDefinition(
                        1,
                        PropertyPanelRational.TITLE_ITEM_BEHAVIOR,
                        new PropertyStructureDefinition(100, "IsItemsInteractionEnabled"),
                        new PropertyStructureDefinition(101, "ShowFeedback"),
                        new PropertyStructureDefinition(101, "DisplayThumbnails"),
                        new PropertyStructureDefinition(102, "IsTapEnabled"),
                        new PropertyStructureDefinition(103, "IsTapToFlipEnabled"),
                        new PropertyStructureDefinition(104, "IsDragDropEnabled"),
                        new PropertyStructureDefinition(105, "ResizeRatioForOpenedItem")))
            };

            // The local array is used only here; from this point the wrapped structure is the one
            // shared definition.
            s_refStructure = new PropertiesStructureDefinition(s_arrCategories);
        }

        public DesignFlipChartCollectionViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator) { }
        #endregion

        #region methods
        /// <summary>
        /// Returns the cached static structure instead of building one, so repeated calls are cheap
        /// and always yield the same reference.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// Builds a fresh list on each call without calling the base, so only these two triggers
        /// are declared. Both target the "ReachedIndex" event of the collection part and are
        /// grouped under "Flip Chart", which matches Name. The first fires on any change. The
        /// second fires when "Index" equals an int-typed parameter whose text is "1".
        /// </summary>
        public override System.Collections.Generic.List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new System.Collections.Generic.List<DesignTriggerDefinitionVM>
                {
                    new DesignEventTriggerDefinitionVM(ServicesLocator, "ReachedIndex",
                                                       PartEnumType.Collection,
                                                       "Index is changed",
                                                       "Raised when the index has changed.", "Flip Chart"),

                    new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "ReachedIndex",
                                                                  PartEnumType.Collection,
                                                                  "Index", ComparisonConditionOperator.Equal,
                                                                  "Reaches index",
                                                                  "Raised when the specified index is reached.",
                                                                  "Index", "", typeof(int), "1",
                                                                  "Flip Chart")
                };
        }

        /// <summary>
        /// Used to generate only once triggers when visualizations are collection
        /// </summary>
        public override System.Collections.Generic.List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Starts from the base list and appends to it, so names the base already skips stay
            // skipped.
            System.Collections.Generic.List<string> refFinalList = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            // "ReachedIndex" is the event both custom triggers above use; listing it here keeps
            // the composer from also producing its own trigger for it.
            refFinalList.Add("ReachedIndex");

            return refFinalList;
        }

        public override System.Collections.Generic.List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refComposite)
        {
            // The base properties come first and the style property is appended after them.
            var refFinalList = base.DeclareCustomProperties(refComposite);

            // Takes the services locator from the composite passed in, not from this view model's
            // own ServicesLocator.
            refFinalList.Add(new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator, StylablePropertyType.Movable));

            return refFinalList;
        }

        /// <summary>
        /// A new impactor is created on each call; nothing is cached or shared between calls.
        /// </summary>
        public override Common.Interfaces.IPropertiesViewImpactor GetEditionImpactor()
        {
            return new Common.Impactors.ControlsPropertiesViewImpactor();
        }
        #endregion
    }
}
