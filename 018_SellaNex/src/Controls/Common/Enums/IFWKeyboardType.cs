/*
 * Names the keyboard input types: None, AlphaNumeric, AlphaOnly and NumericOnly.
 */
namespace SellaNex.Controls.Common.Enums
{
    public enum IFWKeyboardType
    {
        None,
        AlphaNumeric,
        AlphaOnly,
        NumericOnly
    }
}
