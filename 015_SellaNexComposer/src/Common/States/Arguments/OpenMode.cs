namespace SellaNex.Composer.Common.States.Arguments {
    /// <summary>
    /// Specifies which mode to open.
    /// </summary>
    public enum OpenMode {
        /// <summary>
        /// Specifies no open mode.
        /// </summary>
        None,
        /// <summary>
        /// Specifies to open in the windows explorer.
        /// </summary>
        WindowsExplorer,
        /// <summary>
        /// Specifies to send a mail or open a web link.
        /// </summary>
        MailOrWebLink,
        /// <summary>
        /// Specifies to select a project.
        /// </summary>
        SelectProject
    }
}
