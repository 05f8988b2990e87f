using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
    /// <summary>
    /// Interface to the result of a folder browser dialog
    /// </summary>
    public interface IFolderBrowserResult
    {
        /// <summary>
        /// The dialog result selection
        /// </summary>
        string SelectedPath { get; set; }

        /// <summary>
        /// The dialog result
        /// </summary>
        DialogResult Result { get; set; }
    }
}
