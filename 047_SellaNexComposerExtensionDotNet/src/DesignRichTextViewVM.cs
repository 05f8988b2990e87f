namespace SellaNex.Composer.Extension.DotNet
{
    using System.Collections.Generic;
    using SellaNex.Composer.Common;
    using SellaNex.Composer.Common.Rational;
    using SellaNex.Composer.Extensibility;
    using SellaNex.Composer.Extensibility.Attributes;
    using SellaNex.Composer.PropertiesManagement;
    using SellaNex.SystemCore.Reflection;

    /// <summary>
    /// RichText view declaration
    /// </summary>
    [DesignPartAssetViewDefinition(View = "DefaultRichText")]
    public class DesignRichTextViewVM : DesignPartAssetViewDefinitionVM
    {
        #region Data

        /// <summary>
        /// Property structure for this asset view
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;
        #endregion

        /// <summary>
        /// .cctor
        /// </summary>
        static DesignRichTextViewVM()
        {
            // Only one property is listed, and its name comes from the rich text property
            // definition's constant, so renaming that constant keeps this entry in step.
            var categoryStructureDefinitionArray = new[]
                                          {
                                              // Appearance category
                                              new CategoryStructureDefinition(
                                              PropertyPanelRational.POS_APPEARANCE,
                                              PropertyPanelRational.TITLE_APPEARANCE,
                                              PropertyPanelRational.ICON_APPEARANCE,
                                              new SubCategoryStructureDefinition(
                                                0,
                                                PropertyPanelRational.TITLE_TEXT,
                                                new PropertyStructureDefinition(0, DesignRichTextPropertyDefinitionVM.PROPERTY_NAME)
                                                )
                                              )
                                          };
            // This is built once and shared by all rich text views.
            s_refStructure = new PropertiesStructureDefinition(categoryStructureDefinitionArray);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignRichTextViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">Services Locator</param>
        public DesignRichTextViewVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Declare the Custom Actions which belongs to the Part
        /// </summary>
        /// <param name="refCompositeDefinition">Not used</param>
        /// <returns>The collection of CustomAction definitions</returns>
        public override System.Collections.Generic.List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base actions are not included, so this view declares no custom actions at all.
            var refResult = new List<DesignActionDefinitionVM>();

            // The list is always empty and is a new instance on each call.
            return (refResult);
        }

        /// <summary>
        /// Return a collection of generated actions of the part which are ignored by :
        /// --> generic mechanism of Input Model Definition
        /// (only concerning the default Input Model Definition)
        /// </summary>
        /// <param name="refCompositeDefinition">Not used</param>
        /// <returns>List of action names</returns>
        public override System.Collections.Generic.List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Unlike text input, the base list is not used here, so no generated actions are
            // ignored for this view.
            var refResult = new List<string>();

            // The list is always empty, so every generated action stays in the generic mechanism.
            return (refResult);
        }

        /// <summary>
        /// Declare the Custom Event Triggers which belongs to the Part
        /// </summary>
        /// <param name="refComposite">The composite definition</param>
        /// <returns>The collection of CustomEventTrigger definitions</returns>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            // The base triggers are kept, and the gesture trigger is added after them, the same
            // way as in the linear gauge view.
            var refResult = base.DeclareCustomEventTrigger(refComposite);

            // "GestureDetected" must be the name of an event on the wrapped part.
            IFWEventInfo refEventInfo = refComposite.GetWrapperEventInfos(this.Part, "GestureDetected");
            refResult.Add(new DesignTouchGestureTriggerDefinitionVM(this.ServicesLocator, refEventInfo));

            // The list holds the base triggers plus one gesture trigger.
            return refResult;
        }

        /// <summary>
        /// Get the structure of Properties supported
        /// </summary>
        /// <returns>A list of properties</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // This returns the shared static structure.
            return s_refStructure;
        }
    }
}
