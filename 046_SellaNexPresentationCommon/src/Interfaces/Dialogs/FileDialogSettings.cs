/*
 * Base settings for file dialogs. The constructor sets every string to empty instead of null and
 * turns on extension adding and both existence checks, which the save settings relax.
 */
namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
    public abstract class FileDialogSettings : IFileDialogSettings
    {
        #region Constructors
        public FileDialogSettings()
        {
            AddExtension = true;
            CheckFileExists = true;
            CheckPathExists = true;
            DefaultExt = string.Empty;
            FileName = string.Empty;
            // One empty entry, not an empty array, so FileNames[0] can be read before a dialog
            // fills it.
            FileNames = new[] { string.Empty };
            Filters = string.Empty;
            InitialDirectory = string.Empty;
            Title = string.Empty;
        }
        #endregion

        #region IFileDialogSettings Members

        public bool AddExtension { get; set; }

        public bool CheckFileExists { get; set; }

        public bool CheckPathExists { get; set; }

        public string DefaultExt { get; set; }

        public string FileName { get; set; }

        public string[] FileNames { get; set; }

        public string Filters { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// Not set in the constructor, so it starts false.
        /// </summary>
        public bool RestoreDirectory { get; set; }

        public string Title { get; set; }
        #endregion
    }
}
