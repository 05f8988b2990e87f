namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Proxy to the SaveFileDialog of WindowsForms
    /// </summary>
    public class SaveFileDialog : IDisposable
    {
        /// <summary>
        /// Settings are copied once; there is no Multiselect here because the save dialog has none.
        /// </summary>
        public SaveFileDialog(ISaveFileDialogSettings info)
        {
            this.info = info;
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog()
            {
                AddExtension = info.AddExtension,
                CheckFileExists = info.CheckFileExists,
                CheckPathExists = info.CheckPathExists,
                DefaultExt = info.DefaultExt,
                FileName = info.FileName,
                Filter = info.Filters,
                InitialDirectory = info.InitialDirectory,
                RestoreDirectory = info.RestoreDirectory,
                Title = info.Title
            };
        }

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            // Modal call; returns only when the user closes the dialog.
            System.Windows.Forms.DialogResult result = this.saveFileDialog.ShowDialog();

            // Copied back whatever the result, so a cancelled dialog still overwrites
            // info.FileName.
            this.info.FileName = this.saveFileDialog.FileName;
            this.info.FileNames = this.saveFileDialog.FileNames;

            return result;
        }

        System.Windows.Forms.SaveFileDialog saveFileDialog;
        ISaveFileDialogSettings info;

        #region IDisposable Members

        /// <summary>
        /// Disposes the current instance.
        /// </summary>
        /// <param name="disposing">Tells if called by Dispose or by the finalizer.</param> 
        protected virtual void Dispose(bool disposing)
        {
            // Setting the field to null makes a second Dispose call harmless.
            if (disposing && saveFileDialog != null)
            {
                saveFileDialog.Dispose();
                saveFileDialog = null;
            }
        }

        /// <summary>
        /// Finalizes an instance of the class.
        /// </summary>
        ~SaveFileDialog()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);  // To prevent useless calls of the finalizer (bad for performance),
                                        // as we implemented a public Dispose method.
        }

        #endregion
    }

}
