/*
 * Holds one caller's subscription to a shared external process: the process key and the callbacks
 * for exit, standard output lines and standard error lines. Cancel only raises Cancelled, which
 * the owning process record handles by dropping this token. Dispose nulls every callback and the
 * event, so later notifications no longer reach the caller.
 */
using SellaNex.Base.Deferring;
using System;

namespace SellaNex.Helpers
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class IFWProcessCancellationToken : IIFWCancellationToken, IDisposable
    {
        internal String ProcessId { get; private set; }
        internal Action<IFWProcessTaskResult> ProcessExitedHandler { get; private set; }
        internal Action<System.Diagnostics.DataReceivedEventArgs> ProcessOuputDataHandler { get; private set; }
        internal Action<System.Diagnostics.DataReceivedEventArgs> ProcessErrorDataHandler { get; private set; }

        public event EventHandler Cancelled;

        internal IFWProcessCancellationToken(String processId,
            Action<IFWProcessTaskResult> processExitedHandler,
            Action<System.Diagnostics.DataReceivedEventArgs> processOutputDataHandler,
            Action<System.Diagnostics.DataReceivedEventArgs> processErrorDataHandler)
        {
            ProcessId = processId;
            ProcessExitedHandler = processExitedHandler;
            ProcessOuputDataHandler = processOutputDataHandler;
            ProcessErrorDataHandler = processErrorDataHandler;
        }

        /// <summary>
        /// With no subscriber this does nothing; with the owning record subscribed, cancelling the
        /// last remaining token kills the shared process.
        /// </summary>
        public void Cancel()
        {
            if (Cancelled != null)
                Cancelled(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            this.ProcessId = null;
            this.ProcessExitedHandler = null;
            this.ProcessOuputDataHandler = null;
            this.ProcessErrorDataHandler = null;
            this.Cancelled = null;
        }
    }
}
