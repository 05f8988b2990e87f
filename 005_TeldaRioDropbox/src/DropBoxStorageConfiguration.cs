using DropNet.Models;

namespace TeldaRio.Dropbox
{
    /// <summary>
    /// Bearer-style credential with its own version and type, kept apart from the older login pairs
    /// so a saved configuration can hold either sign-in style.
    /// </summary>
    public class OAuthToken
    {
        //
        // Summary:
        //     Gets or sets the version.
        //
        // Value:
        //     The version.
        public int Version { get; set; }
        //
        // Summary:
        //     Gets or sets the token.
        //
        // Value:
        //     The token.
        public string Token { get; set; }
        //
        // Summary:
        //     Gets or sets the type.
        //
        // Value:
        //     The type.
        public string Type { get; set; }
    }

    /// <summary>
    /// Plain holder with no checks; any property may be null when that sign-in step has not
    /// happened.
    /// </summary>
    public class DropBoxStorageConfiguration
    {
        /// <summary>
        /// Temporary login from the older flow, exchanged for AccessToken once the user approves.
        /// </summary>
        public UserLogin RequestToken
        {
            get;
            set;
        }

        public UserLogin AccessToken
        {
            get;
            set;
        }

        public OAuthToken OAuth2Token
        {
            get;
            set;
        }
    }
}
