using System;

namespace SellaNex.Assets.Inputs.Commands
{
    /// <summary>
    /// Insert a string in the evaluation stack.
    /// </summary>
    public class IFWInputInsertStringCommand : IIFWInputCommand
    {
        /// <summary>
        /// Represents the gesture name 
        /// sent by a meta-gesture such as RollOut when its
        /// start event is caught...
        /// </summary>
        public String Value
        {
            // Holds the text that this command inserts.
            get;
            set;
        }

        public IFWInputInsertStringCommand()
        {

        }
    }
}
