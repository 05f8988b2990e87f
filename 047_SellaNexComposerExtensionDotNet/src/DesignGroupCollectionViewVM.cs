/*
 * Describes the "Group" collection view to the composer. Its panel layout is a single appearance
 * category with a 3D-mode subcategory and an item-behavior subcategory, built once and shared by
 * every instance. It reports that it can be ungrouped and can take spreading or alignment. Editing
 * uses a group-specific impactor, and triggers come unchanged from the base.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartCollectionViewDefinition(View = "Group")]
    public class DesignGroupCollectionViewVM : DesignPartCollectionViewDefinitionVM
    {
        #region fields and properties
        protected static PropertiesStructureDefinition s_refStructure;

        public override string Name
        {
            get { return "Group"; }
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Fixed to true, so this view always allows ungrouping whatever its contents.
        /// </summary>
        public override bool CanBeUnGrouped
        {
            get
            {
                return true;
            }
        }

        public override bool CanApplySpreadingOrAlignment
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Runs once per type. The first subcategory gets an empty title, and "ShowFeedback" sits
        /// in an item-behavior subcategory inside the appearance category rather than in a behavior
        /// category.
        /// </summary>
        static DesignGroupCollectionViewVM()
        {
            var s_arrCategories = new[]
            {
                new CategoryStructureDefinition(
                    null,
                    PropertyPanelRational.TITLE_APPEARANCE,
                    null,
                    new SubCategoryStructureDefinition(
                        0,"",
                        new PropertyStructureDefinition(0, "IsIn3DMode")),

                    new SubCategoryStructureDefinition(30, PropertyPanelRational.TITLE_ITEM_BEHAVIOR, 
                        new PropertyStructureDefinition(0, "ShowFeedback"))
                )
            };

            s_refStructure = new PropertiesStructureDefinition(s_arrCategories);
        }

        public DesignGroupCollectionViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator) { }
        #endregion

        #region methods

        /// <summary>
        /// Unlike the flip chart and helix views, which use ControlsPropertiesViewImpactor, this
        /// view returns a new GroupViewEditionImpactor on each call.
        /// </summary>
        public override Common.Interfaces.IPropertiesViewImpactor GetEditionImpactor()
        {
            return new GroupViewEditionImpactor();
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// Only passes through to the base, so the group view declares exactly the base triggers.
        /// </summary>
        public override System.Collections.Generic.List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            return base.DeclareCustomEventTrigger(refComposite);
        }
        #endregion
    }
}
