namespace SellaNex.Network
{
    /// <summary>
    /// A parameter sent with an IIFWRestClient request (see AddParameter).
    /// </summary>
    public class HttpParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
