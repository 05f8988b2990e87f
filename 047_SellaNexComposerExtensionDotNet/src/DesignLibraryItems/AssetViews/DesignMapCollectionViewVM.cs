/*
 * Describes the "Map" collection view to the composer. A static constructor builds a panel layout
 * once and shares it across instances. Appearance covers the map provider, Bing Maps settings, the
 * viewport and item appearance; behavior covers map interaction, caching and item behavior. The
 * class pairs each custom declaration with an exclusion. It adds Tapped and DoubleTapped triggers
 * carrying coordinates and skips the generated ones, replaces the generated "SetMapViewport"
 * action with a custom one, and hides the generated "Viewport" property. Editing uses a
 * map-specific impactor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Extension.DotNet.Actions;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.Extension.DotNet.Triggers;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet.DesignLibraryItems.AssetViews
{
    [DesignPartCollectionViewDefinition(View = "Map")]
    public class DesignMapCollectionViewVM : DesignPartCollectionViewDefinitionVM
    {
        #region fields and properties
        /// <summary>
        /// Shared by all map instances; assigned once in the static constructor and returned as-is
        /// by GetStructureDefinition.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        /// <summary>
        /// Fixed to true, so spreading and alignment are always offered for this view.
        /// </summary>
        public override bool CanApplySpreadingOrAlignment
        {
            get
            {
                return true;
            }
        }

        public override string Name
        {
            get { return "Map"; }
        }

        public override string Description
        {
            get { return ""; }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Runs once per type before first use. The first subcategory in each category passes null
        /// where the others pass a number.
        /// </summary>
        static DesignMapCollectionViewVM()
        {
            var s_arrCategories = new[]
            {
                new CategoryStructureDefinition(
                    null,
                    PropertyPanelRational.TITLE_APPEARANCE,
                    null,
                    new SubCategoryStructureDefinition(
                        null,
                        PropertyPanelRational.TITLE_MAP_PROVIDER,
                        new PropertyStructureDefinition(0, "MapProvider"),
                        new PropertyStructureDefinition(1, "DisplayMode")),

                    new SubCategoryStructureDefinition(
                        1,
                        PropertyPanelRational.TITLE_BING_MAPS,
                        new PropertyStructureDefinition(1, "MapsAPIKey"),
                        new PropertyStructureDefinition(2, "Language")),

                    new SubCategoryStructureDefinition(
                        2,
                        PropertyPanelRational.TITLE_VIEWPORT,
                        new PropertyStructureDefinition(1, "Latitude"),
                        new PropertyStructureDefinition(2, "Longitude"),
                        new PropertyStructureDefinition(3, "Zoom")),

                    new SubCategoryStructureDefinition(
                        3,
                        PropertyPanelRational.TITLE_ITEM_APPEARANCE,
                        new PropertyStructureDefinition(111, "ShowIcons"))),

                new CategoryStructureDefinition(
                    PropertyPanelRational.POS_BEHAVIOR,
                    PropertyPanelRational.TITLE_BEHAVIOR,
                    PropertyPanelRational.ICON_BEHAVIOR,
                    new SubCategoryStructureDefinition(
                        null,
                        PropertyPanelRational.TITLE_MAP,
                        new PropertyStructureDefinition(0, "AllowTranslateMap"),
                        new PropertyStructureDefinition(10, "AllowScaleMap"),
                        new PropertyStructureDefinition(20, "IsDoubleTapToZoomEnabled"),
                        new PropertyStructureDefinition(30, "CacheType"),
                        new PropertyStructureDefinition(30, "IsFileCacheEnabled")),

                    new SubCategoryStructureDefinition(
                        1,
                        PropertyPanelRational.TITLE_ITEM_BEHAVIOR,
                        new PropertyStructureDefinition(100, "IsItemsInteractionEnabled"),
                        new PropertyStructureDefinition(101, "ShowFeedback"),
                        new PropertyStructureDefinition(101, "DisplayThumbnails"),
                        new PropertyStructureDefinition(102, "IsTapEnabled"),
                        new PropertyStructureDefinition(103, "IsDragDropEnabled"),
                        new PropertyStructureDefinition(104, "ResizeRatioForOpenedItem"))
                )
            };

            s_refStructure = new PropertiesStructureDefinition(s_arrCategories);
        }

        public DesignMapCollectionViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator) { }
        #endregion

        #region methods

        /// <summary>
        /// Returns the shared structure, not a per-instance copy.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// The generated "Viewport" property is dropped. Latitude, Longitude and Zoom stay on the
        /// panel under the viewport subcategory, and viewport changes go through the custom action
        /// below.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Extends the base exclusions, so anything the base already hides stays hidden.
            var refList = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);

            refList.Add("Viewport");

            return refList;
        }

        public override System.Collections.Generic.List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Unlike the flip chart and helix views, this one keeps the base triggers and appends
            // two more.
            var refFinalList = base.DeclareCustomEventTrigger(refCompositeDefinition);

            // Wraps the event infos that GetWrapperEventInfos returns for the collection part's
            // "Tapped" event, and exposes X, Y, Latitude and Longitude as the trigger's values.
            refFinalList.Add(new DesignTappedEventTriggerDefinition(ServicesLocator,
                                                                    refCompositeDefinition.GetWrapperEventInfos(PartEnumType.Collection, "Tapped"),
                                                                    PartEnumType.Collection,
                                                                    new List<string> { "X", "Y", "Latitude", "Longitude" }));

            // Same shape as the Tapped trigger, built from the "DoubleTapped" event infos with the
            // same four value names.
            refFinalList.Add(new DesignTappedEventTriggerDefinition(ServicesLocator,
                                                                    refCompositeDefinition.GetWrapperEventInfos(PartEnumType.Collection, "DoubleTapped"),
                                                                    PartEnumType.Collection,
                                                                    new List<string> { "X", "Y", "Latitude", "Longitude" }));

            return refFinalList;
        }

        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // "Tapped" and "DoubleTapped" are covered by the custom triggers above. "Scrolled" and
            // "ViewportChanged" are dropped without a custom replacement.
            var refFinalList = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            refFinalList.Add("Tapped");
            refFinalList.Add("DoubleTapped");
            refFinalList.Add("Scrolled");
            refFinalList.Add("ViewportChanged");

            return refFinalList;
        }

        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // A new list is started here rather than taken from the base, so base custom actions
            // are not included and only the viewport action is declared.
            var refFinalList = new List<DesignActionDefinitionVM>();

            refFinalList.Add(new DesignSetMapViewportActionDefinition(ServicesLocator));

            return refFinalList;
        }

        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Keeps the base exclusions and adds the generated counterpart of the custom viewport
            // action, so only the custom one is offered.
            List<string> refFinalList = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);

            refFinalList.Add("SetMapViewport");

            return refFinalList;
        }

        /// <summary>
        /// A new MapCollectionViewEditionImpactor on each call; editing behavior for the map lives
        /// there rather than in ControlsPropertiesViewImpactor.
        /// </summary>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new MapCollectionViewEditionImpactor();
        }
        #endregion
    }
}
