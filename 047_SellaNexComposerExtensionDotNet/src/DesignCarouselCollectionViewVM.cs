/*
 * Describes the "Carousel" collection view to the composer. A static constructor builds, once, the
 * category tree of appearance and behavior properties that GetStructureDefinition returns to every
 * caller. Two custom event triggers are declared under the name "ReachedIndex", one plain and one
 * conditional on an index comparison. DeclareIgnoredGeneratedTriggers puts that same name on the
 * list it gets from the base class. Property edits go through a new ControlsPropertiesViewImpactor
 * on each call.
 */
using System;
using System.Collections.Generic;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using System.Windows;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Impactors;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartCollectionViewDefinition(View = "Carousel")]
    public class DesignCarouselCollectionViewVM : DesignSizedItemsCollectionViewVM
    {
        /// <summary>
        /// Shared by every instance and assigned only in the static constructor.
        /// GetStructureDefinition returns this same object each time, not a copy.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        #region Constructors
        static DesignCarouselCollectionViewVM()
        {

            // Appearance holds collection and item sub-categories, and behavior holds collection
            // and item sub-categories. Property names are plain strings the compiler does not
            // check, with "SelectedIndex" placed in collection appearance.
            CategoryStructureDefinition[] arrCategories =
            {
                new CategoryStructureDefinition(null, PropertyPanelRational.TITLE_APPEARANCE, null,
                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_COLLECTION_APPEARANCE,
                    new PropertyStructureDefinition(99, "SelectedIndex"),
                    new PropertyStructureDefinition(100, "Axis"),
                    new PropertyStructureDefinition(101, "ViewAngle"),
                    new PropertyStructureDefinition(102, "Diameter"),
                    new PropertyStructureDefinition(103, "ShowCarouselShadow"),
                    new PropertyStructureDefinition(104, "FlatView")),
                    new SubCategoryStructureDefinition(2, PropertyPanelRational.TITLE_ITEM_APPEARANCE,
                    new PropertyStructureDefinition(1, "ItemWidth"),
                    new PropertyStructureDefinition(2, "ItemHeight"),
                    new PropertyStructureDefinition(3, "DisplayBackOfItems"),
                    new PropertyStructureDefinition(4, "ShowItemShadows"),
                    new PropertyStructureDefinition(5, "ShowIcons"))),

                new CategoryStructureDefinition(PropertyPanelRational.POS_BEHAVIOR, PropertyPanelRational.TITLE_BEHAVIOR, PropertyPanelRational.ICON_BEHAVIOR,
                    new SubCategoryStructureDefinition(null, PropertyPanelRational.TITLE_COLLECTION_BEHAVIOR,
                    new PropertyStructureDefinition(103, "ScrollBy"),
                    new PropertyStructureDefinition(104, "InitialScrollEffect"),
                    new PropertyStructureDefinition(106, "RecenterTime"),
                    new PropertyStructureDefinition(107, "SoftMoveSpeed")),
                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_ITEM_BEHAVIOR,
                    new PropertyStructureDefinition(100, "IsItemsInteractionEnabled"),
                    new PropertyStructureDefinition(101, "ShowFeedback"),
                    new PropertyStructureDefinition(101, "DisplayThumbnails"),
                    new PropertyStructureDefinition(102, "IsTapEnabled"),
                    new PropertyStructureDefinition(103, "IsDragDropEnabled"),
                    new PropertyStructureDefinition(104, "ResizeRatioForOpenedItem"))) };

            // Runs once per type, before first use, so the tree exists before any instance can
            // return it.
            s_refStructure = new PropertiesStructureDefinition(arrCategories);
        }

        public DesignCarouselCollectionViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {

        }
        #endregion

        #region Properties
        public override string Name
        {
            get { return "Carousel"; }
        }

        public override string Description
        {
            get { return ""; }
        }
        #endregion

        #region Methods
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// Builds a new list on each call and does not call the base method. Only these two
        /// triggers are returned, and any the base would declare are not included.
        /// </summary>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<DesignTriggerDefinitionVM>()
            {
                new DesignEventTriggerDefinitionVM(ServicesLocator,
                    "ReachedIndex",
                    PartEnumType.Design,
                    "Index is changed",
                    "Raised when the index has changed.",
                    "Carousel",
                    ""),

                new DesignConditionalEventTriggerDefinitionVM(ServicesLocator,
                    "ReachedIndex",
                    PartEnumType.Design,
                    "Index",
                    ComparisonConditionOperator.Equal,
                    "Reaches index",
                    "Raised when the specified index is reached.",
                    "Index",
                    "",
                    typeof(int),
                    "1",
                    "Carousel", 
                    "")

            };
        }

        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Starts from the base list so its entries are kept. If the base returns null, the Add
            // below throws NullReferenceException.
            List<string> lstIgnoredGeneratedTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            // This is the name both custom triggers in DeclareCustomEventTrigger use. List allows
            // duplicates, so if the base list already held it, it now appears twice.
            lstIgnoredGeneratedTriggers.Add("ReachedIndex");

            return lstIgnoredGeneratedTriggers;
        }

        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // Returns a new instance on each call, of the ControlsPropertiesViewImpactor type
            // rather than a carousel-specific one.
            return new ControlsPropertiesViewImpactor();
        }
        #endregion
    }
}
