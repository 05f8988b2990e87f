using System;

namespace SellaNex.ServicesLocator.Interfaces
{
    /// <summary>
    /// Represents a service to be used with NUI to synchronously invoke a method on the thread on which the development framework was created.
    /// </summary>
    public interface IIFWInvokationService : IIFWService, IDisposable
    {
        /// <summary>
        /// Registers a method witch be excuted on each rendering pass.
        /// </summary>
        /// <param name="actAction">Method to register.</param>
        void RegisterRenderingTimeAction(Predicate<object> actAction);

        /// <summary>
        /// Removes from the rendering pass a previously registered method.
        /// </summary>
        /// <param name="actAction">Method to unregister.</param>
        void UnregisterRenderingTimeAction(Predicate<object> actAction);

        /// <summary>
        /// Executes a specified method on the main thread synchronously.
        /// </summary>
        /// <remarks>
        /// This method performs the same as Dispatcher.CurrentDispatcher.Invoke with a default priority.
        /// </remarks>
        /// <param name="actAction">The method to invoke.</param>
        void InvokeOnMainThread(Action actAction);

        /// <summary>
        /// Executes a specified method on the main thread synchronously.
        /// </summary>
        /// <remarks>
        /// This method performs the same as Dispatcher.CurrentDispatcher.Invoke.
        /// </remarks>
        /// <param name="actAction">the method to invoke.</param>
        /// <param name="ePriority">The priority to be applied to the invokation.</param>
        void InvokeOnMainThread(Action actAction, IFWInvokationPriorities ePriority);
    }
}
