using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Patterns.DataListener;
using SellaNex.DataModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Patterns.Extensible
{
	/// <summary>
	/// Abstract model wrapper extender domain component view model.
	/// </summary>
	public partial class IFWModelWrapperExtenderDCVM<T, U, V> : IFWExtenderDCVM<V>, IIFWModelWrapperExtender<T, U, V>
		where T : IFWAbstractModel
		where U : class, IIFWModelWrapper<T>
		where V : IFWModelWrapperExtensionVM, new()
	{
		#region Members

		/// <summary>
		/// The dictionary mapping the model wrappers models to their extension.
		/// </summary>
		protected ConcurrentDictionary<T, V> m_mapModelsToExtensions =
			new ConcurrentDictionary<T, V>();

		/// <summary>
		/// The dictionary mapping the models to their wrapper from the respective extensible.
		/// </summary>
		protected ConcurrentDictionary<T, List<U>> m_mapModelsToExtensibles =
			new ConcurrentDictionary<T, List<U>>();
		
		#endregion

		#region Methods

		/// <summary>
		/// Creates and prepares a new extension for an extensible.
		/// </summary>
		/// <param name="refExtensible">The extensible object.</param>
		protected override V PrepareExtensionForExtensible(IIFWExtensible refExtensible)
		{
			// The extensible must be a U; any other type throws an invalid cast exception.
			U refModelWrapper = (U)refExtensible;
			T refModel = refModelWrapper.Model;
			// The extension is built from the wrapped model alone, so extensions are tied to
			// models as well as wrappers.
			return (V)PrepareExtensionWithoutExtensible(refModel);
		}

		/// <summary>
		/// Gets the extension of a model, creating and binding it on first request; every wrapper
		/// of the same model shares it.
		/// </summary>
		/// <param name="refModel">The model.</param>
		public IFWModelWrapperExtensionVM PrepareExtensionWithoutExtensible(IFWAbstractModel refModel)
		{
			return m_mapModelsToExtensions.GetOrAdd((T)refModel, model =>
			{
				V refExtension = base.PrepareExtensionForExtensible(null);
				refExtension.Model = model;
				BindToExtension(refExtension);
				return refExtension;
			});
		}

		/// <summary>
		/// Forgets the extension of a model once no wrapper of that model holds it any more.
		/// </summary>
		/// <param name="refExtension">The extension.</param>
		public void UnregisterExtensionWithoutExtensible(IFWModelWrapperExtensionVM refExtension)
		{
			T refModel = refExtension.Model as T;
			List<U> lstWrappers;
			if (refModel == null || (m_mapModelsToExtensibles.TryGetValue(refModel, out lstWrappers) && lstWrappers.Count > 0))
			{
				return;
			}

			V refRemoved;
			if (m_mapModelsToExtensions.TryRemove(refModel, out refRemoved))
			{
				UnbindFromExtension(refRemoved);
			}
		}

		protected override void HandleExtensionAttachedToExtensible(V refExtension, IIFWExtensible refExtensible)
		{
			T refModel = ((U)refExtensible).Model;
			List<U> lstWrappers = m_mapModelsToExtensibles.GetOrAdd(refModel, model => new List<U>());
			lock (lstWrappers)
			{
				lstWrappers.Add((U)refExtensible);
			}
		}

		protected override void HandleExtensionRemovedFromExtensible(V refExtension, IIFWExtensible refExtensible)
		{
			T refModel = ((U)refExtensible).Model;
			List<U> lstWrappers;
			if (refModel != null && m_mapModelsToExtensibles.TryGetValue(refModel, out lstWrappers))
			{
				lock (lstWrappers)
				{
					lstWrappers.Remove((U)refExtensible);
					if (lstWrappers.Count == 0)
					{
						List<U> lstRemoved;
						m_mapModelsToExtensibles.TryRemove(refModel, out lstRemoved);
					}
				}
			}
			UnregisterExtensionWithoutExtensible(refExtension);
		}

		protected virtual void BindToExtension(V refExtension)
		{
		}

		protected virtual void UnbindFromExtension(V refExtension)
		{
		}

		/// <summary>
		/// Gets the extension created for a given model.
		/// </summary>
		/// <param name="refModel">The model.</param>
		public V GetExtensionForModel(T refModel)
		{
			V refExtension;
			if (m_mapModelsToExtensions.TryGetValue(refModel, out refExtension))
			{
				return refExtension;
			}

			return null;
		}

		/// <summary>
		/// Checks if there is an extension created for a given model.
		/// </summary>
		/// <param name="refModel">The model.</param>
		public bool ExistsExtensionForModel(IFWAbstractModel refModel)
		{
			// The argument is cast to T, so a model of another type throws instead of returning
			// false.
			return m_mapModelsToExtensions.ContainsKey((T)refModel);
		}

		public virtual void DataAdded(object refData)
		{
		  // Objects that are not model wrappers of T are ignored.
		  if (refData is IIFWModelWrapper<T>)
			{
			  RegisterExtensible(refData as IIFWModelWrapper<T>);
			}
		}

		public virtual void DataRemoved(object refData)
		{
			if (refData is IIFWModelWrapper<T>)
			{
				UnregisterExtensible(refData as IIFWModelWrapper<T>);
			}
		}

		/// <summary>
		/// Dispose this wrapper extender.
		/// </summary>
		public override void Dispose()
		{
			// The base unregisters every extensible first, so the handlers still see these maps
			// before they are cleared.
			base.Dispose();

			if(m_mapModelsToExtensibles != null)
			{
        m_mapModelsToExtensibles.Clear();
        // The maps are set to null after disposal, so any later lookup throws.
        m_mapModelsToExtensibles = null;
			}

			if (m_mapModelsToExtensions != null)
			{
        m_mapModelsToExtensions.Clear();
        m_mapModelsToExtensions = null;
			}
		}

		#endregion
	}
}
