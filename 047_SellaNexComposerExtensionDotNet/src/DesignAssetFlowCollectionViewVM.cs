/*
 * Describes the Asset Flow collection view to the composer at design time. A static constructor
 * builds one property-panel layout, and every instance hands it out through
 * GetStructureDefinition. The overrides supply the display name, two index triggers, the list of
 * generated triggers to ignore, and a fresh ControlsPropertiesViewImpactor for editing. Property
 * declaration and instance management come from DesignSizedItemsCollectionViewVM, which adds the
 * experience-style property; this class passes those lists through unchanged.
 */
using System.Collections.Generic;
using SellaNex.Assets.Collections;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Impactors;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Rational;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// The attribute's View value is "AssetFlow", while Name returns "Asset Flow". They are
    /// separate strings, so changing one does not change the other.
    /// </summary>
    [DesignPartCollectionViewDefinition( View = "AssetFlow" )]
    public class DesignAssetFlowCollectionViewVM : DesignSizedItemsCollectionViewVM
    {

        #region Statics

        /// <summary>
        /// Shared layout built once by the static constructor. It is one object shared by all
        /// instances, because GetStructureDefinition returns this same reference every time.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        /// <summary>
        /// A static constructor runs once, before the type is first used, so the layout is built
        /// once rather than once per instance.
        /// </summary>
        static DesignAssetFlowCollectionViewVM()
        {

            // There are two categories. Appearance is given a null first argument and a null icon,
            // and holds sub-categories 1, 2 and 3. Behavior is placed by
            // PropertyPanelRational.POS_BEHAVIOR with its icon, and holds a sub-category with a
            // null number followed by sub-category 1. Each entry pairs a number, such as 99 to 111
            // here, with a property name. The names are plain strings, so a renamed property is
            // not caught by the compiler and must be updated here by hand.
            List<CategoryStructureDefinition> l_arrCategories =
            new List<CategoryStructureDefinition>   {
                 new CategoryStructureDefinition( null,
                                                  PropertyPanelRational.TITLE_APPEARANCE,
                                                  null,
                                                  new List<SubCategoryStructureDefinition>
                        { 
                            new SubCategoryStructureDefinition( 1,
                                                                PropertyPanelRational.TITLE_COLLECTION_APPEARANCE,
                                                                new List<PropertyStructureDefinition>  
                                                                { 
                                                                    new PropertyStructureDefinition(99, "SelectedIndex"),
                                                                    new PropertyStructureDefinition(100, "CurtainAperture"),
                                                                    new PropertyStructureDefinition(101, "WingSpan"),
                                                                    new PropertyStructureDefinition(102, "ExpansionFactor"),
                                                                    new PropertyStructureDefinition(103, "MaxVisibleItems"),
                                                                    new PropertyStructureDefinition(104, "ShowCurtainShadows" ),
                                                                } ),
                            new SubCategoryStructureDefinition( 2,
                                                                PropertyPanelRational.TITLE_ITEM_APPEARANCE,
                                                                new List<PropertyStructureDefinition>  
                                                                { 
                                                                    new PropertyStructureDefinition(100, "ItemWidth"),
                                                                    new PropertyStructureDefinition(101, "ItemHeight"),
                                                                    new PropertyStructureDefinition(111, "ShowIcons"),
                                                                } ),
                            new SubCategoryStructureDefinition( 3,
                                                                PropertyPanelRational.TITLE_APPEARANCE_BACKGROUND_STYLE,
                                                                new List<PropertyStructureDefinition>  
                                                                { 
                                                                    new PropertyStructureDefinition(101, "BackgroundColor"),
                                                                    new PropertyStructureDefinition(102, "ShowBorder"),
                                                                    new PropertyStructureDefinition(103, "BackgroundOutlineColor"),
                                                                    new PropertyStructureDefinition(104, "BackgroundRadius"),
                                                                    new PropertyStructureDefinition(105, "BackgroundFlat"),
                                                                    new PropertyStructureDefinition(106, "BackgroundShadow"),
                                                                } ),
                        } ),
                 new CategoryStructureDefinition( PropertyPanelRational.POS_BEHAVIOR,
                                                  PropertyPanelRational.TITLE_BEHAVIOR,
                                                  PropertyPanelRational.ICON_BEHAVIOR,
                                                  new List<SubCategoryStructureDefinition>
                        { 
                            new SubCategoryStructureDefinition( null,
                                                                PropertyPanelRational.TITLE_COLLECTION_BEHAVIOR,
                                                                new List<PropertyStructureDefinition>  
                                                                { 
                                                                    new PropertyStructureDefinition(100, "InitialFocusItem"),
                                                                    new PropertyStructureDefinition(101, "NumberOfItemsInFocus"),
                                                                    new PropertyStructureDefinition(102, "SwipeSensitivityThreshold"),
                                                                    new PropertyStructureDefinition(103, "ScrollBy"),
                                                                    new PropertyStructureDefinition(104, "InitialScrollEffect"),
                                                                    new PropertyStructureDefinition(105, "InitialRecenterTime"),
                                                                    new PropertyStructureDefinition(106, "RecenterTime"),
                                                                    new PropertyStructureDefinition(107, "SoftMoveSpeed"),
                                                                    new PropertyStructureDefinition(108, "Elasticity"),
                                                                } ),
                            new SubCategoryStructureDefinition( 1,
                                                                PropertyPanelRational.TITLE_ITEM_BEHAVIOR,
                                                                new List<PropertyStructureDefinition>  
                                                                { 
                                                                    new PropertyStructureDefinition(100, "IsItemsInteractionEnabled"),
                                                                    new PropertyStructureDefinition(101, "ShowFeedback"),
                                                                    new PropertyStructureDefinition(101, "DisplayThumbnails"),
                                                                    new PropertyStructureDefinition(102, "IsTapEnabled"),
                                                                    new PropertyStructureDefinition(103, "IsDragDropEnabled"),
                                                                    new PropertyStructureDefinition(104, "ResizeRatioForOpenedItem" ),
                                                                } ),
                        } ),
            };

            // Wraps the category list into the single structure that GetStructureDefinition
            // returns.
            s_refStructure =
                            new PropertiesStructureDefinition( l_arrCategories );
        
        }

        #endregion

        #region DesignPartCollectionViewDefinitionVM Members

        /// <summary>
        /// Display name for this view. The same text is used as the layout string of both triggers
        /// in DeclareCustomEventTrigger.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Asset Flow";
            }
        }

        /// <summary>
        /// No description text: this returns the empty string, as the base class does.
        /// </summary>
        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Only forwards the services locator to the base. The ServicesLocator property read in
        /// DeclareCustomEventTrigger is inherited from there.
        /// </summary>
        public DesignAssetFlowCollectionViewVM( IIFWServicesLocator refServicesLocator )
            : base( refServicesLocator )
        {
        }

        /// <summary>
        /// Returns the shared static layout instead of building a new one, so repeated calls are
        /// cheap and all return the same reference.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        #endregion

        #region DesignCollectionView Members

        /// <summary>
        /// Adds nothing here. The list comes back as DesignSizedItemsCollectionViewVM built it,
        /// which already includes the experience-style property definition.
        /// </summary>
        public override List<DesignPropertyDefinitionVM>
        DeclareCustomProperties( DesignCompositeDefinitionVM refCompositeDefinition )
        {
            List<DesignPropertyDefinitionVM> l_arrResult =
                base.DeclareCustomProperties( refCompositeDefinition );
            return l_arrResult;
        }

        /// <summary>
        /// Declares two triggers that share the name "ReachedIndex". The first is a plain event
        /// raised when the index changes. The second is a conditional trigger that compares the
        /// Index property with Equal against a right operand typed as int, with the default "1".
        /// With that default, it fires when Index becomes 1. A new list is built on each call.
        /// </summary>
        public override List<DesignTriggerDefinitionVM>
        DeclareCustomEventTrigger( DesignCompositeDefinitionVM refCompositeDefinition )
        {
            return new List<DesignTriggerDefinitionVM>
            {
                new DesignEventTriggerDefinitionVM( ServicesLocator, // ServiceLocator
                                                    "ReachedIndex", // Rename
                                                    PartEnumType.Design, // DesignRuntime
                                                    "Index is changed", // DisplayName
                                                    "Raised when the index has changed.", //DisplayDescription
                                                    "Asset Flow", //Layout
                                                    "" ), // Icon

                new DesignConditionalEventTriggerDefinitionVM( ServicesLocator, // ServiceLocator
                                                                "ReachedIndex", // Rename
                                                                PartEnumType.Design, // DesignRuntime
                                                                "Index", //PropertyName
                                                                ComparisonConditionOperator.Equal,
                                                                "Reaches index", // DisplayName
                                                                "Raised when the specified index is reached.", //DisplayDescription
                                                                "Index", //RightOperand name
                                                                "", // ValueTypeName
                                                                typeof( int ),
                                                                "1",
                                                                "Asset Flow", //Layout
                                                                "" ), // Icon
                
            };
        }

        /// <summary>
        /// Passes the base list through unchanged, so no generated properties are hidden beyond
        /// those the base class names.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedProperties(
                                                DesignCompositeDefinitionVM refCompositeDefinition )
        {
            List<string> l_arrResult =
                base.DeclareIgnoredGeneratedProperties( refCompositeDefinition );
            return l_arrResult;
        }

        /// <summary>
        /// Adds "ReachedIndex" to the base list, so a generated trigger with that name is ignored;
        /// both custom triggers declared above use the same name. List.Add does not check for
        /// duplicates, so the name appears twice if the base list already holds it.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedTriggers(
                                                DesignCompositeDefinitionVM refCompositeDefinition )
        {
            List<string> l_arrResult =
                base.DeclareIgnoredGeneratedTriggers( refCompositeDefinition );

            l_arrResult.Add( "ReachedIndex" );

            return l_arrResult;
        }

        /// <summary>
        /// Returns a new ControlsPropertiesViewImpactor on every call, so each caller gets its own
        /// instance and no impactor state is shared.
        /// </summary>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new ControlsPropertiesViewImpactor();
        }

        #endregion
    }
}
