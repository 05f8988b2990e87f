namespace TeldaRio.Box
{
    /// <summary>
    /// Settings for the Box provider, serialized to XML as the storage configuration string: the
    /// authorization page, the code the user's approval gave, and the OAuth session it was traded for.
    /// </summary>
    public class BoxStorageConfiguration
    {
        public string AuthorizationUrl { get; set; }
        public string AccessCode { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
        public string TokenType { get; set; }
    }
}
