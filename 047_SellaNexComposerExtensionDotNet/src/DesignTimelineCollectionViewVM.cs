using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Impactors;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model;
using System;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using System.ComponentModel.Composition;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Common.Interfaces;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Represents the collection view for the Timeline
    /// </summary>
    [DesignPartCollectionViewDefinition(View = "Timeline")]
    public class DesignTimelineCollectionViewVM : DesignPartCollectionViewDefinitionVM
    {
        /// <summary>
        /// Shared, lazily built structure; every instance returns this same object.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        /// <summary>
        /// Appearance has no position and no icon (both null), while Behavior is placed with
        /// POS_BEHAVIOR and ICON_BEHAVIOR.
        /// </summary>
        static DesignTimelineCollectionViewVM()
        {
            // ShowFeedback and DisplayThumbnails both carry 101 in the item behaviour subcategory;
            // their relative order then rests on how ties are handled where the numbers are
            // consumed.
            CategoryStructureDefinition[] arrCategory = new CategoryStructureDefinition[]
            {
                new CategoryStructureDefinition(null, PropertyPanelRational.TITLE_APPEARANCE,                   null,                              new[] {
                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_COLLECTION_APPEARANCE, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(100,    "TimelineColor"),  
                        new PropertyStructureDefinition(101,    "TimelineGraduationColor"),  
                        new PropertyStructureDefinition(102,    "TimescaleFont"),  
                    }),
                    new SubCategoryStructureDefinition(2, PropertyPanelRational.TITLE_ITEM_APPEARANCE, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(103,    "ShowIcons"),  
                    }),
                }),

                new CategoryStructureDefinition(PropertyPanelRational.POS_BEHAVIOR, PropertyPanelRational.TITLE_BEHAVIOR,  PropertyPanelRational.ICON_BEHAVIOR,  new[] {
                    new SubCategoryStructureDefinition(0, PropertyPanelRational.TITLE_VIEWPORT, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(100,    "Viewport"),          
                    }),
                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_OVERALL_TIMESPAN, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(100,    "StartDate"),
                        new PropertyStructureDefinition(101,    "EndDate"),
                    }),
                    new SubCategoryStructureDefinition(2, PropertyPanelRational.TITLE_ITEM_BEHAVIOR, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(100,    "IsItemsInteractionEnabled"),
                        new PropertyStructureDefinition(101,    "ShowFeedback"),  
                        new PropertyStructureDefinition(101,    "DisplayThumbnails"),  
                        new PropertyStructureDefinition(102,    "IsTapEnabled"),  
                        new PropertyStructureDefinition(103,    "IsDragDropEnabled"),
                        new PropertyStructureDefinition(104,    "ResizeRatioForOpenedItem"),
                    }),

                }),
            };

            // Assigned once; GetStructureDefinition hands out this same instance without copying.
            s_refStructure = new PropertiesStructureDefinition(arrCategory);
        }

        /// <summary>
        /// Gets name of collection view.
        /// </summary>
        public override string Name
        {
            get { return "Timeline"; }
        }

        /// <summary>
        /// Gets description of collection view.
        /// </summary>
        public override string Description
        {
            get { return ""; }
        }

        public DesignTimelineCollectionViewVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {

        }

        /// <summary>
        /// Get the properties structure for this design part.
        /// </summary>
        /// <returns>A <see cref="PropertiesStructureDefinition"/> element containing all the categories for this collection view's properties.</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// Declare used string, bool... properties for this collection view. These will be available via "Get property" condition.
        /// </summary>
        /// <param name="refCompositeDefinition">The part containing the collection view for which we want to get the available parameters list.</param>
        /// <returns>A list containing all the custom properties defined for this collection view</returns>
        public override System.Collections.Generic.List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Always empty, so the timeline adds no custom properties for the "Get property"
            // condition.
            return new List<DesignPropertyDefinitionVM>();
        }

        /// <summary>
        /// Declare used trigger (button clicked, item pressed etc...) for this collection view.
        /// </summary>
        /// <param name="refCompositeDefinition">The part containing the collection view for which we want to get the trigger list.</param>
        /// <returns>A list containing all the custom triggers defined for this collection view</returns>
        public override System.Collections.Generic.List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Both triggers share the key "ReachedDate": one fires on any date change, the other
            // only when the date equals the value the author picks.
            var lstRetour = new List<DesignTriggerDefinitionVM>();

            lstRetour.Add(new DesignEventTriggerDefinitionVM(ServicesLocator, "ReachedDate",
           PartEnumType.Timeline, "Date changes",
           "Raised when the date has changed.",
           "Timeline"));
            // The default comparison value is today's date, taken when this method runs, formatted
            // by the current culture, so it differs between runs and machines.
            lstRetour.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "ReachedDate",
                PartEnumType.Timeline, "Date",
                ComparisonConditionOperator.Equal,
                "Reaches date",
                "Raised when the specified date is reached.",
                "Date", "", typeof(DateTime), DateTime.Now.Date.ToString(),
                "Timeline"));

            return lstRetour;
        }

        /// <summary>
        /// Declare any property that might be generated by IFWComposerExtensionDesigner but should not by this C# companion for this collection view.
        /// </summary>
        /// <param name="refCompositeDefinition">The part containing the collection view for which we want to get the ignored property list.</param>
        /// <returns>A list containing all the custom properties ignored for this collection view</returns>
        public override List<String> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Passes the base list through unchanged; the timeline hides no extra generated
            // properties.
            return base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
        }
        /// <summary>
        /// Declare any trigger that might be generated by IFWComposerExtensionDesigner but should not by this C# companion for this collection view.
        /// </summary>
        /// <param name="refCompositeDefinition">The part containing the collection view for which we want to get the ignored trigger list.</param>
        /// <returns>A list containing all the custom triggers ignored for this collection view</returns>
        public override List<String> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<String> lstTriggerToIgnore = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            // The generated ReachedDate trigger is suppressed because the hand-written ReachedDate
            // triggers above replace it; removing this line would list both.
            lstTriggerToIgnore.Add("ReachedDate");
            return lstTriggerToIgnore;
        }

        /// <summary>
        /// Gets the impactor used by the edition box that allows to quickly change common properties.
        /// </summary>
        /// <returns>An <see cref="IPropertiesViewImpactor"/> for the controls.</returns> 
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // A new impactor is created on every call, so none is shared between edition boxes.
            return new ControlsPropertiesViewImpactor();
        }
    }
}
