/*
 * Initializing workspace sub-state with no behaviour of its own: Initialize, EnterOverride,
 * ExecuteState and IdleOverride are empty, ExitOverride always returns true, and Dispose just
 * calls the base.
 */
namespace SellaNex.Composer.Common.Workspace.States
{
    public class WorkspaceInitializingState : AbstractWokspaceSubState
    {
        protected override void Initialize()
        {
        }

        protected override void EnterOverride()
        {
        }

        public override void ExecuteState()
        {
        }

        protected override bool ExitOverride()
        {
            return true;
        }

        protected override void IdleOverride()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
