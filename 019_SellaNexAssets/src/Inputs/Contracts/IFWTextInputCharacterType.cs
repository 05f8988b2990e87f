/*
 * Lists the character kinds a text input accepts: alphanumeric, alphabetic, numeric or email.
 */
using System.ComponentModel.Design;

namespace SellaNex.Assets.Inputs.Contracts
{
    public enum IFWTextInputCharacterType
    {
        Alphanumeric,
        Alphabetic,
        Numeric,
        Email
    }

}
