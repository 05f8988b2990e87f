/*
 * Result codes passed to a data-retrieved callback; the default is eSuccess.
 */
namespace SellaNex.Assets.Contracts
{
    public enum GetDataResults
    {
        eSuccess,
        eConnexionError,
        eOutOfRange,
        Failure
    }
}
