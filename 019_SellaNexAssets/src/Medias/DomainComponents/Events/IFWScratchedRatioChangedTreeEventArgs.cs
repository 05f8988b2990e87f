using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Medias.DomainComponents.Events
{
    /// <summary>
    /// Class reprensenting the scratched ratio event
    /// </summary>
    public class IFWScratchedRatioChangedTreeEventArgs : IFWTreeEventArgs
    {

        /// <summary>
        /// Event that inform the new ratio after removed
        /// </summary>
        public static IFWTreeEvent SCRATCHED_RATIO_CHANGED = new IFWTreeEvent("ScratchedRatioChanged", IFWRoutingMode.Bubbling);


        /// <summary>
        /// Property that return the ratio of scratched image / whole image.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = " ", IsBrowsable = true, Description = "Indicates the percentage of scratched surface compared to the whole card surface.", DisplayedName = "Scratched percentage")]
        public int ScratchedPercentage { get; protected set; }

        /// <summary>
        /// Event that inforn that the image has been scratch
        /// </summary>
        /// <param name="refSource">the source</param>
        /// <param name="nScratchedRatio">the new ratio</param>
        public IFWScratchedRatioChangedTreeEventArgs(IFWTreeViewModel refSource, int nScratchedRatio) : base(SCRATCHED_RATIO_CHANGED, refSource)
        {
            // The value is stored exactly as it is given, with no clamping. A reader can see any
            // int here, including values below 0 or above 100. It is only settable from this class
            // or a subclass, so it stays fixed once the event is raised.
            this.ScratchedPercentage = nScratchedRatio;
        }
    }
}
