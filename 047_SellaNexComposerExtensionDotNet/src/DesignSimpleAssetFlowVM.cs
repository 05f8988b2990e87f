/*
 * Declares the default asset flow container for the composer's design surface. The attribute gives
 * the "AssetFlow/Default" path and the constructor supplies its conveyor icons. Three overrides
 * each extend a list from the base: Width and Height join the ignored generated properties. Four
 * drag-and-drop trigger definitions join the custom triggers, and their four names join the
 * ignored generated triggers, so the trigger pair must be edited together.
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

    [DesignPartContainerDefinition(Container = "AssetFlow/Default")]
    public class DesignSimpleAssetFlowVM : DesignPartContainerDefinitionVM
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

        public DesignSimpleAssetFlowVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // Unlike the group icons, this set uses separate Small, Big and plain keys, each with
            // its own Over variant for hover.
            IconsSet = new IconsSetDefinition()
            {
                Name = "Asset Flow",
                SmallIcon = "SmallIFWAssetConveyorIcon",
                SmallIconOver = "SmallIFWAssetConveyorIconOver",
                BigIcon = "BigIFWAssetConveyorIcon",
                BigIconOver = "BigIFWAssetConveyorIconOver",
                Icon = "IFWAssetConveyorIcon",
                IconOver = "IFWAssetConveyorIconOver"
            };
        }

        #endregion Constructor

        /// <summary>
        /// Returns the base list with "Width" and "Height" appended. A null list from the base
        /// would throw at the first Add, and a name already present would be listed twice.
        /// </summary>
        override public List<String> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<String> ltIgnoredGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);

            ltIgnoredGeneratedProperties.Add("Width");
            ltIgnoredGeneratedProperties.Add("Height");

            return ltIgnoredGeneratedProperties;
        }

        /// <summary>
        /// Appends one definition for each drag-and-drop event after the base triggers, each built
        /// only from ServicesLocator; refComposite is used only for the base call.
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
        /// The four names added here correspond one to one with the trigger definitions added in
        /// DeclareCustomEventTrigger: DroppedOver, DragEnter, DragLeave and DragStarted. Changing
        /// one list without the other breaks that pairing.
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
