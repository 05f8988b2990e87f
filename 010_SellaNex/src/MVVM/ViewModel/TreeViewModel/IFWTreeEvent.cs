/*
 * Identifies a routed tree event by name and routing mode; IFWTreeEventManager looks up handlers
 * both by this object and by its Name, and chooses the walk from RoutingMode.
 */
namespace SellaNex.MVVM.ViewModel.TreeViewModel
{
    public class IFWTreeEvent
    {
        public string Name
        {
            get;
            protected set;
        }

        public IFWRoutingMode RoutingMode
        {
            get;
            protected set;
        }

        public IFWTreeEvent(string strName, IFWRoutingMode eRoutingMode)
        {
            this.Name = strName;
            this.RoutingMode = eRoutingMode;
        }
    }
}
