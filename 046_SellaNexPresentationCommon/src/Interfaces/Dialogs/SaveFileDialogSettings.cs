/*
 * Save dialog settings keep the base defaults, except that the chosen file need not already exist.
 */
namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
    public class SaveFileDialogSettings : FileDialogSettings, ISaveFileDialogSettings
    {
        #region Constructors
        public SaveFileDialogSettings()
        {
            CheckFileExists = false;
        }
        #endregion
    }
}
