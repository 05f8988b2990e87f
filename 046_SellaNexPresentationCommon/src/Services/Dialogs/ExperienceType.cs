namespace SellaNex.Presentation.Common.Services.Dialogs
{
    /// <summary>
    /// Defines the experience type
    /// </summary>
    public enum ExperienceType
    {
        /// <summary>
        /// the IFX is stored localy
        /// </summary>
        Local,

        /// <summary>
        /// the IFX is stored on project cloud
        /// </summary>
        Cloud,

        /// <summary>
        /// the IFX is stored localy and on project cloud
        /// </summary>
        LocalCloud,

        /// <summary>
        /// the local IFX version is older than the cloud one
        /// </summary>
        OldLocalNewCloud,

        /// <summary>
        /// the local IFX version is newer than the cloud one
        /// </summary>
        NewLocalOldCloud,

        /// <summary>
        /// the IFX is not available locally or on the cloud
        /// </summary>
        Unavailable,

        shared,

        hosted
    };
}
