using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{

    /// <summary>
    /// Interface to the file dialog settings, this interface offer the properties used when opening a file 
    /// </summary>
    public interface IFileDialogSettings
    {
        /// <summary>
        /// Gets or sets if the file extension is dispayed on saving in the textbox
        /// </summary>
        bool AddExtension { get; set; }

        /// <summary>
        /// Gets or sets if check if the file exists before opening it
        /// </summary>
        bool CheckFileExists { get; set; }

        /// <summary>
        /// Gets or sets if check if the path exists before opening it
        /// </summary>
        bool CheckPathExists { get; set; }

        /// <summary>
        /// Gets or sets the dafault extension
        /// </summary>
        string DefaultExt { get; set; }

        /// <summary>
        /// Gets or sets the file to open
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// List of all selected files, used with MultiSelection
        /// </summary>
        string[] FileNames { get; set; }

        /// <summary>
        /// Gets or sets the filters settings
        /// </summary>
        string Filters { get; set; }

        /// <summary>
        /// Gets or sets the intitial directory to open, the one defined by the service
        /// </summary>
        string InitialDirectory { get; set; }

        /// <summary>
        /// Gets or sets if restore the old directory
        /// </summary>
        bool RestoreDirectory { get; set; }

        /// <summary>
        /// Gets or sets the dialog title
        /// </summary>
        string Title { get; set; }

    }

    /// <summary>
    /// Interface to the open file dialog settings
    /// </summary>
    public interface IOpenFileDialogSettings : IFileDialogSettings
    {
        /// <summary>
        /// Gets or sets if several files can be selected
        /// </summary>
        bool Multiselection { get; set; }
    }

    /// <summary>
    /// Interface to the save file dialog settings
    /// </summary>
    public interface ISaveFileDialogSettings : IFileDialogSettings
    {
    }
}
