using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Services.Events
{
    /// <summary>
    /// Event aggregator pattern to manage composer events.
    /// </summary>
    public class EventAggregator : IEventAggregator, IIFWService
    {
        #region private fields
        /// <summary>
        /// Each list holds ISubscription&lt;TMessage&gt; entries for the message type used as its
        /// key. Publish casts each entry back to that type, so entries must never be mixed between
        /// keys.
        /// </summary>
        private readonly IDictionary<Type, IList> _subscriptions = new Dictionary<Type, IList>();
        #endregion

        #region Public methods
        /// <summary>
        /// Publish a message in order to activate its action binded.
        /// </summary>
        /// <typeparam name="TMessage">Type of the event.</typeparam>
        /// <param name="message">Message to publish.</param>
        public void Publish<TMessage>(TMessage message) where TMessage : IMessage
        {
            // Null messages are rejected; because of the IMessage constraint, value-type messages
            // are boxed for this check.
            if (message == null)
            { 
                throw new ArgumentNullException("message");
            }

            // The key is the static type argument, not the runtime type, so a handler subscribed
            // for a base type is not called when a derived type is published.
            Type messageType = typeof(TMessage);
            if (_subscriptions.ContainsKey(messageType))
            {
                // Handlers run on a snapshot, so a handler may subscribe or unsubscribe during
                // Publish without breaking the loop. A handler removed mid-publish still runs once
                // in this pass.
                var copy = new List<ISubscription<TMessage>>(_subscriptions[messageType].Cast<ISubscription<TMessage>>());
                foreach (var sub in copy)
                {
                    // If a handler throws, the exception stops the loop, so the handlers after it
                    // are not called.
                    sub.Action(message);
                }
            }
        }

        /// <summary>
        /// Subscribe an action to an event raised by a message.
        /// </summary>
        /// <typeparam name="TMessage">Type of the event.</typeparam>
        /// <param name="action">Method called when the event is raised by the publish method.</param>
        /// <returns>Subscription object created.</returns>
        public ISubscription<TMessage> Subscribe<TMessage>(Action<TMessage> action) where TMessage : IMessage
        {
            Type messageType = typeof(TMessage);
            // The same action may be subscribed more than once; each call adds a separate entry,
            // and so the action runs once per entry.
            var subscription = new Subscription<TMessage>(this, action);

            if (_subscriptions.ContainsKey(messageType))
            { 
                _subscriptions[messageType].Add(subscription);
            }
            else
            {
                var list = new List<ISubscription<TMessage>> { subscription };
                _subscriptions.Add(messageType, list);
            }
            
            return subscription;
        }

        /// <summary>
        /// UnSubscribe an action from an event.
        /// </summary>
        /// <typeparam name="TMessage">Type of the event.</typeparam>
        /// <param name="subscription">Subscription to unsubscribe.</param>
        public void UnSubscribe<TMessage>(ISubscription<TMessage> subscription) where TMessage : IMessage
        {
            Type messageType = typeof(TMessage);

            // The list for a type stays in the dictionary even after it is empty, and removing an
            // unknown subscription does nothing.
            if (_subscriptions.ContainsKey(messageType))
                _subscriptions[messageType].Remove(subscription);
        }

        /// <summary>
        /// Clear the actions binded to the event of a message.
        /// </summary>
        public void ClearAllSubscriptions()
        {
            ClearAllSubscriptions(null);
        }

        /// <summary>
        /// Clear the actions binded to the event of a message, except when specifies some messages type to clear.
        /// </summary>
        /// <param name="exceptMessages">Messages not affected by cleaning.</param>
        public void ClearAllSubscriptions(Type[] exceptMessages)
        {
            // The loop runs over a copy because entries are removed during iteration, and removing
            // from the live dictionary would break the enumerator.
            foreach (var subscription in new Dictionary<Type, IList>(_subscriptions))
            {
                bool bClear = true;
                if(exceptMessages!=null)
                {
                    bClear = !exceptMessages.Contains<Type>(subscription.Key);
                }

                if (bClear)
                {                    
                    // This removes the key/value pair through the ICollection interface, so an
                    // entry is removed only if both the key and the list still match.
                    _subscriptions.Remove(subscription);
                }
            }
        }
        #endregion
    }
}
