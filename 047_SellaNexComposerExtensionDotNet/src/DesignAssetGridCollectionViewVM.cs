/*
 * Describes the "Asset Grid" collection view to the composer's property panel. A static
 * constructor builds a tree of appearance and behavior categories that name the view's properties,
 * and GetStructureDefinition hands that one tree to every caller. The custom-property and
 * ignored-property declarations return the base class results unchanged. Edits are routed through
 * a new AssetGridViewEditionImpactor on each call. Name and Description supply the display texts.
 */
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.DotNet.Impactors;
using System.Collections.Generic;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using System.Windows;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Common.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// The View string here is "AssetGrid" with no space, while Name returns "Asset Grid". They are
    /// separate literals, so changing one does not change the other.
    /// </summary>
    [DesignPartCollectionViewDefinition(View = "AssetGrid")]
    public class DesignAssetGridCollectionViewVM : DesignSizedItemsCollectionViewVM
    {
        /// <summary>
        /// Written only by the static constructor and read by GetStructureDefinition, so all
        /// instances share one tree. A change made to it through any caller is seen by every
        /// instance.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        #region Constructors
        static DesignAssetGridCollectionViewVM()
        {
            // There are two top-level categories. Appearance holds collection, item and
            // background-style sub-categories, and behavior holds collection and item
            // sub-categories. Properties are referenced only by string name, so the compiler does
            // not check these names against any property.
            CategoryStructureDefinition[] arrCategories =
            {
                new CategoryStructureDefinition(null, PropertyPanelRational.TITLE_APPEARANCE, null,
                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_COLLECTION_APPEARANCE,
                    new PropertyStructureDefinition(100, "Axis"),
                    new PropertyStructureDefinition(101, "Rows"),
                    new PropertyStructureDefinition(102, "Columns"),
                    new PropertyStructureDefinition(103, "ScrollDirection"),
                    new PropertyStructureDefinition(104, "FillDirection"),
                    new PropertyStructureDefinition(105, "CenterJustify"),
                    new PropertyStructureDefinition(109, "ShowCurtainShadows")),
                    new SubCategoryStructureDefinition(2, PropertyPanelRational.TITLE_ITEM_APPEARANCE,
                    new PropertyStructureDefinition(106, "ItemWidth"),
                    new PropertyStructureDefinition(107, "ItemHeight"),
                    new PropertyStructureDefinition(108, "ItemSpacing"),
                    new PropertyStructureDefinition(111, "ShowIcons")),
                    new SubCategoryStructureDefinition(3, PropertyPanelRational.TITLE_APPEARANCE_BACKGROUND_STYLE,
                    new PropertyStructureDefinition(101, "BackgroundColor"),
                    new PropertyStructureDefinition(102, "ShowBorder"),
                    new PropertyStructureDefinition(103, "BackgroundOutlineColor"),
                    new PropertyStructureDefinition(104, "BackgroundRadius"),
                    new PropertyStructureDefinition(105, "BackgroundFlat"),
                    new PropertyStructureDefinition(106, "BackgroundShadow"))),

                new CategoryStructureDefinition(PropertyPanelRational.POS_BEHAVIOR, PropertyPanelRational.TITLE_BEHAVIOR, PropertyPanelRational.ICON_BEHAVIOR,
                    new SubCategoryStructureDefinition(null, PropertyPanelRational.TITLE_COLLECTION_BEHAVIOR,
                    new PropertyStructureDefinition(100, "ScrollBy"),
                    new PropertyStructureDefinition(101, "InitialScrollEffect"),
                    new PropertyStructureDefinition(102, "SoftMoveSpeed"),
                    new PropertyStructureDefinition(103, "Elasticity")),
                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_ITEM_BEHAVIOR,
                    new PropertyStructureDefinition(100, "IsItemsInteractionEnabled"),
                    new PropertyStructureDefinition(101, "ShowFeedback"),
                    new PropertyStructureDefinition(101, "DisplayThumbnails"),
                    new PropertyStructureDefinition(102, "IsTapEnabled"),
                    new PropertyStructureDefinition(103, "IsDragDropEnabled"),
                    new PropertyStructureDefinition(104, "ResizeRatioForOpenedItem"))) };

            // The runtime runs a static constructor once per type, before the first instance is
            // created or a static member is used. The tree therefore exists before
            // GetStructureDefinition can be called.
            s_refStructure = new PropertiesStructureDefinition(arrCategories);
        }

        public DesignAssetGridCollectionViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {

        }
        #endregion

        #region Properties
        public override string Name
        {
            get { return "Asset Grid"; }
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

        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Returns the base list unchanged; this override adds no properties of its own.
            return base.DeclareCustomProperties(refCompositeDefinition);
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Likewise passes the base list through, so no extra generated properties are ignored
            // for this view.
            return base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
        }

        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // A new impactor object is created on every call rather than cached.
            return new AssetGridViewEditionImpactor();
        }
        #endregion
    }
}
