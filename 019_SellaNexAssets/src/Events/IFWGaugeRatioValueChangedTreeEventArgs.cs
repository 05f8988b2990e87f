/*
 * Defines the event arguments for the tree event "RatioValueChanged", which carry a gauge's new
 * ratio as a double. The constructor fixes the event key and stores the value, and the property's
 * attributes describe it to the composer.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Events
{
    public class IFWGaugeRatioValueChangedTreeEventArgs : IFWTreeEventArgs
    {
        public static IFWTreeEvent RATIO_VALUE_CHANGED = new IFWTreeEvent("RatioValueChanged", IFWRoutingMode.Unspecified);

        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 1)]
        [IFWComposer(DisplayedName = "Ratio Value", Category = " ", Description = "Indicates the ratio of gauge", IsBrowsable = true)]
        public double RatioValue
        {
            get;
            protected set;
        }

        public IFWGaugeRatioValueChangedTreeEventArgs(IFWTreeViewModel refSource, double dRatioValue)
            : base(RATIO_VALUE_CHANGED, refSource)
        {
            RatioValue = dRatioValue;
        }
    }
}
