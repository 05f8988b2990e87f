/*
 * Ways an event can be dispatched; the first three have values 0 to 2, and two later names are
 * aliases sharing a value.
 */
namespace SellaNex.Assets.Composites
{
    public enum IFWDispatchingModes
    {
        eDispatched = 0,
        eDispatchedOnce,
        eDispatchedUntilUsed,
        // Names the callers use for other ways of dispatching
        None,
        NonRemoteable,
        Tunnelling,
        /// <summary>
        /// Same value as Tunnelling, so the two compare equal.
        /// </summary>
        TUNNELINGUp = Tunnelling,
        BottomUp,
        Broadcast,
        Broadcasting = Broadcast,
        Browser,
        ByRoutedEventArgs,
        Centralized,
        DispatchToChildren,
        DispatchToDisplayZones,
        DispatchedByList,
        UI_THREAD,
        VISUAL
    }
}
