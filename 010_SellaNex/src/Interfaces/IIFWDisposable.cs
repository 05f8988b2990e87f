/*
 * Extends IDisposable with a disposed flag and a Disposed event.
 */
using System;

namespace SellaNex.Interfaces
{
    public interface IIFWDisposable : IDisposable
    {
        bool HasBeenDisposed { get; }
        event EventHandler Disposed;
    }
}
