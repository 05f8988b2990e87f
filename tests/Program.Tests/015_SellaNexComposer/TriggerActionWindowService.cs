using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace Program.Tests
{
    // The window service that action editors resolve when they are built; the tests only need it registered.
    internal class TriggerActionWindowService : ITriggerActionWindowService
    {
        public DesignTriggerVM Trigger { get; set; }
        public bool IsMinimized { get; set; }
        public bool IsTimelineVisible { get; set; }
        public event IFWPropertyChangedEventHandler<bool> IsTimelineVisibleChanged { add { } remove { } }
        public IFWDelegateCommand ShowTimeline { get; set; }
        public IFWDelegateCommand HideTimeline { get; set; }
        public IFWDelegateCommand ToggleTimeline { get; set; }
    }
}
