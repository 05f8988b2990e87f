using SellaNex.MVVM.ViewModel;
using System;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// CommandEventArgs.
    /// </summary>
    public class CommandEventArgs : EventArgs
    {
        /// <summary>
        /// string name of delegate command.
        /// </summary>
        public string strName;

        /// <summary>
        /// IFWDelegateCommand.
        /// </summary>
        public IFWDelegateCommand refCommandToBeAdded;

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandEventArgs()
        {
        }
    }
}
