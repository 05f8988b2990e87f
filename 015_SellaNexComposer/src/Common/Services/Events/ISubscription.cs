using System;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Services.Events {
	/// <summary>
	/// Defines a subscription that to a given message with a given action
	/// </summary>
	/// <typeparam name="TMessage">
	/// Type of the message that was subscribed
	/// </typeparam>
	public interface ISubscription<TMessage> : IDisposable where TMessage : IMessage {
		/// <summary>
		/// Action invoked when a matching message is published.
		/// </summary>
		Action<TMessage> Action { get; }
		/// <summary>
		/// Aggregator that created this subscription.
		/// </summary>
		IEventAggregator EventAggregator { get; }
	}
}
