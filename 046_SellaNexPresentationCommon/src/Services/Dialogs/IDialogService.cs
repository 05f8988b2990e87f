using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Common;
using SellaNex.Presentation.Common.Services;


namespace SellaNex.Presentation.Common.Services.Dialogs
{
    #region Event Handler Methods Definition

    /// <summary>
    /// Method invoked any time a file open request is received through WPF command line argument.
    /// 
    /// </summary>
    /// <param name="filePath"></param>
    public delegate void FileOpenRequestedEventHandler(string filePath, bool isReadOnly, bool isPlayOnly, bool isTemplate);
    #endregion 


    /// <summary>
    /// Target platforms
    /// </summary>
    public enum TargetPlatform
    {
        /// <summary>
        /// Windows OS : Windows 7
        /// </summary>
        windows,
        /// <summary>
        /// Apple OS : iOS
        /// </summary>
        ios,
        /// <summary>
        /// Google OS : Android and Chromebook
        /// </summary>
        android,
        /// <summary>
        /// Member order fixes the underlying values, so inserting a member here renumbers every
        /// member after it.
        /// </summary>
        chromeos,
        /// <summary>
        /// LG OS : webOS
        /// </summary>
        webos,
        /// <summary>
        /// Here all is the last member, with value 6, while in Helpers.Platform all is 0.
        /// Converting between the two enumerations by number therefore mixes up platforms, and only
        /// conversion by name keeps the meaning.
        /// </summary>
        sssp,
        /// <summary>
        /// all platforms : Chromebook, Android, Windows, IOS, WebOS
        /// </summary>
        all,
    };

    #region Experience Status -----
    /// <summary>
    /// Defines the type of an experience image in the open dialog
    /// </summary>
    public enum ExperienceStatusType
    {
        /// <summary>
        /// the IFX is available local and/or on the cloud
        /// </summary>
        Available,

        /// <summary>
        /// an error occurred (e.g. the IFX does not exist locally or on the cloud)
        /// </summary>
        Error,

        /// <summary>
        /// the IFX is being uploaded
        /// </summary>
        Uploading
    };
    #endregion


    #region SortingOption

    /// <summary>
    /// Defines the sort items in the Marketplace
    /// </summary>
    public enum MarketPlaceSortingOption
    {
        /// <summary>
        /// Sort items based on rank
        /// </summary>
        Rank,

        /// <summary>
        /// Sort items based on the revision date
        /// </summary>
        Date,

        /// <summary>
        /// Sort items based on the display name of the IFX
        /// </summary>
        Name
    }
    #endregion


    /// <summary>
    /// Defines the Shared with Rights enumeration
    /// </summary>
    public enum SharedWithRights
    {
        /// <summary>
        /// No Rights
        /// </summary>
        None,
        /// <summary>
        /// Shared to Play
        /// </summary>
        SharedToPlay,
        /// <summary>
        /// Shared to read and duplicate
        /// </summary>
        SharedToRead,
        /// <summary>
        /// Shared to Edit
        /// </summary>
        SharedToEdit
    };





    /// <summary>
    /// Defines an interface to the dialog service, a service offering the ability of opening file dialog windows, folder browser dialogs, message boxes and composerstartuppanel. 
    /// </summary>
    public interface IDialogService : IIFWService
    {

        #region ApiNumber
        /// <summary>
        /// Gets or Sets the app api number (between 1 and ...)
        /// </summary>
        int ApiNumber { get; set; }
        #endregion
        #region Dialogs

        /// <summary>
        /// Shows a customized OpenFileDialog
        /// </summary>
        /// <param name="viewModel">the view model with all configuration parameters</param>
        /// <returns></returns>
        DialogResult ShowOpenFileDialog(IOpenFileDialogSettings viewModel);

        /// <summary>
        /// Shows a customized SaveFileDialog
        /// </summary>
        /// <param name="viewModel">the view model with all configuration parameters</param>
        /// <returns></returns>
        DialogResult ShowSaveFileDialog(ISaveFileDialogSettings viewModel);
        #endregion

        #region Specific Dialogs

