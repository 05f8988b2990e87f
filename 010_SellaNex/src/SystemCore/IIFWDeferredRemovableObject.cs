using System;

namespace SellaNex.SystemCore
{
    /// <summary>
    /// This interface must be implemented by objects that needs
    /// to be contacted in generic deferred removal cycle 
    /// hosted by Notification service.
    /// </summary>
    public interface IIFWDeferredRemovableObject
    {
        /// <summary>
        /// Invoked when this object must free it's data
        /// and inform host object removoing process is terminated.
        /// </summary>
        /// <param name="actRemoved">The action to invoke when the removing process is terminated</param>
        void RequestRemove(Action actRemoved);
    }
}
