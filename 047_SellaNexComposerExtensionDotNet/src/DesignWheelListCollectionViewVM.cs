using SellaNex.Composer.Common;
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

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Represents the collection view for the item picker.
    /// </summary>
    [DesignPartCollectionViewDefinition(View = "WheelList")]
    public class DesignWheelListCollectionViewVM : DesignPartCollectionViewDefinitionVM
    {
        /// <summary>
        /// Shared structure built once in the static constructor and returned to every instance.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        /// <summary>
        /// The attribute key "WheelList" differs from the displayed Name "Item Picker"; only the
        /// key binds this class to the view.
        /// </summary>
        static DesignWheelListCollectionViewVM()
        {
            // SelectedIndex uses 99 so it sorts ahead of the 100-based entries; Appearance has
            // null position and icon while Behavior uses the behaviour constants.
            CategoryStructureDefinition[] arrCategory = new CategoryStructureDefinition[]
            {
                new CategoryStructureDefinition(null, PropertyPanelRational.TITLE_APPEARANCE,                   null,                              new[] {
                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_COLLECTION_APPEARANCE, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(99,    "SelectedIndex"),        
                    }),
                    new SubCategoryStructureDefinition(2, PropertyPanelRational.TITLE_ITEM_APPEARANCE, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(100,    "ItemWidth"),  
                        new PropertyStructureDefinition(101,    "ItemHeight"),  
                        new PropertyStructureDefinition(102,    "ShowCurtainShadows"),                        
                        new PropertyStructureDefinition(104,    "ShowIcons"),
                    }),
                    new SubCategoryStructureDefinition(3, PropertyPanelRational.TITLE_APPEARANCE_BACKGROUND_STYLE, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(101,    "BackgroundColor"),   
                        new PropertyStructureDefinition(102,    "ShowBorder"),   
                        new PropertyStructureDefinition(103,    "BackgroundOutlineColor"),   
                        new PropertyStructureDefinition(104,    "BackgroundRadius"),   
                        new PropertyStructureDefinition(105,    "BackgroundFlat"),   
                    }),
                }),

                new CategoryStructureDefinition(PropertyPanelRational.POS_BEHAVIOR, PropertyPanelRational.TITLE_BEHAVIOR,  PropertyPanelRational.ICON_BEHAVIOR,  new[] {
                    new SubCategoryStructureDefinition(null, PropertyPanelRational.TITLE_COLLECTION_BEHAVIOR, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(104,    "InitialScrollEffect"),
                        new PropertyStructureDefinition(105,    "InitialRecenterTime"),
                        new PropertyStructureDefinition(106,    "RecenterTime"),                        
                        new PropertyStructureDefinition(107,    "SoftMoveSpeed"),                        
                        new PropertyStructureDefinition(108,    "Elasticity"),                        
                    }),
                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_ITEM_BEHAVIOR, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(100,    "IsItemsInteractionEnabled"),
                        new PropertyStructureDefinition(101,    "ShowFeedback"),  
                        new PropertyStructureDefinition(101,    "DisplayThumbnails"),  
                        new PropertyStructureDefinition(102,    "IsTapEnabled"),  
                        new PropertyStructureDefinition(103,    "IsDragDropEnabled"),
                        new PropertyStructureDefinition(104,    "ResizeRatioForOpenedItem"),
                    }),

                }),
            };

            // All instances share this one object, so it is never rebuilt per call.
            s_refStructure = new PropertiesStructureDefinition(arrCategory);
        }

        /// <summary>
        /// Gets name of collection view.
        /// </summary>
        public override string Name
        {
            get { return "Item Picker"; }
        }

        /// <summary>
        /// Gets description of collection view.
        /// </summary>
        public override string Description
        {
            get { return ""; }
        }

        public DesignWheelListCollectionViewVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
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
            // Both triggers use the key "ReachedIndex": the first fires on any index change, the
            // second only when the index equals the chosen int, which defaults to "1".
            return new System.Collections.Generic.List<DesignTriggerDefinitionVM>() {
                new DesignEventTriggerDefinitionVM(ServicesLocator, "ReachedIndex",
                    PartEnumType.ItemPickerCollection, "Index is changed",
                    "Raised when the index has changed.",
                    "Item Picker"),
                new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "ReachedIndex",
                    PartEnumType.ItemPickerCollection, "Index",
                    ComparisonConditionOperator.Equal,
                    "Reaches index",
                    "Raised when the specified index is reached.",
                    "Index", "", typeof(int), "1",
                    "Item Picker")
            };
        }

        /// <summary>
        /// Declare any trigger that might be generated by IFWComposerExtensionDesigner but should not by this C# companion for this collection view.
        /// </summary>
        /// <param name="refCompositeDefinition">The part containing the collection view for which we want to get the ignored trigger list.</param>
        /// <returns>A list containing all the custom triggers ignored for this collection view</returns>
        public override System.Collections.Generic.List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Adds to the base list so the base's own ignored triggers remain ignored.
            System.Collections.Generic.List<string> lstTriggersToIgnore = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);
            // Hides the generated ReachedIndex trigger because the two hand-written ReachedIndex
            // triggers replace it; without this both would appear.
            lstTriggersToIgnore.Add("ReachedIndex");

            return lstTriggersToIgnore;
        }
    }
}
