namespace SellaNex.Network
{
    /// <summary>
    /// A header sent with an IIFWRestClient request.
    /// </summary>
    public class HttpHeader
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
