/*
 * Describes the "Circular Panel" collection view. It derives directly from
 * DesignPartCollectionViewDefinitionVM rather than from DesignSizedItemsCollectionViewVM, builds
 * its category tree once in a static constructor, and returns that shared tree from
 * GetStructureDefinition. DeclareCustomProperties appends three custom definitions for FirstAngle,
 * CircularPanelAngle and CenterAngle. The same three names also appear among the entries
 * DeclareIgnoredGeneratedProperties adds. The ignored-trigger list gains three move and index
 * trigger names on top of the base entries.
 */
using System.Collections.Generic;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Composer.Common.Rational;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartCollectionViewDefinition(View = "Circular Panel")]
    public class DesignCircularPanelCollectionViewVM : DesignPartCollectionViewDefinitionVM
    {
        #region Fields
        /// <summary>
        /// Assigned once by the static constructor and shared by all instances.
        /// GetStructureDefinition returns this same reference.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;
        #endregion

        #region Constructors
        static DesignCircularPanelCollectionViewVM()
        {
            // "Starting point", "Collection size" and "Midpoint" contain spaces and are also added
            // in DeclareIgnoredGeneratedProperties. Both places hold them as plain strings, so an
            // edit to one spelling is not carried to the other.
            CategoryStructureDefinition[] arrCategories =
            {
                new CategoryStructureDefinition(null, PropertyPanelRational.TITLE_APPEARANCE, null,
                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_COLLECTION_APPEARANCE,
                    new PropertyStructureDefinition(0, "Starting point"),
                    new PropertyStructureDefinition(1, "FirstAngle"),
                    new PropertyStructureDefinition(10, "Collection size"),
                    new PropertyStructureDefinition(11, "CircularPanelAngle"),
                    new PropertyStructureDefinition(20, "Midpoint"),
                    new PropertyStructureDefinition(21, "CenterAngle"),
                    new PropertyStructureDefinition(30, "InnerRadius"),
                    new PropertyStructureDefinition(70, "IsCurtainShadowsVisible"),
                    new PropertyStructureDefinition(100, "FillColor"),
                    new PropertyStructureDefinition(200, "OutlineColor")),
                    new SubCategoryStructureDefinition(2, PropertyPanelRational.TITLE_ITEM_APPEARANCE,
                    new PropertyStructureDefinition(1, "ItemAngle"),
                    new PropertyStructureDefinition(2, "ItemSpacing"),
                    new PropertyStructureDefinition(3, "ItemFillColor"),
                    new PropertyStructureDefinition(4, "ShowIcons"))),

                new CategoryStructureDefinition(PropertyPanelRational.POS_BEHAVIOR, PropertyPanelRational.TITLE_BEHAVIOR, PropertyPanelRational.ICON_BEHAVIOR,
                    new SubCategoryStructureDefinition(null, PropertyPanelRational.TITLE_COLLECTION_BEHAVIOR,
                    new PropertyStructureDefinition(0, "ScrollBy"),
                    new PropertyStructureDefinition(10, "InitialScrollEffect"),
                    new PropertyStructureDefinition(20, "SoftMoveSpeed"),
                    new PropertyStructureDefinition(30, "Elasticity")),
                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_ITEM_BEHAVIOR,
                    new PropertyStructureDefinition(100, "IsItemsInteractionEnabled"),
                    new PropertyStructureDefinition(101, "ShowFeedback"),
                    new PropertyStructureDefinition(101, "DisplayThumbnails"),
                    new PropertyStructureDefinition(102, "IsTapEnabled"),
                    new PropertyStructureDefinition(103, "IsDragDropEnabled"),
                    new PropertyStructureDefinition(104, "ResizeRatioForOpenedItem"))) };

            // Runs once per type, before first use, so the tree is ready before any instance
            // returns it.
            s_refStructure = new PropertiesStructureDefinition(arrCategories);
        }

        public DesignCircularPanelCollectionViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {

        }
        #endregion

        #region Properties
        public override string Name
        {
            get { return "Circular Panel"; }
        }

        public override string Description
        {
            get { return ""; }
        }
        #endregion

        #region Methods
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Builds on the base list so base-declared properties are kept; the three Adds below
            // append to it in place.
            List<DesignPropertyDefinitionVM> lstCustomProperties = base.DeclareCustomProperties(refCompositeDefinition);

            // Each wrapper info is looked up by the same string the structure tree uses. A null
            // refCompositeDefinition fails with NullReferenceException here at the latest.
            lstCustomProperties.Add(new CircularPanelFirstAnglePropertyDefinitionVM(ServicesLocator,
                                                 PartEnumType.Design,
                                                 refCompositeDefinition.GetWrapperPropertyInfos(PartEnumType.Design, "FirstAngle")));

            lstCustomProperties.Add(new CircularPanelAnglePropertyDefinitionVM(ServicesLocator,
                                                 PartEnumType.Design,
                                                 refCompositeDefinition.GetWrapperPropertyInfos(PartEnumType.Design, "CircularPanelAngle")));

            // All three custom definitions take the same shape: the services locator,
            // PartEnumType.Design and the wrapper info for their named property. They differ only
            // in class and name.
            lstCustomProperties.Add(new CircularPanelCenterAnglePropertyDefinitionVM(ServicesLocator,
                                                 PartEnumType.Design,
                                                 refCompositeDefinition.GetWrapperPropertyInfos(PartEnumType.Design, "CenterAngle")));

            return lstCustomProperties;
        }
        
        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Three trigger names are appended after the base entries. Duplicates are not
            // filtered, so a name the base already lists ends up twice.
            List<string> lstIgnoredGeneratedTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            lstIgnoredGeneratedTriggers.Add("MovedToNext");
            lstIgnoredGeneratedTriggers.Add("MovedToPrevious");
            lstIgnoredGeneratedTriggers.Add("ReachedIndex");

            return lstIgnoredGeneratedTriggers;
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> lstIgnoredGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);

            // ItemWidth, ItemHeight and NavigationIcon do not appear in this class's structure
            // tree. The other six names do, including the three angle names that
            // DeclareCustomProperties also declares.
            lstIgnoredGeneratedProperties.Add("ItemWidth");
            lstIgnoredGeneratedProperties.Add("ItemHeight");
            lstIgnoredGeneratedProperties.Add("Starting point");
            lstIgnoredGeneratedProperties.Add("Collection size");
            lstIgnoredGeneratedProperties.Add("Midpoint");
            lstIgnoredGeneratedProperties.Add("FirstAngle");
            lstIgnoredGeneratedProperties.Add("CircularPanelAngle");
            lstIgnoredGeneratedProperties.Add("CenterAngle");
            lstIgnoredGeneratedProperties.Add("NavigationIcon");

            return lstIgnoredGeneratedProperties;
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the shared static tree, not a copy, so every caller sees the same object.
            return s_refStructure;
        }
        #endregion
    }
}
