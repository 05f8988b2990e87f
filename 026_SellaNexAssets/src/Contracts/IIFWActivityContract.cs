/*
 * Adds a two-state activity to the base contract. ActivityState holds Running or Stopped, Start
 * and Stop are the exposed commands, and ActivityStarted and ActivityStopped are direct-routed
 * tree events for observers.
 */
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Contracts
{
    /// <summary>
    /// This is version 1 of the interface; the property, events and methods all carry attributes so
    /// they are exposed through it.
    /// </summary>
    [IFWViewModelInterface(Version = 1, Description = "IIFWActivityContract")]
    public interface IIFWActivityContract : IIFWContract
    {
        // ActivityState 
        [IFWViewModelInterfaceProperty]
        IFWActivityStates ActivityState { get; set; }

        // Start activity
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent]
        event IFWTreeEventHandler ActivityStarted;

        // Stop activity
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent]
        event IFWTreeEventHandler ActivityStopped;

        /// <summary>
        /// Starts the activity.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Starts the activity.")]
        void Start();

        /// <summary>
        /// Stops the activity.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Stops the activity.")]
        void Stop();
    }
}
