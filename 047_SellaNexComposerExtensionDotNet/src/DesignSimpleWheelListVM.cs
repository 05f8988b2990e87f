/*
 * Design-time view model for the container variant tagged WheelList/Default, shown under the
 * icon-set name Item Picker. It fixes the name and description and builds an icon set per
 * instance. It adds four hand-built drag triggers: DroppedOver, DragEnter, DragLeave and
 * DragStarted. The same four names are listed as ignored generated triggers. Unlike the timeline
 * variant, it does not override the structure definition.
 */
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet
{
	[DesignPartContainerDefinition(Container = "WheelList/Default")]
	public class DesignSimpleWheelListVM : Extensibility.DesignPartContainerDefinitionVM
    {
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
        public DesignSimpleWheelListVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            this.IconsSet = new IconsSetDefinition()
            {
                Name = "Item Picker",
                SmallIcon = "SmallIFWWheelListIcon",
                SmallIconOver = "SmallIFWWheelListIconOver",
                BigIcon = "BigIFWWheelListIcon",
                BigIconOver = "BigIFWWheelListIconOver",
                Icon = "IFWWheelListIcon",
                IconOver = "IFWWheelListIconOver"
            };
        }
        #endregion

		#region Overrides

		public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
		{
			// Base triggers are kept first and the four drag triggers are appended after them, in
			// a fixed order.
			var refEventsList = base.DeclareCustomEventTrigger(refComposite);
			refEventsList.Add(new DesignDroppedOverTriggerDefinitionVM(this.ServicesLocator));
			refEventsList.Add(new DesignDragEnterTriggerDefinitionVM(this.ServicesLocator));
			refEventsList.Add(new DesignDragLeaveTriggerDefinitionVM(this.ServicesLocator));
			refEventsList.Add(new DesignDragStartedTriggerDefinitionVM(this.ServicesLocator));
			return refEventsList;
		}

		public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refComposite)
		{
			// Each name here mirrors one trigger added in DeclareCustomEventTrigger. Adding or
			// removing a drag trigger means editing both methods together.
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
