/*
 * Event data that carries a string tag together with a disposable object reference; both values
 * are set once, through the constructor.
 */
using System;

namespace SellaNex.SystemCore
{
    public class IFWDisposableReferencingEventArgs : EventArgs
    {
        public string Tag { get; protected set; }
        public IFWDisposableObject Disposable { get; protected set; }

        public IFWDisposableReferencingEventArgs( string strTag, IFWDisposableObject refDisposable )
        {
            Tag = strTag;
            Disposable = refDisposable;
        }

    }
}
