namespace SellaNex.Composer.Common.States.Arguments
{
    public class XPPanelArguments : ComposerStateArguments
    {
        /// <summary>
        /// Index of the tab to show when the panel opens.
        /// </summary>
        public int SelectedTab { get; set; }
    }

    /// <summary>
    /// Contains parameters used to enter PlayOnly state.
    /// </summary>
    public class XPPanelPlayOnlyArguments : ComposerStateArguments
    {
        public string ExperienceId { get; set; }
        /// <summary>
        /// Tells the play-only state an error occurred, rather than a normal play request.
        /// </summary>
        public bool PlayOnlyError { get; set; }
    }

    /// <summary>
    /// Contains parameters used to enter Publish state.
    /// </summary>
    public class XPPanelPublishArguments : ComposerStateArguments
    {
        public string ExperienceId { get; set; }
        /// <summary>
        /// After publishing, either return to the previous state or close the composer.
        /// </summary>
        public bool ReturnToPreviousStateAfterPublish { get; set; }
        public bool CloseComposerAfterPublish { get; set; }
    }

    /// <summary>
    /// Contains parameters used to enter Download state.
    /// </summary>
    public class XPPanelDownloadArguments : ComposerStateArguments
    {
        public string ExperienceId { get; set; }
        /// <summary>
        /// When true, the composer closes once the download ends.
        /// </summary>
        public bool CloseComposerAfterDownload { get; set; }
    }
}
