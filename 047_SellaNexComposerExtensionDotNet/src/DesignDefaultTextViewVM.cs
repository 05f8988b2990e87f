/*
 * Sets up the default text part view, registered as "DefaultText", with a text-formatting property
 * layout and a gesture trigger. A static constructor builds one Appearance category holding ten
 * text properties, and GetStructureDefinition shares it with all instances. Unlike the other
 * views, DeclareCustomProperties, DeclareCustomAction and DeclareIgnoredGeneratedActions skip the
 * base and return new empty lists. As a result, this view declares no custom properties or actions
 * and lists no ignored generated action names. DeclareIgnoredGeneratedProperties only passes the
 * call on to the base, while DeclareCustomEventTrigger extends the base triggers with one
 * touch-gesture trigger.
 */
#region Using directives
using System;
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Services;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extension.DotNet.Triggers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Services;
#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Implement the <see cref="DesignDefaultTextViewVM"/> class.
    /// </summary>
    [DesignPartAssetViewDefinition(View = "DefaultText")]
    public class DesignDefaultTextViewVM : DesignPartAssetViewDefinitionVM
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignDefaultTextViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The service locator</param>
        public DesignDefaultTextViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        #endregion

        #region Properties

        #region Static

        /// <summary>
        /// Gets or sets the static structure definition.
        /// </summary>
        /// <value>The structure definition.</value>
        protected static PropertiesStructureDefinition s_refStructure;

        #endregion

        #endregion

        #region Methods

        #region Public
        /// <summary>
        /// Statics the constructor.
        /// </summary>
        static DesignDefaultTextViewVM()
        {
            // One Appearance category with the Text sub-category holds ten properties, from
            // content and font through bold, italic and underline styles to horizontal and
            // vertical alignment. Each id is the enum member's integer value and each name is the
            // same member's ToString, e.g. FontSize gives its number and "FontSize".
            CategoryStructureDefinition[] arrDefaultTextViewCategoryStructureDefinitions = 
            {
                new CategoryStructureDefinition
                (
                    PropertyPanelRational.POS_APPEARANCE,
                    PropertyPanelRational.TITLE_APPEARANCE,
                    PropertyPanelRational.ICON_APPEARANCE,
                    new SubCategoryStructureDefinition((int)DesignDefaultTextViewSubCategory.Text,PropertyPanelRational.TITLE_TEXT,
                                                            new PropertyStructureDefinition((int)DesignDefaultTextViewVMProperties.Text, DesignDefaultTextViewVMProperties.Text.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultTextViewVMProperties.Font, DesignDefaultTextViewVMProperties.Font.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultTextViewVMProperties.FontSize, DesignDefaultTextViewVMProperties.FontSize.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultTextViewVMProperties.FontColor, DesignDefaultTextViewVMProperties.FontColor.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultTextViewVMProperties.Bold, DesignDefaultTextViewVMProperties.Bold.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultTextViewVMProperties.Italic, DesignDefaultTextViewVMProperties.Italic.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultTextViewVMProperties.Underline, DesignDefaultTextViewVMProperties.Underline.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultTextViewVMProperties.LineWrap, DesignDefaultTextViewVMProperties.LineWrap.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultTextViewVMProperties.Alignment, DesignDefaultTextViewVMProperties.Alignment.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultTextViewVMProperties.VerticalAlignment, DesignDefaultTextViewVMProperties.VerticalAlignment.ToString())
                                                            )
                )
            };

            // Built once per type; every instance shares this structure.
            s_refStructure = new PropertiesStructureDefinition(arrDefaultTextViewCategoryStructureDefinitions);
        }

        /// <summary>
        /// Returns a fresh empty list without consulting the base, so no custom property
        /// definitions are declared for text views.
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<DesignPropertyDefinitionVM>();
        }

        /// <summary>
        /// Also skips the base: each call returns a new empty action list.
        /// </summary>
        public override List<SellaNex.Composer.Common.DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<SellaNex.Composer.Common.DesignActionDefinitionVM>();
       }

        #region Behavior

        #region Action

        /// <summary>
        /// Declares the ignored Generated properties.
        /// </summary>
        /// <returns>List of string.</returns>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Passes the call on unchanged, so the ignored generated properties are whatever the
            // base returns.
            return base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
        }

        /// <summary>
        /// Declares the ignored Generated actions.
        /// </summary>
        /// <returns>List of string.</returns>
        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Returns a new empty list rather than the base result, so any names the base would
            // list are dropped here.
            return new List<string>();
        }

        #endregion

        #region Trigger

        /// <summary>
        /// The base triggers plus one touch-gesture trigger appended at the end.
        /// </summary>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            // The base list is extended in place.
            List<DesignTriggerDefinitionVM> result = base.DeclareCustomEventTrigger(refComposite);


            // "GestureDetected" is resolved by name on Part and must match the wrapped event's
            // name.
            IFWEventInfo eventGestureDetected = refComposite.GetWrapperEventInfos(this.Part, "GestureDetected");
            // Uses this view's own services locator, as the ellipse, rectangle and image views do.
            result.Add(new DesignTouchGestureTriggerDefinitionVM(this.ServicesLocator, eventGestureDetected));
            return result;
        }

        #endregion

        #endregion
        /// <summary>
        /// Gets the structure definition of the properties.
        /// </summary>
        /// <returns>Structure of properties definition</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the single static structure built in the static constructor.
            return s_refStructure;
        }
        #endregion        
        #endregion
    }
}
