/*
 * Event data for a tree event that reports a date. Every instance is tied to the shared
 * REACHED_DATE descriptor, which the constructor hands to the base class together with the source
 * view model.
 */
using System;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public class IFWReachedDateTreeEventArgs : IFWTreeEventArgs
    {
        public static IFWTreeEvent REACHED_DATE = new Composites.IFWDispatchableTreeEvent("ReachedDate",
                IFWRoutingMode.Cascading, Composites.IFWDispatchingModes.Browser);
        /// <summary>
        /// The setter is protected, so only this class and its subclasses can change the date after
        /// construction.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the date time.", DisplayedName = "Date", Category = " ",
            IsBrowsable = true)]
        public DateTime Date { get; protected set; }

        public IFWReachedDateTreeEventArgs(IFWTreeViewModel refSource, DateTime refReachedDate)
            : base(REACHED_DATE, refSource)
        {
            Date = refReachedDate;
        }
    }
}
