using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.Triggers.EventTriggers
{
    /// <summary>
    /// The tree events that event triggers handle apart (tap and gesture listeners, shown and
    /// hidden raised by the source itself), matched by the name they are raised under.
    /// </summary>
    public static class IFWEventTriggers
    {
        public static IFWTreeEvent Tapped { get { return IFWAbstractViewVM.TappedTreeEvent; } }

        public static IFWTreeEvent DoubleTapped { get { return IFWAbstractViewVM.DoubleTappedTreeEvent; } }

        public static IFWTreeEvent GestureDetected { get { return IFWGestureDetectedTreeEventArgs.GestureDetectedTreeEvent; } }

        public static IFWTreeEvent Shown { get { return IFWContainerVM.ShownTreeEvent; } }

        public static IFWTreeEvent Hidden { get { return IFWContainerVM.HiddenTreeEvent; } }
    }
}
