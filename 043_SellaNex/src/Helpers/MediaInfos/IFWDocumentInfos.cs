/*
 * Holds a document's size and its page count.
 */
namespace SellaNex.Helpers.MediaInfos
{
    using System.Windows;

    public class IFWDocumentInfos
    {
        public Size Size { get; set; }

        public int PagesCount { get; set; }
    }
}
