using SellaNex.Composer.Common.States.Arguments;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Extensions;


namespace SellaNex.Composer.Common.States
{
    /// <summary>
    /// Composer state used to open a project.
    /// </summary>
    public class OpenProjectState : ComposerState
    {
        #region ComposerState Members

        /// <summary>
        /// Provide the initialization of the state.
        /// To be implemented in every derived state.
        /// </summary>
        protected override void Initialize()
        {
        }

        /// <summary>
        /// Provide informations/actions that occurs whenever the state is entering.
        /// </summary>
        protected override void EnterOverride()
        {
        }

        /// <summary>
        /// Execute the state - what occurs after entering the state.
        /// The developper decide what happen when the state is executing.
        /// </summary>
        public override void ExecuteState()
        {
            // A missing or different argument type falls back to the normal project open dialog.
            OpenProjectArguments loOpenProjectArguments = Arguments as OpenProjectArguments;
            OpenFileDialogSettings loOpenFileDialogSettings = null;
            if( null != loOpenProjectArguments && loOpenProjectArguments.ImportFolderMode )
            {
                // In folder import mode a folder is chosen, and the result goes to project creation.
                IFolderBrowserResult loFolder = ServicesLocator.Resolve<IDialogService>().ShowFolderBrowserDialog( "Select the folder to import as a new project", null, false );
                if( loFolder != null && DialogResult.OK == loFolder.Result )
                {
                    RequestSwitchState( typeof( CreateProjectState ), false, new CreateProjectArguments { FolderSourcePath = loFolder.SelectedPath } );
                }
                else
                {
                    RequestGoToPrevious( false );
                }
                return;
            }
            if( null != loOpenProjectArguments && loOpenProjectArguments.ImportPowerpointMode )
            {
                // In PowerPoint import mode only .ppt and .pptx files are offered and the result
                // goes to project creation instead of the workspace.
                var loPowerPointFileSettings = new SellaNex.Presentation.Common.Interfaces.Dialogs.OpenFileDialogSettings
                {
                    Filters = "PowerPoint |*.ppt;*.pptx",
                    Title = "Select PowerPoint file to import as a new project",
                    Multiselection = false,
                    RestoreDirectory = true,
                    CheckFileExists = false
                };
                loOpenFileDialogSettings = loPowerPointFileSettings;
            }
            else
            {
                // Filters follow the file dialog pattern of description|patterns pairs joined by
                // "|"; each loader adds one pair after the built-in project entry.
                string lsMetaExRegEx = "TelveFen Project (*.ifx, *.ip3, *.ipx, *.ifxp)|*.ifx;*.ip3;*.ipx;*.ifxp";
                // Add one filter per loader plug-in : "Description|*.extension1;*.extension2"
                foreach( var item in ServicesLocator.Resolve<IPresentationService>().Loaders.PlugIns )
                {
                    // The IP2Import loader is left out of the open dialog filters.
                    if( item.Name == "IP2Import" )
                    {
                        continue;
                    }
                    lsMetaExRegEx = lsMetaExRegEx + "|" + item.GetOpenFileDialogFilterDescription() + "|";
                    string lsExtensions = string.Empty;
                    foreach( string lsExtension in item.GetOpenFileDialogFilterExtensions() )
                    {
                        // Extensions are joined with ";" and prefixed with "*", for example ".a"
                        // and ".b" giving "*.a;*.b".
                        if( lsExtensions != string.Empty )
                        {
                            lsExtensions += ";";
                        }
                        lsExtensions = lsExtensions + "*" + lsExtension;
                    }
                    lsMetaExRegEx += lsExtensions;
                }
                var loSettings = new SellaNex.Presentation.Common.Interfaces.Dialogs.OpenFileDialogSettings
                {
                    Filters = lsMetaExRegEx,
                    Title = "Open",
                    Multiselection = false,
                    RestoreDirectory = true,
                    CheckFileExists = false
                };
                loOpenFileDialogSettings = loSettings;
            }
            DialogResult loResult = ServicesLocator.Resolve<IDialogService>().ShowOpenFileDialog( loOpenFileDialogSettings );
            // Any result other than OK, such as cancel, returns to the previous state with nothing
            // opened.
            if( DialogResult.OK == loResult )
            {
                if( null != loOpenProjectArguments && loOpenProjectArguments.ImportPowerpointMode )
                {
                    RequestSwitchState( typeof( CreateProjectState ), false, new CreateProjectArguments
                    {
                        ImportPowerpointMode = true,
                        PowerPointSourcePath = loOpenFileDialogSettings.FileName
                    } );
                }
                else
                {
                    // The chosen path is handed to the workspace, which opens it in SelectProject
                    // mode.
                    RequestSwitchState( typeof( WorkspaceState ), false, new WorkspaceArguments { ProjectPath = loOpenFileDialogSettings.FileName, OpenMode = OpenMode.SelectProject } );
                }
            }
            else
            {
                // Back to the Default State.
                RequestGoToPrevious( false );
            }
        }

        /// <summary>
        /// Provide informations/actions that occurs whenever the state is exiting.
        /// </summary>
        protected override bool ExitOverride()
        {
            return true;
        }

        /// <summary>
        /// Provide informations/actions that occurs whenever the state is idle.
        /// </summary>
        protected override void IdleOverride()
        {
        }

        /// <summary>
        /// Releases the state's resources.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion //ComposerState Members.
    }
}
