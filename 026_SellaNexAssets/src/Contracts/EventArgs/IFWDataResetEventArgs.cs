/*
 * Defines a bubbling tree event argument that signals a whole-data reset; it carries only its
 * source and no indices or counts.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Contracts.EventArgs
{
    /// <summary>
    /// Its type string is "DataChanged", not "DataReset", so handlers matching on EventType must
    /// use that string.
    /// </summary>
    public class IFWDataResetEventArgs : IFWTreeEventArgs
    {
        public static IFWTreeEvent Event = new IFWTreeEvent(EventType, IFWRoutingMode.Bubbling);

        #region Event Constants
        public const string EventType = "DataChanged";
        #endregion

        #region Constructor
        public IFWDataResetEventArgs(IFWTreeViewModel refSource)
                : base(Event, refSource)
        {
        } 
        #endregion
    }
}
