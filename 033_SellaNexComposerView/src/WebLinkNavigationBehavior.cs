/*
 * Keeps a WebBrowser on its current page. Once a page is loaded, any navigation to a different URI
 * is cancelled, and http or https links are opened with the system's default handler instead.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Navigation;

namespace SellaNex.Composer.View
{
    public class WebLinkNavigationBehavior : Behavior<WebBrowser>
    {

        #region Overridden methods

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Navigating += OnNavigating;
        }

        #endregion

        #region Private Methods

        private void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {

            // The first navigation, while Source is still null, and navigation to the current
            // Source are let through.
            if (e.Uri != null && e.Uri != AssociatedObject.Source && AssociatedObject.Source != null)
            {
                // New link
                if (IsWebLink(e.Uri))
                    Process.Start(e.Uri.AbsoluteUri);
                // Cancel HTML contained link
                e.Cancel = true;
            }

        }

        private static bool IsWebLink(Uri uri)
        {
            // Relative URIs and other schemes, such as mailto or file, are only cancelled.
            return uri.IsAbsoluteUri
                && (string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

    }
}
