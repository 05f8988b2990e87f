namespace SellaNex.Composer.Common.States.Arguments
{
    /// <summary>
    /// Contains parameters used to enter create project state.
    /// </summary>
    public class CreateProjectArguments: ComposerStateArguments
    {
        /// <summary>
        /// When true, the project is created by importing from PowerPointSourcePath.
        /// </summary>
        public bool ImportPowerpointMode { get; set; }
        public string PowerPointSourcePath { get; set; }
        public string FolderSourcePath { get; set; }
    }

    /// <summary>
    /// Contains parameters used to enter open project state.
    /// </summary>
    public class OpenProjectArguments : ComposerStateArguments
    {
        public bool ImportPowerpointMode { get; set; }
        public bool ImportFolderMode { get; set; }
    }

    /// <summary>
    /// Contains parameters used to enter workspace state.
    /// </summary>
    public class WorkspaceArguments : ComposerStateArguments
    {
        public string ProjectPath { get; set; }

        /// <summary>
        /// Uses the fully qualified type, kept separate from any other Platform name in scope.
        /// </summary>
        public SellaNex.Presentation.Common.Helpers.Platform Platform { get; set; }

        /// <summary>
        /// Experience size in pixels passed on to the workspace; left at zero unless set.
        /// </summary>
        public int ExperienceWidth { get; set; }
        public int ExperienceHeight { get; set; }

        public bool IsReadOnly { get; set; }
        public bool IsPlayOnly { get; set; }
        public bool IsNewExperience { get; set; }

        public bool ImportPowerpointMode { get; set; }
        public string PowerPointSourcePath { get; set; }
        public string FolderSourcePath { get; set; }

        /// <summary>
        /// Plain backing field with no validation; behaves like an auto-property.
        /// </summary>
        private OpenMode m_refOpenMode;
        public OpenMode OpenMode
        {
            get { return m_refOpenMode; }
            set { m_refOpenMode = value; }
        }

        public bool IsTemplate { get; set; }
    }

    /// <summary>
    /// Contains parameters used to enter workspaceSaveState.
    /// </summary>
    public class WorkspaceSaveArguments : ComposerStateArguments
    {
        public bool IsPublishNeeded { get; set; }
        public bool IsCloseXPNeeded { get; set; }
        public bool IsCloseComposerNeeded { get; set; }

        /// <summary>
        /// All flags default to false, so a bare construction means save only.
        /// </summary>
        public WorkspaceSaveArguments(bool bIsPublishNeeded = false, bool bIsCloseXPNeeded = false, bool bIsCloseComposerNeeded = false)
        {
            IsPublishNeeded = bIsPublishNeeded;
            IsCloseXPNeeded = bIsCloseXPNeeded;
            IsCloseComposerNeeded = bIsCloseComposerNeeded;
        }
    }

    /// <summary>
    /// Contains parameters used to enter workspaceSaveState.
    /// </summary>
    public class WorkspaceSaveAsArguments : ComposerStateArguments
    {
    }
}
