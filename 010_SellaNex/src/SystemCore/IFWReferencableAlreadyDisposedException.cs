using System;

namespace SellaNex.SystemCore
{
    /// <summary>
    /// Thrown when a reference is added to an object that has already been disposed.
    /// </summary>
    public class IFWReferencableAlreadyDisposedException : Exception
    {
        public IFWReferencableAlreadyDisposedException(IFWDisposableObject refDisposable)
            : base("A reference was added to the already disposed instance " +
                   (refDisposable == null ? "null" : refDisposable.GetType().FullName + " #" + refDisposable.ObjectUniqueId) + " !")
        {
        }
    }
}
