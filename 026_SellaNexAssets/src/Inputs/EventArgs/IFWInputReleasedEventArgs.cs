/*
 * Event arguments for the bubbling InputReleased tree event, raised from a tree view model source
 * and carrying the requestor passed at construction.
 */
namespace SellaNex.Assets.Inputs.EventArgs
{
    using SellaNex.MVVM.ViewModel.TreeViewModel;

    public class IFWInputReleasedEventArgs : IFWTreeEventArgs
    {
        public IIFWInputRequestor Requestor { get; set; }

        public IFWInputReleasedEventArgs(IFWTreeViewModel refSource, IIFWInputRequestor refRequestor)
            : base(InputReleasedEvent, refSource) 
        {
            Requestor = refRequestor;
        }

        public static IFWTreeEvent InputReleasedEvent = new IFWTreeEvent("InputReleased", IFWRoutingMode.Bubbling);
    }
}
