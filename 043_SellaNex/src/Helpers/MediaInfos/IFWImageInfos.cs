/*
 * Holds an image's size and its orientation.
 */
namespace SellaNex.Helpers.MediaInfos
{
    using System.Windows;

    public class IFWImageInfos
    {
        public Size Size { get; set; }

        public PhotoOrientation Orientation { get; set; }
    }
}
