/*
 * Declares the default carousel container for the composer's design surface under the
 * "Carousel/Default" path, with carousel icons set in the constructor. Three overrides extend base
 * lists. The ignored generated properties gain Width and Height. The custom triggers gain four
 * drag-and-drop definitions, and the ignored generated triggers gain those four names. The last
 * two overrides form a pair that must change together.
 */
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using System;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    #region VM

    [DesignPartContainerDefinition(Container = "Carousel/Default")]
    public class DesignSimpleCarouselVM : DesignPartContainerDefinitionVM
    {
        #region Public properties

        public override String Name
        {
            get { return "Default"; }
        }

        public override String Description
        {
            get { return ""; }
        }

        #endregion Public properties

        #region Constructor

        public DesignSimpleCarouselVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // Small, big and default sizes each get their own key, paired with an Over key for the
            // hover state.
            IconsSet = new IconsSetDefinition()
            {
                Name = "Carousel",
                SmallIcon = "SmallIFWCarouselIcon",
                SmallIconOver = "SmallIFWCarouselIconOver",
                BigIcon = "BigIFWCarouselIcon",
                BigIconOver = "BigIFWCarouselIconOver",
                Icon = "IFWCarouselIcon",
                IconOver = "IFWCarouselIconOver"
            };
        }

        #endregion Constructor

        /// <summary>
        /// The base list comes back with "Width" and "Height" appended; a null base result would
        /// throw at the first Add.
        /// </summary>
        override public List<String> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<String> ltIgnoredGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);

            ltIgnoredGeneratedProperties.Add("Width");
            ltIgnoredGeneratedProperties.Add("Height");

            return ltIgnoredGeneratedProperties;
        }

        /// <summary>
        /// Adds the dropped-over, drag-enter, drag-leave and drag-started definitions after the
        /// base triggers. Only ServicesLocator is passed, and refComposite serves the base call
        /// only.
        /// </summary>
        override public List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            List<DesignTriggerDefinitionVM> ltCustomsEventTriggers = base.DeclareCustomEventTrigger(refComposite);

            ltCustomsEventTriggers.Add(new DesignDroppedOverTriggerDefinitionVM(ServicesLocator));
            ltCustomsEventTriggers.Add(new DesignDragEnterTriggerDefinitionVM(ServicesLocator));
            ltCustomsEventTriggers.Add(new DesignDragLeaveTriggerDefinitionVM(ServicesLocator));
            ltCustomsEventTriggers.Add(new DesignDragStartedTriggerDefinitionVM(ServicesLocator));

            return ltCustomsEventTriggers;
        }

        /// <summary>
        /// These four names mirror the four definitions added in DeclareCustomEventTrigger.
        /// List.Add keeps duplicates, so a name the base already returns appears twice.
        /// </summary>
        public override List<String> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refComposite)
        {
            List<String> ltIgnoredGeneratedTriggers = base.DeclareIgnoredGeneratedTriggers(refComposite);

            ltIgnoredGeneratedTriggers.Add("DroppedOver");
            ltIgnoredGeneratedTriggers.Add("DragEnter");
            ltIgnoredGeneratedTriggers.Add("DragLeave");
            ltIgnoredGeneratedTriggers.Add("DragStarted");

            return ltIgnoredGeneratedTriggers;
        }
    }

    #endregion VM
}
