namespace SellaNex.Assets.Services
{
    /// <summary>
    /// Possible results of an URI request
    /// </summary>
    public enum IFWUriRequestResults
    {
        /// <summary>
        /// Only two outcomes, so callers get no partial or pending result.
        /// </summary>
        eSuccess,
        eError
    }
}
