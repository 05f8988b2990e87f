/*
 * Describes the Pinboard collection view to the composer. A static constructor builds the
 * property-panel layout once per type: an appearance category with the item shadow, and a behavior
 * category with feedback, background filter and soft-move settings. GetStructureDefinition hands
 * that single shared structure to every instance. Otherwise the class reports a fixed name and an
 * empty description, allows ungrouping and spreading or alignment, and leaves trigger declaration
 * to the base class.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Common.Interfaces;


namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartCollectionViewDefinition(View = "Pinboard")]
    public class DesignPinboardCollectionViewVM : DesignPartCollectionViewDefinitionVM
    {
        /// <summary>
        /// Built once by the static constructor and returned by every instance, so any change made
        /// to this object is seen by all Pinboard views.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        public override string Name
        {
            get { return "Pinboard"; }
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Both capability flags are fixed to true for every Pinboard instance, whatever its
        /// content.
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

        /// <summary>
        /// Runs once, before the first instance is created or any static member is read, so the
        /// layout is ready before GetStructureDefinition can be called.
        /// </summary>
        static DesignPinboardCollectionViewVM()
        {
            CategoryStructureDefinition[] arrCategory = new CategoryStructureDefinition[]
            {
                new CategoryStructureDefinition(null, PropertyPanelRational.TITLE_APPEARANCE,                   null,                              new[] {
                    new SubCategoryStructureDefinition(0, PropertyPanelRational.TITLE_ITEM_APPEARANCE, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(109,    "ItemShadow"),
                    }),
                }),

                new CategoryStructureDefinition(PropertyPanelRational.POS_BEHAVIOR, PropertyPanelRational.TITLE_BEHAVIOR,  PropertyPanelRational.ICON_BEHAVIOR,  new[] {
                    new SubCategoryStructureDefinition(null, PropertyPanelRational.TITLE_ITEM_BEHAVIOR, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(106,    "ShowFeedback"), 
                        new PropertyStructureDefinition(103,    "BackgroundFilterOnMaximize"),  
                    }),
                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_SOFT_MOVE, new PropertyStructureDefinition[] {
                        new PropertyStructureDefinition(100,    "AllowSoftMove"),            
                        new PropertyStructureDefinition(101,    "SoftMoveLinearSpeed"),                
                        new PropertyStructureDefinition(102,    "SoftMoveAngularSpeed"),                  
                    }),

                }),
            };

            s_refStructure = new PropertiesStructureDefinition(arrCategory);
        }

        public DesignPinboardCollectionViewVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {

        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            // Adds no triggers of its own: the result is exactly what the base class declares for
            // the given composite.
            return base.DeclareCustomEventTrigger(refComposite);
        }
    }
}
