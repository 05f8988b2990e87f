/*
 * Declares a disposable cancellation handle whose Cancel call can be observed through the
 * Cancelled event.
 */
using System;

namespace SellaNex.Base.Deferring
{
    public interface IIFWCancellationToken : IDisposable
    {
        void Cancel();

        event EventHandler Cancelled;
    }
}
