/*
 * Holds one shared tree event for asking the application to close, routed by bubbling up from
 * where it is raised.
 */
#region

using SellaNex.MVVM.ViewModel.TreeViewModel;

#endregion

namespace SellaNex.Events
{
    public static class IFWCommonEvents
    {
        public static IFWTreeEvent CloseApplicationRequestedTreeEvent =
            new IFWTreeEvent("CloseApplicationRequested", IFWRoutingMode.Bubbling);
    }
}
