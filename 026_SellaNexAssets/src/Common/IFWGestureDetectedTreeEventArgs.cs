/*
 * Event data for a detected gesture, always tied to one shared tree event that cascades through
 * the tree and is dispatched once.
 */
using System;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Composites;

namespace SellaNex.Assets.Common
{
    public class IFWGestureDetectedTreeEventArgs : IFWTreeEventArgs
    {
        [IFWComposerAttribute(Description = "Type of detected gesture",
                               DisplayedName = "Type",
                               Category = " ",
                               IsBrowsable = true)]
        [IFWViewModelInterfaceProperty()]
        public string GestureName { get; private set; }

        /// <summary>
        /// Always passes GestureDetectedTreeEvent to the base, so callers cannot choose the routed
        /// event, unlike the tapped-event args.
        /// </summary>
        public IFWGestureDetectedTreeEventArgs(IFWTreeViewModel source, string gestureName)
            : base(GestureDetectedTreeEvent, source)
        {
            GestureName = gestureName;
        }

        /// <summary>
        /// Static field initializers run before the field is first read, so the constructor above
        /// sees this value even though it is declared later in the class.
        /// </summary>
        public static IFWTreeEvent GestureDetectedTreeEvent = new IFWDispatchableTreeEvent("GestureDetected",
                                                                                            IFWRoutingMode.Cascading,
                                                                                            IFWDispatchingModes.eDispatchedOnce);
    }
}