        /// <summary>
        /// Show a customized Folder Browser dialog
        /// </summary>
        /// <param name="Description">the dialog description</param>
        /// <param name="location">the initial location</param>
        /// <param name="newFolder">whether a new folder can be created</param>
        /// <returns></returns>
        IFolderBrowserResult ShowFolderBrowserDialog(string Description, string location, bool newFolder = true);

        #endregion

        #region MessageBox

        /// <summary>
        /// Displays a message box.
        /// </summary>
        /// <param name="title">The message box title.</param>
        /// <param name="message">The message to display.</param>
        /// <param name="icon">The icon to show.</param>
        /// <returns>The text of the button clicked.</returns>
        string ShowMessageBox(string title, string message, string icon);

        /// <summary>
        /// Displays a message box.
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="message">The message to display.</param>
        /// <param name="icon">Path to the icon path reference</param>
        /// <param name="details">The message box details.</param>
        /// <param name="actions">The message box actions.</param>
        /// <returns>The text of the button clicked if any, otherwise an empty string</returns>
        string ShowMessageBox(string title, string message, string icon, MessageBoxDetails details, params MessageBoxAction[] actions);

        /// <summary>
        /// Displays a message box.
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="message">The message to display.</param>
        /// <param name="icon">Path to the icon path reference</param>
        /// <param name="details">The message box details.</param>
        /// <param name="actions">The message box actions.</param>
        /// <returns>The text of the button clicked if any, otherwise an empty string</returns>
        string ShowMessageBox(string title, string message, string icon, bool isModal, bool isTopMost, MessageBoxDetails details, params MessageBoxAction[] actions);

        /// <summary>
        /// Displays a message box.
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="message">The message to display.</param>
        /// <param name="icon">Path to the icon path reference</param>
        /// <param name="details">The message box details.</param>
        /// <param name="actions">The message box actions.</param>
        /// <returns>The text of the button clicked if any, otherwise an empty string</returns>
        string ShowTopMostMessageBox(string title, string message, string icon, MessageBoxDetails details, params MessageBoxAction[] actions);

        /// <summary>
        /// Displays a message box with a checkbox (typically used to allow the use to request this message not to be displayed again).
        /// </summary>
        /// <param name="refMessageBoxCheckBoxInfos">The checkbox informations.</param>
        /// <param name="title">The message box title.</param>
        /// <param name="message">The message to display.</param>
        /// <param name="icon">The icon to show.</param>
        /// <param name="details">The message box details.</param>
        /// <param name="bStoreUserPreference">Whether the user preference is stored.</param>
        /// <param name="actions">The message box actions.</param>
        /// <returns>Returns the text of the button clicked if any, otherwise an empty string.</returns>
        string ShowMessageBoxWithCheckBox(MessageBoxCheckBoxInfos refMessageBoxCheckBoxInfos, string title, string message, string icon, MessageBoxDetails details, bool bStoreUserPreference, params MessageBoxAction[] actions);

        /// <summary>
        /// Displays a message box with guidance.
        /// </summary>
        /// <param name="title">The message box title.</param>
        /// <param name="message">The message to display.</param>
        /// <param name="icon">The icon to show.</param>
        /// <param name="details">The message box details.</param>
        /// <param name="bottomGuidance">The guidance displayed at the bottom.</param>
        /// <param name="actions">The message box actions.</param>
        /// <returns>Returns the text of the button clicked if any, otherwise an empty string.</returns>
        string ShowMessageBoxWithGuidance(string title, string message, string icon, MessageBoxDetails details, string bottomGuidance, params MessageBoxAction[] actions);
        
        /// <summary>
        /// Shows the generic TelveFen full-screen dialog window
        /// </summary>
        /// <param name="content">the content window VM</param>
        /// <param name="isModal">is modal dialog?</param>
        /// <param name="transparentWindow">flags whether to use the simple transparent window popup or not</param>
        void ShowDialog(IWindowContent content, bool isModal, bool transparentWindow = true);

        /// <summary>
        /// Creates and Shows the Composer Startup Panel
        /// </summary>
        StartupPanelVM ShowComposerStartupPanel();


        /// <summary>
        /// Show the Player Startup Panel
        /// </summary>
        PlayerStartupPanelVM ShowPlayerStartupPanel();
        #endregion
    }
}
