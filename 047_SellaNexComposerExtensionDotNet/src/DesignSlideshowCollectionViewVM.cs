/*
 * Describes the slide show collection view to the composer. A static constructor builds the
 * property-panel layout once: an appearance category with duration settings and a subcategory of
 * transition mode and zoom, translation and angle ranges. GetStructureDefinition returns that
 * shared object from every instance. The view declares no custom triggers, and its two ignore-list
 * methods extend whatever the base class returns with one generated property name and one
 * generated trigger name.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using System.ComponentModel.Composition;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Common.Interfaces;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// The Name property below returns a separately written string that differs from this View
    /// value in letter case.
    /// </summary>
    [DesignPartCollectionViewDefinition(View = "Slide show")]
    public class DesignSlideshowCollectionViewVM : DesignPartCollectionViewDefinitionVM
    {
        /// <summary>
        /// Shared by all instances and filled once by the static constructor, so modifying it
        /// affects every slide show view.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        static DesignSlideshowCollectionViewVM()
        {
            CategoryStructureDefinition[] arrCategory = new CategoryStructureDefinition[]
            {
                new CategoryStructureDefinition(PropertyPanelRational.POS_APPEARANCE, PropertyPanelRational.TITLE_APPEARANCE,                   null,                              new[] {
                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_COLLECTION_APPEARANCE, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(100,    "TotalDuration"),  
                        new PropertyStructureDefinition(101,    "FadeDuration"),  
                    }),
                    new SubCategoryStructureDefinition(2, PropertyPanelRational.TITLE_DISPLAY_ANIMATION_EFFECT, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(101,    "TransitionMode"),
                        new PropertyStructureDefinition(102,    "MinZoomFactor"),  
                        new PropertyStructureDefinition(103,    "MaxZoomFactor"),  
                        new PropertyStructureDefinition(104,    "MinTranslation"),  
                        new PropertyStructureDefinition(105,    "MaxTranslation"),  
                        new PropertyStructureDefinition(106,    "MinAngle"),  
                        new PropertyStructureDefinition(107,    "MaxAngle"),  
                    }),
                }),
            };

            s_refStructure = new PropertiesStructureDefinition(arrCategory);
        }

        /// <summary>
        /// Gets name of collection view.
        /// </summary>
        public override string Name
        {
            get { return "Slide Show"; }
        }

        /// <summary>
        /// Gets description of collection view.
        /// </summary>
        public override string Description
        {
            get { return ""; }
        }

        public DesignSlideshowCollectionViewVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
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
        /// Declare used trigger (button clicked, item pressed etc...) for this collection view.
        /// </summary>
        /// <param name="refCompositeDefinition">The part containing the collection view for which we want to get the trigger list.</param>
        /// <returns>A list containing all the custom triggers defined for this collection view</returns>
        public override System.Collections.Generic.List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Returns a new empty list on each call, so no base-declared triggers are included,
            // and one caller adding to the result never affects another.
            return new List<DesignTriggerDefinitionVM>();
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The result is the base list with "NavigationIcon" appended to it in place. List.Add
            // does not check for duplicates, so if the base already lists that name it appears
            // twice.
            List<string> lstPropertiesToIgnore = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            lstPropertiesToIgnore.Add("NavigationIcon");
            return lstPropertiesToIgnore;
        }

        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> lstTriggersToIgnore = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);
            // Generated "ReachedIndex" triggers are suppressed. Because DeclareCustomEventTrigger
            // returns an empty list, this view exposes no index trigger through either method.
            lstTriggersToIgnore.Add("ReachedIndex");

            return lstTriggersToIgnore;
        }
    }
}
