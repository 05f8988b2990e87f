/*
 * Adds a multiple-selection switch, off by default, to the base file dialog settings.
 */
namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
    public class OpenFileDialogSettings : FileDialogSettings, IOpenFileDialogSettings
    {
        #region IOpenFileDialogSettings Members

        public bool Multiselection { get; set; }
        #endregion
    }
}
