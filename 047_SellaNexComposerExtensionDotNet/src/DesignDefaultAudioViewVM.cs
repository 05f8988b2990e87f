/*
 * Defines the design-time view for the default audio part. A static layout groups playback
 * behavior, control visibility, and a separate audio category for "Duration" and "Position". Two
 * custom time triggers wrap the part's "ReachedTime" event, which is then dropped from the
 * generated triggers. Custom properties extend the base list with experience-style flags, and
 * editing goes through DefaultAudioViewEditionImpactor.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.DotNet.Triggers;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.Extensibility;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Binds this definition to the "DefaultAudio" asset view.
    /// </summary>
    [DesignPartAssetViewDefinitionAttribute(View = "DefaultAudio")]
    public class DesignDefaultAudioViewVM : DesignPartAssetViewDefinitionVM
    {
        #region Attributes

        /// <summary>
        /// Built once by the static constructor and shared by every instance.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        #endregion Attributes

        #region Constructors

        static DesignDefaultAudioViewVM()
        {
            // There are three categories. Behavior holds seven playback settings numbered 0 to 6.
            // Appearance holds the position-tracking bar and volume controller flags. The third
            // sits at POS_BEHAVIOR + 1, takes the audio title and no icon, and has one subcategory
            // with an empty title holding "Duration" and "Position".
            CategoryStructureDefinition[] arrBehaviorCategory = new CategoryStructureDefinition[]
            {
                new CategoryStructureDefinition(PropertyPanelRational.POS_BEHAVIOR,
                                                PropertyPanelRational.TITLE_BEHAVIOR,
                                                PropertyPanelRational.ICON_BEHAVIOR,
                    new SubCategoryStructureDefinition[] 
                    {
                        new SubCategoryStructureDefinition(0, PropertyPanelRational.TITLE_AUDIO, 
                          new PropertyStructureDefinition[] 
                          {
                              new PropertyStructureDefinition(0, "Autoplay"), 
                              new PropertyStructureDefinition(1, "AutoplayOnRewind"), 
                              new PropertyStructureDefinition(2, "PlayLoop"), 
                              new PropertyStructureDefinition(3, "BehaviorWhenEnded"),
                              new PropertyStructureDefinition(4, "PauseWhenHidden"),
                              new PropertyStructureDefinition(5, "Volume"),
                              new PropertyStructureDefinition(6, "Speed"),
                          }
                        ),
                    }
                ),

                new CategoryStructureDefinition(PropertyPanelRational.POS_APPEARANCE,
                                                PropertyPanelRational.TITLE_APPEARANCE,
                                                PropertyPanelRational.ICON_APPEARANCE,
                    new SubCategoryStructureDefinition[] 
                    {
                        new SubCategoryStructureDefinition(0, PropertyPanelRational.TITLE_CONTROLS, 
                          new PropertyStructureDefinition[] 
                          {
                              new PropertyStructureDefinition(1, "ShowPositionTrackingBar"), 
                              new PropertyStructureDefinition(2, "ShowVolumeController"), 
                          }
                        ),
                    }
                ),

                new CategoryStructureDefinition(PropertyPanelRational.POS_BEHAVIOR + 1,
                                                PropertyPanelRational.TITLE_AUDIO,
                                                null,
                    new SubCategoryStructureDefinition[] 
                    {
                        new SubCategoryStructureDefinition(0, string.Empty, 
                          new PropertyStructureDefinition[] 
                          {
                              new PropertyStructureDefinition(0, "Duration"), 
                              new PropertyStructureDefinition(1, "Position"), 
                          }
                        ),
                    }
                )
            };

            // Wraps the finished categories in the structure that GetStructureDefinition returns.
            s_refStructure = new PropertiesStructureDefinition(arrBehaviorCategory);
        }

        public DesignDefaultAudioViewVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        { }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Both triggers read the same "ReachedTime" wrapper event infos of Part and both receive
        /// "Audio". This means the time-changed trigger is driven by that event too.
        /// </summary>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            return new List<DesignTriggerDefinitionVM>()
            {
                new ReachedTimeTriggerDefinitionVM(ServicesLocator, refComposite.GetWrapperEventInfos(Part, "ReachedTime"), "Audio"),
                new TimeChangedTriggerDefinitionVM(ServicesLocator, refComposite.GetWrapperEventInfos(Part, "ReachedTime"), "Audio"),
            };
        }

        /// <summary>
        /// Adds "ReachedTime" to the base list, so the event is offered only through the two custom
        /// triggers above.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refComposite)
        {
            var labels = base.DeclareIgnoredGeneratedTriggers(refComposite);

            labels.Add("ReachedTime");

            return labels;
        }

        /// <summary>
        /// Calls base first and then appends, so properties declared by the base are kept. The
        /// Control and TITLE experience-style flags match the ones the abstract document view adds.
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refComposite)
        {
            var properties = base.DeclareCustomProperties(refComposite);

            properties.Add(new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator, StylablePropertyType.Control));
            properties.Add(new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator, StylablePropertyType.TITLE));
            return properties;
        }

        /// <summary>
        /// Returns the shared static layout, which is the same object for every instance.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }
        /// <summary>
        /// Creates a new DefaultAudioViewEditionImpactor on each call.
        /// </summary>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new DefaultAudioViewEditionImpactor();
        }

        #endregion Methods
    }
}
