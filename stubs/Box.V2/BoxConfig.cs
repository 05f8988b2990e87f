// Stands in for Box.V2.Config.BoxConfig of the Box.V2 SDK: the application's keys and the page
// where a user approves it.
using System;

namespace Box.V2.Config
{
    public class BoxConfig
    {
        public BoxConfig(string clientId, string clientSecret, Uri redirectUri)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            RedirectUri = redirectUri;
        }

        public string ClientId { get; private set; }
        public string ClientSecret { get; private set; }
        public Uri RedirectUri { get; private set; }

        public Uri AuthCodeUri
        {
            get
            {
                return new Uri(string.Format("https://account.box.com/api/oauth2/authorize?response_type=code&client_id={0}&redirect_uri={1}",
                    Uri.EscapeDataString(ClientId ?? ""), Uri.EscapeDataString(RedirectUri == null ? "" : RedirectUri.ToString())));
            }
        }
    }
}
