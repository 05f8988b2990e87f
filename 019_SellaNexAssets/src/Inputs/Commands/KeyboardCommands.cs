
namespace SellaNex.Assets.Inputs.Commands
{
    /// <summary>
    /// Keyboard input command
    /// </summary>
    public class IFWKeyboardInputCommand : IIFWKeyboardInputCommand
    {
        #region Properties

        /// <summary>
        /// Key name
        /// </summary>
        public string Key { get; set; }

        #endregion Properties
    }
    /// <summary>
    /// Keyboard input command
    /// </summary>
    public class IFWKeyboardKeyDownInputCommand : IIFWKeyboardInputCommand
    {
        #region Properties

        /// <summary>
        /// Key name
        /// </summary>
        public string Key { get; set; }

        #endregion Properties
    }
    /// <summary>
    /// Keyboard input command
    /// </summary>
    public class IFWKeyboardKeyUpInputCommand : IIFWKeyboardInputCommand
    {
        #region Properties

        /// <summary>
        /// Key name
        /// </summary>
        public string Key { get; set; }

        #endregion Properties
    }
}
