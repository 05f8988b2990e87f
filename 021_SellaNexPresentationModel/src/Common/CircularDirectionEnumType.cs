/*
 * Enumerates two circular directions, Openning and Closing, without explicit values.
 */
namespace SellaNex.Presentation.Model.Common
{
    public enum CircularDirectionEnumType
    {
        Openning,
        Closing
    }
}
