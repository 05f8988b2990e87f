namespace SellaNex.Composer.Common.States.Arguments
{
    /// <summary>
    /// Contains parameters used to enter login state.
    /// </summary>
    public class LoginStateArguments : ComposerStateArguments
    {
        /// <summary>
        /// Entry settings for the login state; both flags default to false when unset.
        /// </summary>
        public bool IsRuntimeLicenseChanged { get; set; }
        public bool IsLogoutRequired { get; set; }
    }
}
