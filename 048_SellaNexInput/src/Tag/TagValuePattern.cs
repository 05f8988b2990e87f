/*
 * An internal enum with two tag value pattern choices: Specific and Any.
 */
namespace SellaNex.Input.Tag
{
    internal enum TagValuePattern
    {
        Specific, Any
    }
}
