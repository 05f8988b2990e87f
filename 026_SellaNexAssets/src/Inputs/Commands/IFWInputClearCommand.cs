/*
 * An input command type with no members of its own.
 */
namespace SellaNex.Assets.Inputs.Commands
{
    public class IFWInputClearCommand : IIFWInputCommand {}
}
