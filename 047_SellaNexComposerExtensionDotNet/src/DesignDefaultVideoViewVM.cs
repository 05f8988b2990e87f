/*
 * Describes the DefaultVideo asset view for the designer. A shared static layout sorts the
 * playback settings under a Behavior category, and the poster and on-screen control settings under
 * an Appearance category. DeclareCustomEventTrigger builds two time-based triggers from the part's
 * ReachedTime event and a touch gesture trigger from GestureDetected.
 * DeclareIgnoredGeneratedTriggers adds ReachedTime to the base list, so the two trigger methods
 * name the same event and should be read together. DeclareCustomProperties extends the base
 * properties with background and label style options, and GetEditionImpactor hands out a fresh
 * DefaultVideoViewEditionImpactor on each call.
 */
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extensibility;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.Extension.DotNet.Triggers;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartAssetViewDefinition(View = "DefaultVideo")]
    public class DesignDefaultVideoViewVM : DesignPartAssetViewDefinitionVM
    {
        #region PROPERTIES DEFINITION

        /// <summary>
        /// Built once when the type is initialised and handed out as the same instance by every
        /// call to GetStructureDefinition. Every view model of this class therefore shares it, and
        /// a change made to it reaches all of them. Property names are plain strings and nothing
        /// here checks them against the part.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(
            new CategoryStructureDefinition(
                PropertyPanelRational.POS_BEHAVIOR,
                PropertyPanelRational.TITLE_BEHAVIOR,
                PropertyPanelRational.ICON_BEHAVIOR,
                new SubCategoryStructureDefinition(
                    0,
                    PropertyPanelRational.TITLE_VIDEO,
                    new PropertyStructureDefinition(0, "Autoplay"),
                    new PropertyStructureDefinition(1, "AutoplayOnRewind"),
                    new PropertyStructureDefinition(2, "PlayLoop"),
                    new PropertyStructureDefinition(3, "BehaviorWhenEnded"),
                    new PropertyStructureDefinition(4, "PauseWhenHidden"),
                    new PropertyStructureDefinition(5, "Volume"),
                    new PropertyStructureDefinition(6, "Speed"),
                    new PropertyStructureDefinition(7, "Duration"),
                    new PropertyStructureDefinition(8, "Position"))),
            new CategoryStructureDefinition(
                PropertyPanelRational.POS_APPEARANCE,
                PropertyPanelRational.TITLE_APPEARANCE,
                PropertyPanelRational.ICON_APPEARANCE,
                new SubCategoryStructureDefinition(
                    0,
                    PropertyPanelRational.TITLE_POSTER,
                    new PropertyStructureDefinition(1, "IdleImageType"),
                    new PropertyStructureDefinition(2, "InitialView"),
                    new PropertyStructureDefinition(3, "StartupVideoPosition")
                    ),
                new SubCategoryStructureDefinition(
                    1,
                    PropertyPanelRational.TITLE_CONTROLS,
                    new PropertyStructureDefinition(1, "ShowPositionTrackingBar"),
                    new PropertyStructureDefinition(2, "ShowVolumeController")
                ))
        );
        /// <summary>
        /// Adds no state of its own; all setup is left to the base constructor.
        /// </summary>
        public DesignDefaultVideoViewVM(IIFWServicesLocator refServicesLocator) : base (refServicesLocator)
        {
        }

        #endregion

        #region TRIGGER DEFINITION

        /// <summary>
        /// Builds a fresh list on every call and does not start from the base list. The list holds
        /// three triggers in a fixed order: reached-time, then time-changed, then touch gesture.
        /// </summary>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(
            DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<DesignTriggerDefinitionVM> refTriggerList = new List<DesignTriggerDefinitionVM>();

            // Wraps the part's ReachedTime event info and passes the string "Video" along with it.
            refTriggerList.Add(
                new ReachedTimeTriggerDefinitionVM(base.ServicesLocator,
                    refCompositeDefinition.GetWrapperEventInfos(Part, "ReachedTime")
                    , "Video"));
            refTriggerList.Add(
                new TimeChangedTriggerDefinitionVM(base.ServicesLocator,
                    refCompositeDefinition.GetWrapperEventInfos(Part, "ReachedTime")
                    , "Video"));

            /// GestureDetected
            var eventInfo = refCompositeDefinition.GetWrapperEventInfos(Part, "GestureDetected");
            refTriggerList.Add(new DesignTouchGestureTriggerDefinitionVM(base.ServicesLocator, eventInfo));

            return refTriggerList;
        }

        /// <summary>
        /// Starts from the base list and appends ReachedTime, the event whose info
        /// DeclareCustomEventTrigger already wraps in custom triggers. The list returned by the
        /// base is extended in place and then returned.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedTriggers(
            DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> refIgnoredTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);
            refIgnoredTriggers.Add("ReachedTime");

            return refIgnoredTriggers;
        }

        #endregion

        #region PROPERTIES DEFINITION

        /// <summary>
        /// Keeps every property from the base and appends two experience-style entries, BACKGROUND
        /// first and then LABEL. The locator comes from the composite here, not from this view
        /// model.
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refComposite)
        {
            List<DesignPropertyDefinitionVM> refPropertyList = base.DeclareCustomProperties(refComposite);

            refPropertyList.Add(new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator,
                StylablePropertyType.BACKGROUND));
            refPropertyList.Add(new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator,
                StylablePropertyType.LABEL));
            return refPropertyList;
        }

        #endregion

        #region IPROPERTIESVIEWDEFINITION METHODS

        /// <summary>
        /// Hands back the shared static layout rather than a copy.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        #endregion

        /// <summary>
        /// Creates a new impactor on every call; no instance is cached.
        /// </summary>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new DefaultVideoViewEditionImpactor();
        }
    }
}
