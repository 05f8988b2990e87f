namespace SellaNex.Network
{
    /// <summary>
    /// What an IIFWRestClient request ended with.
    /// </summary>
    public class IFWHttpResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Why the request failed; null when it completed.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
