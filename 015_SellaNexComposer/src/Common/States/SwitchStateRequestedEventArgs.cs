/*
 * Carries one state-switch request: the target state type, flags for idle mode, going back and
 * leaving all idle states, and optional arguments for the target.
 */
using SellaNex.Composer.Common.States.Arguments;
using System;

namespace SellaNex.Composer.Common.States
{
    public class SwitchStateRequestedEventArgs : EventArgs
    {
        public Type NextState { get; set; }

        public bool IdleModeRequested { get; set; }

        public bool GoToPrevious { get; set; }

        public ComposerStateArguments Arguments { get; set; }

        public bool ExitAllIdleStates { get; set; }
    }
}
