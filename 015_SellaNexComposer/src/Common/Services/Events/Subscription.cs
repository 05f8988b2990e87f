using System;
using System.Linq;

namespace SellaNex.Composer.Common.Services.Events
{
    /// <summary>
    /// Class defining a subscription containing the event action
    /// to bind to a message publishing.
    /// </summary>
    /// <typeparam name="TMessage">Type of the message.</typeparam>
    public class Subscription<TMessage> : ISubscription<TMessage>, IDisposable where TMessage : IMessage
    {
        #region Public properties

        /// <summary>
        /// Action to call on message publishing.
        /// </summary>
        public Action<TMessage> Action { get; private set; }

        /// <summary>
        /// Instance of the event aggregator.
        /// </summary>
        public IEventAggregator EventAggregator { get; private set; }      
        #endregion

        #region Constructor

        /// <summary>
        /// Consructor to create a subscription.
        /// </summary>
        /// <param name="eventAggregator">Iinstance of the event aggregator.</param>
        /// <param name="action">Action to call on message publishing.</param>
        public Subscription(IEventAggregator eventAggregator, Action<TMessage> action)
        { 
            // Both arguments are required, because Dispose unsubscribes through the aggregator and
            // Publish calls the action without a null check.
            if(eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            EventAggregator = eventAggregator;
            Action = action;
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Call the dispose private method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribe from the event aggregator and so unbind the action.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing removes this subscription from its aggregator. Disposing twice just
                // repeats a removal that has no effect, so it is harmless.
                EventAggregator.UnSubscribe<TMessage>(this);
            }
        }
        #endregion
    }
}
