/*
 * Contract for a container whose width and height can be read and set.
 */
namespace SellaNex.Assets.Containers
{
    public interface IIFWContainerWithSize
    {
        double Width { get; set; }
        double Height { get; set; }
    }
}
