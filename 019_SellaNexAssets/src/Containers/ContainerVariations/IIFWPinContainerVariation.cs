/*
 * Container variation that lets a container be pinned. It exposes a pinned flag and an event
 * raised when that flag changes.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Variations;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers.ContainerVariations
{
    /// <summary>
    /// Shown in the composer as Pinnable and registered as the Pin variation.
    /// </summary>
    [IFWComposer(IsBrowsable = true, DisplayedName="Pinnable")]
    [IFWContainerVariationDefinition(Name="Pin")]
    public interface IIFWPinContainerVariation : IIFWContainerVariation
    {
        #region Properties

            bool IsPinned
            {
                get;
                set;
            }

        #endregion

        #region Events
        event IFWPropertyChangedEventHandler<bool> IsPinnedChanged;
        #endregion
    }
}
