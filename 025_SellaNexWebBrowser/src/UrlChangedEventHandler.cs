/*
 * Handler signature taking the sender and a UrlEventArgs instance.
 */
namespace SellaNex.WebBrowser
{
    public delegate void UrlChangedEventHandler(object sender, UrlEventArgs e);
}
