/*
 * Sets up the designer for the "YouTube" asset view. It supplies three things: the property-panel
 * layout, the custom event triggers and the list of generated triggers to hide. The framework
 * calls these overrides on an instance built with the services locator. The custom "ReachedTime"
 * trigger declared here stands in for the generated trigger of the same event name, which is why
 * that name is added to the ignored list.
 */
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extension.DotNet.Triggers;
using SellaNex.Composer.Utilities;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.SystemCore.Reflection;
using PropertyPanelRational=SellaNex.Composer.Common.Rational.PropertyPanelRational;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet.DesignInfos.PartDefinitions.AssetView
{
    [DesignPartAssetViewDefinition(View = "YouTube")]
    public class DesignYoutubeViewVM : DesignPartAssetViewDefinitionVM
    {
        #region attributes

        #region static

        #region static attributes

        /// <summary>
        /// Built once and shared by every instance. It holds one Behavior category with a single
        /// YouTube subcategory listing six properties in panel order, each keyed by its integer
        /// FWYoutubePlayer id and labelled by a string.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(new[] {
            new CategoryStructureDefinition(PropertyPanelRational.POS_BEHAVIOR, PropertyPanelRational.TITLE_BEHAVIOR,
                PropertyPanelRational.ICON_BEHAVIOR,
                    new[]{
                        new SubCategoryStructureDefinition((int)FWYoutubePlayer.Properties.Category.Youtube, 
                            PropertyPanelRational.TITLE_YOUTUBE,
                            new[]{
                                new PropertyStructureDefinition((int)FWYoutubePlayer.Properties.Youtube.AUTO_PLAY, "Autoplay"),
                                new PropertyStructureDefinition((int)FWYoutubePlayer.Properties.Youtube.AUTO_PLAY_ON_REWIND, "AutoplayOnRewind"),
                                new PropertyStructureDefinition((int)FWYoutubePlayer.Properties.Youtube.LOOP, "PlayLoop"),
                                new PropertyStructureDefinition((int)FWYoutubePlayer.Properties.Youtube.PAUSE_WHEN_HIDDEN, "PauseWhenHidden"),
                                new PropertyStructureDefinition((int)FWYoutubePlayer.Properties.Youtube.VOLUME, "Volume"),
                                new PropertyStructureDefinition((int)FWYoutubePlayer.Properties.Youtube.SPEED, "Speed")
                            })
                    }), 
        });

        #endregion
        #endregion
        #endregion

        #region constructors

        public DesignYoutubeViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        #endregion

        #region methods

        #region overridden methods

        /// <summary>
        /// Starts from an empty list rather than the base result, so only the three triggers added
        /// here are declared.
        /// </summary>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Declare customs triggers
            List<DesignTriggerDefinitionVM> customTriggers = new List<DesignTriggerDefinitionVM>();

            // Both time triggers are labelled "YouTube" and get their event info from the
            // composite for the "ReachedTime" event on this Part.
            customTriggers.Add(new
                ReachedTimeTriggerDefinitionVM(ServicesLocator,
                refCompositeDefinition.GetWrapperEventInfos(Part, "ReachedTime"),
                "YouTube"));

            customTriggers.Add(new
                TimeChangedTriggerDefinitionVM(ServicesLocator,
                refCompositeDefinition.GetWrapperEventInfos(Part, "ReachedTime"),
                "YouTube"));

            // Resolves the part's "GestureDetected" event so the touch gesture trigger can wrap
            // it.
            IFWEventInfo refGestureDetected = refCompositeDefinition.GetWrapperEventInfos(Part, "GestureDetected");

            customTriggers.Add(new DesignTouchGestureTriggerDefinitionVM(ServicesLocator, refGestureDetected));

            return customTriggers;
        }

        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Extends the base list instead of replacing it, so any names the base already hides
            // stay hidden.
            List<string> result = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);
            result.Add("ReachedTime"); // use ReachedTimeTrigger instead
            return result;
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the shared static layout, so callers must not modify it.
            return s_refStructure;
        }

        #endregion
        #endregion
    }
}
