/*
 * Event arguments and handler delegate for the bubbling InputRequested tree event. Each instance
 * carries the IFWInputRequestContext passed to it, while the static InputRequestedEvent is shared
 * by every instance.
 */
namespace SellaNex.Assets.Inputs.EventArgs
{
    using SellaNex.MVVM.ViewModel.TreeViewModel;

    public delegate void IFWInputRequestedEventHandler(IFWTreeViewModel refSource, IFWInputRequestedEventArgs e);

    public class IFWInputRequestedEventArgs : IFWTreeEventArgs
    {
        public IFWInputRequestContext Context { get; set; }
        
        public IFWInputRequestedEventArgs(IFWTreeViewModel refSource, IFWInputRequestContext refRequestContext)
            : base(InputRequestedEvent, refSource)            
        {
            Context = refRequestContext;
        }

        public static IFWTreeEvent InputRequestedEvent = new IFWTreeEvent("InputRequested", IFWRoutingMode.Bubbling);
    }
}
