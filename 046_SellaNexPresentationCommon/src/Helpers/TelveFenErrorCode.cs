/*
 * Six error codes whose underlying values run from zero to five in declaration order.
 */
namespace SellaNex.Presentation.Common.Helpers
{
    public enum TelveFenErrorCode
    {
        Code_10001,
        Code_10002,
        Code_10003,
        Code_10004,
        Code_10005,
        Code_10006
    }
}
