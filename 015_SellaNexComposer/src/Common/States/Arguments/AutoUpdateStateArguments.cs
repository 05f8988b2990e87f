namespace SellaNex.Composer.Common.States.Arguments
{
    /// <summary>
    /// Contains parameters used to enter AutoUpdate state.
    /// </summary>
    public class AutoUpdateStateArguments: ComposerStateArguments
    {
        /// <summary>
        /// Distinguishes a user-started update check from an automatic one.
        /// </summary>
        public bool ManualCheck { get; set; }
    }
}
