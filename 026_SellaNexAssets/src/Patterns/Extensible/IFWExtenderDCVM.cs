using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Patterns.Extensible
{
	/// <summary>
	/// Abstract extender domain component view model.
	/// </summary>
	public abstract class IFWExtenderDCVM<T> : IFWActivityVM, IIFWExtender
		where T : IIFWExtension, new()
	{
		#region Members

		/// <summary>
		/// The dictionary mapping the extensibles to their extension.
		/// </summary>
		protected ConcurrentDictionary<IIFWExtensible, T> m_mapExtensibleToExtensions = 
			new ConcurrentDictionary<IIFWExtensible, T>();
		
		#endregion

		#region Methods

		/// <summary>
		/// Creates and prepares a new extension for an extensible.
		/// </summary>
		/// <param name="refExtensible">The extensible object.</param>
		protected virtual T PrepareExtensionForExtensible(IIFWExtensible refExtensible)
		{
			T refExtension = new T();
			// Setting Extender adds a reference on this extender through the extension's change
			// handler.
			refExtension.Extender = this;

			return refExtension;
		}

		/// <summary>
		/// Registers an extensible by attaching an extension object. 
		/// </summary>
		/// <param name="refExtensible">The extensible object to register.</param>
		/// <returns>Whether the extensible was registered or not.</returns>
		public bool RegisterExtensible(IIFWExtensible refExtensible)
		{
			if (refExtensible == null)
			{
				return false;
			}

			// Lock mutex
			lock (refExtensible)
			{
				// Prepare new extension
				if (!m_mapExtensibleToExtensions.ContainsKey(refExtensible))
				{
					// Prepare a new extension for the extensible object
					T refExtension = PrepareExtensionForExtensible(refExtensible);

					// Attach extension to extensible
					refExtensible.Extensions.Add(refExtension);
					HandleExtensionAttachedToExtensible(refExtension, refExtensible);

					// The extensible has a reference to the extension.
					refExtension.AddReference();
					
					// The extension has a reference to the extensible.
					refExtensible.AddReference();

					// The map entry is written last, after the extension has been attached and
					// referenced.
					m_mapExtensibleToExtensions[refExtensible] = refExtension;
				}
			}

			// Also returns true when the extensible was already registered; nothing is attached a
			// second time.
			return true;
		}

		/// <summary>
		/// Unregisters an extensible by removing the created extension object. 
		/// </summary>
		/// <param name="refExtensible">The extensible object to unregister.</param>
		/// <returns>If the extensible was unregistered or not.</returns>
		public bool UnregisterExtensible(IIFWExtensible refExtensible)
		{
			// Lock mutex
			lock (refExtensible)
			{
				T refExtension;
				// TryRemove makes the removal happen only once; a second unregister returns false.
				if (m_mapExtensibleToExtensions.TryRemove(refExtensible, out refExtension))
				{
					// Detach extension from extensible
					refExtensible.Extensions.Remove(refExtension);
					HandleExtensionRemovedFromExtensible(refExtension, refExtensible);
					
					// The extensible doesn't have a reference to the extension anymore.
					refExtensible.RemoveReference();

					// The extension doesn't reference the extensible anymore.
					refExtension.RemoveReference();

					return true;
				}
			}

			return false;
		}

		protected abstract void HandleExtensionAttachedToExtensible(T refExtension, IIFWExtensible refExtensible);

		protected abstract void HandleExtensionRemovedFromExtensible(T refExtension, IIFWExtensible refExtensible);

		/// <summary>
		/// Disposes the object.
		/// </summary>
		public override void Dispose()
		{
			// Takes a snapshot of the keys, because UnregisterExtensible removes entries while the
			// loop runs.
			List<IIFWExtensible> lstExtensibles = m_mapExtensibleToExtensions.Keys.ToList();

			foreach (IIFWExtensible extensible in lstExtensibles)
			{
				UnregisterExtensible(extensible);
			}

			// The base is disposed only after every extension has been detached.
			base.Dispose();
		}

		#endregion
	}
}
