/*
 * Declares the linear gauge asset view, registered under the view name "Linear Gauge" by its
 * attribute. The static constructor builds one property layout for the type, and
 * GetStructureDefinition hands that same shared object to every instance.
 * DeclareCustomEventTrigger keeps whatever triggers the base declares and appends a touch gesture
 * trigger. That trigger is bound to the part's "GestureDetected" event, which is resolved through
 * the composite passed in.
 */
namespace SellaNex.Composer.Extension.DotNet
{
	using SellaNex.Composer.Common;
	using SellaNex.Composer.Common.Rational;
	using SellaNex.Composer.Extensibility;
	using SellaNex.Composer.Extensibility.Attributes;
	using SellaNex.Composer.PropertiesManagement;
	using SellaNex.SystemCore.Reflection;

    /// <summary>
    /// Linear gauge view declaration
    /// </summary>
    [DesignPartAssetViewDefinition(View = "Linear Gauge")]
    public class DesignLinearGaugeViewVM : DesignPartAssetViewDefinitionVM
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
        static DesignLinearGaugeViewVM()
        {
            // One Appearance category with two subcategories. The image subcategory, at 0, holds
            // the empty and full gauge sources. The "Linear Gauge" subcategory, at 1, holds the
            // ratio value, empty value, full value and direction mode. The property numbers run 0
            // to 5 and do not restart between the two subcategories.
            var categoryStructureDefinitionArray = new[]
                                          {
                                              // Appearance category
                                              new CategoryStructureDefinition(
                                              PropertyPanelRational.POS_APPEARANCE,
                                              PropertyPanelRational.TITLE_APPEARANCE,
                                              PropertyPanelRational.ICON_APPEARANCE,
                                              new SubCategoryStructureDefinition(
                                                0,
                                                PropertyPanelRational.TITLE_IMAGE,
                                                new PropertyStructureDefinition(0, "SourceEmptyGauge"),
                                                new PropertyStructureDefinition(1, "SourceFullGauge")
                                                ),
                                              // Linear gauge
                                              new SubCategoryStructureDefinition(
                                                1,
                                                "Linear Gauge",
                                                new PropertyStructureDefinition(2, "RatioValue"),
                                                new PropertyStructureDefinition(3, "EmptyValue"),
                                                new PropertyStructureDefinition(4, "FullValue"),
                                                new PropertyStructureDefinition(5, "GaugeDirectionMode")
                                                )
                                              )
                                          };
            // A static constructor runs once per type before first use, so every gauge view
            // instance shares this single structure.
            s_refStructure = new PropertiesStructureDefinition(categoryStructureDefinitionArray);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignLinearGaugeViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">Services Locator</param>
        public DesignLinearGaugeViewVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Declare the Custom Event Triggers which belongs to the Part
        /// </summary>
        /// <param name="refComposite">The composite definition</param>
        /// <returns>The collection of CustomEventTrigger definitions</returns>
        public override System.Collections.Generic.List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            // Starting from the base list keeps the inherited triggers; the gesture trigger is
            // added after them.
            var refResult = base.DeclareCustomEventTrigger(refComposite);

            // Resolves the event by its string name on this view's Part, so the literal must match
            // the event name that the part wrapper exposes.
            IFWEventInfo refEventInfo = refComposite.GetWrapperEventInfos(this.Part, "GestureDetected");
            // The new trigger definition uses this view's services locator.
            refResult.Add(new DesignTouchGestureTriggerDefinitionVM(this.ServicesLocator, refEventInfo));

            // Returns the list the base produced, now one entry longer.
            return refResult;
        }

        /// <summary>
        /// Get the structure of Properties supported
        /// </summary>
        /// <returns>A list of properties</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // No copy is made: every caller receives the same static object.
            return s_refStructure;
        }
    }
}
