/*
 * Describes the "Helix 3D" collection view to the composer. It builds on
 * DesignSizedItemsCollectionViewVM rather than directly on DesignPartCollectionViewDefinitionVM. A
 * static constructor builds the panel layout once. It has appearance subcategories for the helix
 * itself and for its items (width, height, angular pace, vertical offset), and behavior
 * subcategories for navigation timing, gestures and item feedback. Like the flip chart view, it
 * declares its own two "ReachedIndex" triggers, asks the base to skip generating that trigger, and
 * uses a controls impactor for editing.
 */
using System;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartCollectionViewDefinition(View = "Helix 3D")]
    public class DesignHelix3DCollectionViewVM : DesignSizedItemsCollectionViewVM
    {
        #region fields and properties
        /// <summary>
        /// Shared by every helix instance and filled only by the static constructor; a mutation
        /// made through GetStructureDefinition reaches all instances.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        public override string Name
        {
            get { return "Helix"; }
        }

        public override string Description
        {
            get { return ""; }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Runs once per type before first use. The appearance category passes null for position
        /// and icon, while the behavior category uses the POS_BEHAVIOR and ICON_BEHAVIOR values.
        /// </summary>
        static DesignHelix3DCollectionViewVM()
        {
            var s_arrCategories = new[]
            {
                new CategoryStructureDefinition(
                    null,
                    PropertyPanelRational.TITLE_APPEARANCE,
                    null,
                    new SubCategoryStructureDefinition(
                        1,
                        PropertyPanelRational.TITLE_COLLECTION_APPEARANCE,
                        new PropertyStructureDefinition(99, "Index"),
                        new PropertyStructureDefinition(100, "HelixOrientation"),
                        new PropertyStructureDefinition(101, "Diameter"),
                        new PropertyStructureDefinition(102, "Depth"),
                        new PropertyStructureDefinition(103, "ViewAngle"),
                        new PropertyStructureDefinition(104, "ShowBackgroundImage"),
                        new PropertyStructureDefinition(105, "BackgroundImage")),
                    new SubCategoryStructureDefinition(
                        2,
                        PropertyPanelRational.TITLE_ITEM_APPEARANCE,
                        new PropertyStructureDefinition(1, "ItemWidth"),
                        new PropertyStructureDefinition(2, "ItemHeight"),
                        new PropertyStructureDefinition(3, "AngularPace"),
                        new PropertyStructureDefinition(4, "VerticalOffset"))),

                new CategoryStructureDefinition(
                    PropertyPanelRational.POS_BEHAVIOR,
                    PropertyPanelRational.TITLE_BEHAVIOR,
                    PropertyPanelRational.ICON_BEHAVIOR,
                    new SubCategoryStructureDefinition(
                        0,
                        PropertyPanelRational.TITLE_COLLECTION_BEHAVIOR,
                        new PropertyStructureDefinition(103, "RecenterTime"),
                        new PropertyStructureDefinition(104, "NavigationTime"),
                        new PropertyStructureDefinition(105, "SoftMoveSpeed"),
                        new PropertyStructureDefinition(106, "CanRotateWithGestures")),
                    new SubCategoryStructureDefinition(
                        1,
                        PropertyPanelRational.TITLE_ITEM_BEHAVIOR,
                        new PropertyStructureDefinition(101, "ShowFeedback")))
            };

            s_refStructure = new PropertiesStructureDefinition(s_arrCategories);
        }

        public DesignHelix3DCollectionViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator) { }
        #endregion

        #region methods
        /// <summary>
        /// Hands back the one cached structure rather than a copy.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// A new list is built on each call and the base is not consulted, so these two are the
        /// only declared triggers. Both bind to the collection part's "ReachedIndex" event and are
        /// grouped as "Helix", matching Name rather than the attribute's "Helix 3D". The
        /// conditional one fires when "Index" equals an int-typed parameter written as "1".
        /// </summary>
        public override System.Collections.Generic.List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new System.Collections.Generic.List<DesignTriggerDefinitionVM>
                {
                    new DesignEventTriggerDefinitionVM(ServicesLocator, "ReachedIndex",
                                                       PartEnumType.Collection,
                                                       "Index is changed",
                                                       "Raised when the index has changed.", "Helix"),

                    new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "ReachedIndex",
                                                                  PartEnumType.Collection,
                                                                  "Index", ComparisonConditionOperator.Equal,
                                                                  "Reaches index",
                                                                  "Raised when the specified index is reached.",
                                                                  "Index", "", typeof(int), "1",
                                                                  "Helix")
                };
        }

        /// <summary>
        /// Used to generate only once triggers when visualizations are collection
        /// </summary>
        public override System.Collections.Generic.List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base list is extended, not replaced, so base exclusions still apply.
            System.Collections.Generic.List<string> refFinalList = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            // Suppresses the generated trigger for the same event name the two custom triggers
            // use, so it is not offered twice.
            refFinalList.Add("ReachedIndex");

            return refFinalList;
        }

        /// <summary>
        /// A fresh ControlsPropertiesViewImpactor on each call, the same kind the flip chart view
        /// uses.
        /// </summary>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new Common.Impactors.ControlsPropertiesViewImpactor();
        }
        #endregion
    }
}
