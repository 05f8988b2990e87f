/*
 * Input command that adds a key, held as a string.
 */
namespace SellaNex.Assets.Inputs.Commands
{
    public interface IIFWKeyboardInputCommand : IIFWInputCommand
    {
        #region Public properties

        string Key { get; set; }

        #endregion
    }
}
