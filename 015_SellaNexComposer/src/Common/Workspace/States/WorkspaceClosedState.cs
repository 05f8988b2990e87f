/*
 * Workspace sub-state for closing; of its hooks, only ExecuteState does any work, passing the
 * state's ServicesLocator to IFWJavaScriptContext.DisposeContext.
 */
using SellaNex.Assets.ExternalAssets.Protocols.JavaScript;

namespace SellaNex.Composer.Common.Workspace.States
{
    public class WorkspaceClosedState : AbstractWokspaceSubState
    {
        protected override void Initialize()
        {
        }

        protected override void EnterOverride()
        {
        }

        public override void ExecuteState()
        {
            IFWJavaScriptContext.DisposeContext(ServicesLocator);
        }

        /// <summary>
        /// Returns true with no checks, so leaving this state does not depend on whether
        /// ExecuteState has run.
        /// </summary>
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
