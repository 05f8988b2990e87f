// Stands in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog of the Windows API Code
// Pack (the common open dialog, also used as a folder picker). This stand-in shows the Windows
// Forms folder browser when IsFolderPicker is set, otherwise the Windows Forms open file dialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }

        public string Title { get; set; }

        public bool RestoreDirectory { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// The chosen folder or file, set when ShowDialog returns Ok.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (FolderBrowserDialog refDialog = new FolderBrowserDialog())
                {
                    refDialog.Description = Title;
                    if (!string.IsNullOrEmpty(InitialDirectory))
                    {
                        refDialog.SelectedPath = InitialDirectory;
                    }
                    if (refDialog.ShowDialog() != DialogResult.OK)
                    {
                        return CommonFileDialogResult.Cancel;
                    }
                    FileName = refDialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }

            using (OpenFileDialog refDialog = new OpenFileDialog())
            {
                refDialog.Title = Title;
                refDialog.RestoreDirectory = RestoreDirectory;
                if (!string.IsNullOrEmpty(InitialDirectory))
                {
                    refDialog.InitialDirectory = InitialDirectory;
                }
                if (refDialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = refDialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
