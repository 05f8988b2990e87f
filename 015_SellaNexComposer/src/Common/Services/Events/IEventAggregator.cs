using System;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Services.Events {
	/// <summary>
	/// Describes an EventAggregator, this is a part of CAG pattern (http://www.codeproject.com/Articles/459033/Composite-Aggregation-and-Navigation-CAN-WPF-MVVM).
	/// EventAggregator provides an object that can be used as a point of contact for subscribers and publishers. In this way, neither publishers 
	/// nor subscribers ever lay a direct reference to each other. They know only a common object, that is IEventAggregator.
	/// </summary>
	public interface IEventAggregator : IIFWService {

		/// <summary>
		/// Delivers the message to every subscriber registered for TMessage.
		/// </summary>
		void Publish<TMessage>(TMessage message) where TMessage : IMessage;

		/// <summary>
		/// Registers an action for TMessage; keep the returned subscription to unsubscribe later.
		/// </summary>
		ISubscription<TMessage> Subscribe<TMessage>(Action<TMessage> action) where TMessage : IMessage;

		/// <summary>
		/// Removes a subscription previously returned by Subscribe.
		/// </summary>
		void UnSubscribe<TMessage>(ISubscription<TMessage> subscription) where TMessage : IMessage;

		/// <summary>
		/// Removes every subscription of every message type.
		/// </summary>
		void ClearAllSubscriptions();

		/// <summary>
		/// Clears subscriptions except of declared Message Types
		/// </summary>
		/// <param name="exceptMessages">Message Types to keep</param>
		void ClearAllSubscriptions(Type[] exceptMessages);

	}

}
