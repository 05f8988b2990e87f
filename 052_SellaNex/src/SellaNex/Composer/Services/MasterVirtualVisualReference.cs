using SellaNex.Assets.Assets;

namespace SellaNex.Composer.Services
{
    public class MasterVirtualVisualReference
    {
        /// <summary>
        /// Gets or sets the virtual asset wrapping a visual
        /// </summary>
        public IFWAssetVM VirtualAsset { get; set; }
        /// <summary>
        /// How many clients use VirtualAsset; the setter accepts any value, including zero or
        /// negative.
        /// </summary>
        public int ClientCount { get; set; }
    }
}
