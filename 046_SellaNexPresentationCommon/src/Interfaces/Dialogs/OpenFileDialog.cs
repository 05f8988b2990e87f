namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Proxy to the OpenFileDialog of WindowsForms
    /// </summary>
    public class OpenFileDialog : IDisposable
    {
        /// <summary>
        /// Copies settings once at construction; later changes to info do not reach the dialog.
        /// </summary>
        public OpenFileDialog(IOpenFileDialogSettings info)
        {
            this.Info = info;

            this.openFileDialog = new System.Windows.Forms.OpenFileDialog()
            {
                AddExtension = Info.AddExtension,
                CheckFileExists = Info.CheckFileExists,
                CheckPathExists = Info.CheckPathExists,
                DefaultExt = Info.DefaultExt,
                FileName = Info.FileName,
                Filter = Info.Filters,
                InitialDirectory = Info.InitialDirectory,
                RestoreDirectory = Info.RestoreDirectory,
                Multiselect = Info.Multiselection,
                Title = Info.Title
            };
        }

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            // Blocks until the user closes the dialog.
            System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();

            // Written back even on Cancel, so callers must check the returned result before
            // trusting FileName.
            this.Info.FileName = this.openFileDialog.FileName;
            this.Info.FileNames = this.openFileDialog.FileNames;

            return result;
        }

        System.Windows.Forms.OpenFileDialog openFileDialog;
        IOpenFileDialogSettings Info;

        #region IDisposable Members

        /// <summary>
        /// Disposes the current instance.
        /// </summary>
        /// <param name="disposing">Tells if called by Dispose or by the finalizer.</param> 
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path skips this because managed members may already have been
            // finalized.
            if (disposing && openFileDialog != null)
            {
                openFileDialog.Dispose();
                openFileDialog = null;
            }
        }

        /// <summary>
        /// Finalizes an instance of the class.
        /// </summary>
        ~OpenFileDialog()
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
