namespace SellaNex.Composer.Common.States {
    /// <summary>
    /// Represent the state of the application when a preview of a project is requested.
    /// </summary>
    public class PreviewState : ComposerState {
        #region ComposerState Members

        /// <summary>
        /// Provide the initialization of the state.
        /// To be implemented in every derived state.
        /// </summary>
        protected override void Initialize() {
        }

        /// <summary>
        /// Provide informations/actions that occurs whenever the state is entering.
        /// </summary>
        protected override void EnterOverride() {
        }

        /// <summary>
        /// Execute the state - what occurs after entering the state.
        /// The developer decide what happen when the state is executing.
        /// </summary>
        public override void ExecuteState() {
        }

        /// <summary>
        /// Provide informations/actions that occurs whenever the state is exiting.
        /// </summary>
        protected override bool ExitOverride() {
            // Exiting is never refused, since this state holds no resources of its own.
            return true;
        }

        /// <summary>
        /// Provide informations/actions that occurs whenever the state is idle.
        /// </summary>
        protected override void IdleOverride() {
        }

        /// <summary>
        /// Releases the state's resources.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
        }
        #endregion //ComposerState Members.
    }
}
