using System;

namespace SellaNex.SystemCore
{
    /// <summary>
    /// Event data that pairs a text tag with a disposable object; both values are fixed once
    /// constructed, except by derived classes.
    /// </summary>
    public class CALTATIXDisposableReferencingEventArgs : EventArgs
    {
        public string Tag { get; protected set; }
        public CALTATIXDisposableObject Disposable { get; protected set; }

        /// <summary>
        /// Both arguments are stored as given, and null is accepted for either.
        /// </summary>
        public CALTATIXDisposableReferencingEventArgs( string strTag, CALTATIXDisposableObject refDisposable )
        {
            Tag = strTag;
            Disposable = refDisposable;
        }

    }
}
