namespace SellaNex.Assets.Inputs.Commands
{
    /// <summary>
    /// A command that an input visual sends to the object that requested the input (insert a
    /// text, clear, a key...).
    /// </summary>
    public interface IIFWInputCommand
    {
    }
}
