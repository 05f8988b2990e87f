using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of the containers that a carousel collection view places; the carousel selects one of them.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Carousel container family")]
    public interface IIFWCarouselContainerFamily : IIFWContainerFamily
    {
        bool IsSelected { get; set; }

        event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;
    }
}
