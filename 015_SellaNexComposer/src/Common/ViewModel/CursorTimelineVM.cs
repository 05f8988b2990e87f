/*
 * Configures an action timeline view model for the cursor: on construction it puts the time
 * position at the timeline's shared reference date and fixes the total duration at one second.
 */
#region Using Directives

using System;

using SellaNex.Composer.Common.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Services;


using SellaNex.MVVM.ViewModel;

#endregion Using Directives

namespace SellaNex.Composer.Common.ViewModel
{
    public class CursorTimelineVM : AbstractActionTimelineVM
    {
        public CursorTimelineVM(IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refModel)
            : base(refServicesLocator, refModel)
        {
            TimePosition = ActionsTimelineEditionVM.TIMELINE_DATE_REFERENCE;
            TotalDuration = new TimeSpan(0, 0, 1);
        }
    }
}
