/*
 * Serves as the target that signals the Composer should close. Every override is empty and
 * ExitOverride always allows leaving; ComposerStateManagerVM intercepts switches to this type and
 * raises its ExitEvent instead.
 */
using SellaNex.Composer.Common.States.Arguments;
using SellaNex.Composer.Contracts.Services;
using System.Windows;

namespace SellaNex.Composer.Common.States
{
    public class CloseState : ComposerState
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
