/*
 * Design-time view model for the container variant tagged Timeline/Default. It supplies a fixed
 * name, an empty description, an icon set and a property layout taken from a static field. It adds
 * four drag-and-drop trigger definitions: DroppedOver, DragEnter, DragLeave and DragStarted.
 * DeclareIgnoredGeneratedTriggers lists those same four names as ignored. Any change to one
 * override must be mirrored in the other so each hand-built trigger and its ignored name stay
 * paired.
 */
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet
{
	[DesignPartContainerDefinition(Container = "Timeline/Default")]
	public class DesignSimpleTimelineVM : Extensibility.DesignPartContainerDefinitionVM
    {
        #region Fields

		/// <summary>
		/// Static, so one structure definition is shared by every instance. GetStructureDefinition
		/// returns it unchanged.
		/// </summary>
		protected static PropertiesStructureDefinition s_refStructure;
        #endregion

        #region Properties
        public override string Name
        {
            get { return "Default"; }
        }

        public override string Description
        {
            get { return ""; }
        }
        #endregion

        #region Constructor
        public DesignSimpleTimelineVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // Each instance gets its own icon set. The small, big and plain slots each pair a
            // normal name with an Over name.
            this.IconsSet = new IconsSetDefinition()
            {
                Name = "Timeline",
                SmallIcon = "SmallIFWTimelineIcon",
                SmallIconOver = "SmallIFWTimelineIconOver",
                BigIcon = "BigIFWTimelineIcon",
                BigIconOver = "BigIFWTimelineIconOver",
                Icon = "IFWTimelineIcon",
                IconOver = "IFWTimelineIconOver"
            };
        }
        #endregion

		#region Overrides
	
		public override PropertiesStructureDefinition GetStructureDefinition()
		{
			return s_refStructure;
		}

		public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
		{
			// Starts from the base list and appends to it. Base-declared triggers come first, then
			// the four drag triggers in this order.
			var refEventsList = base.DeclareCustomEventTrigger(refComposite);
			refEventsList.Add(new DesignDroppedOverTriggerDefinitionVM(this.ServicesLocator));
			refEventsList.Add(new DesignDragEnterTriggerDefinitionVM(this.ServicesLocator));
			refEventsList.Add(new DesignDragLeaveTriggerDefinitionVM(this.ServicesLocator));
			refEventsList.Add(new DesignDragStartedTriggerDefinitionVM(this.ServicesLocator));
			return refEventsList;
		}

		public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refComposite)
		{
			// These four names pair one-to-one with the four triggers appended in
			// DeclareCustomEventTrigger. Keep both methods matched when editing either.
			var triggerIgnored = base.DeclareIgnoredGeneratedTriggers(refComposite);

			//ignored events
			triggerIgnored.Add("DroppedOver");
			triggerIgnored.Add("DragEnter");
			triggerIgnored.Add("DragLeave");
			triggerIgnored.Add("DragStarted");
			return triggerIgnored;
		}

		#endregion

    }
}
