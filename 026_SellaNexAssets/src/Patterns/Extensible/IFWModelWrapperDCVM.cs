using SellaNex.Events;
using SellaNex.Assets.DomainComponents;
using SellaNex.DataModel;
using SellaNex.DataModel.Events;
using SellaNex.Assets.Contracts;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Patterns.Extensible
{
	/// <summary>
	/// Generic class for model wrapper.
	/// </summary>
	/// <typeparam name="T">The model type.</typeparam>
	public partial class IFWModelWrapperDCVM<T> : IFWActivityVM, IIFWModelWrapper<T> where T : IFWAbstractModel
	{
		#region Members

		/// <summary>
		/// The model associated with the view and his view presenter.
		/// </summary>
		protected T m_refModel = default(T);

		#endregion

		#region Properties

		/// <summary>
		/// Model associated with the view and his view presenter.
		/// </summary>
		public T Model
		{
			get { return m_refModel; }
			set
			{
				T refOldValue = m_refModel;

				// Compares by reference, so assigning the same model raises nothing.
				if (m_refModel != value)
				{
					m_refModel = value;
					// Subclasses see the change before the property notification and the
					// ModelChanged tree event.
					HandleModelChanged(refOldValue, m_refModel);
					NotifyPropertyChanged("Model");

					RaiseModelChanged();
				}
			}
		}

		/// <summary>
		/// The add and remove handlers stay attached to whichever collection this field holds.
		/// </summary>
		protected IFWObservableCollection<IIFWExtension> m_refExtensions;

		/// <summary>
		/// The set of extensions for the model wrapper.
		/// </summary>
		public IFWObservableCollection<IIFWExtension> Extensions
		{
			get
			{
				return m_refExtensions;
			}
			set
			{
				var refOldValue = m_refExtensions;

				if (m_refExtensions != value)
				{
					m_refExtensions = value;
					NotifyPropertyChanged("Extensions");

					// Moves the add and remove handlers to the new collection, so reference
					// counting follows it.
					HandleExtensionsChanged(refOldValue, value);
				}
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// The model has changed.
		/// </summary>
		[IFWViewModelInterfaceEvent]
		public event IFWTreeEventHandler ModelChanged
		{
			add { AddTreeEventHandler(IFWModelChangedEventArgs.ModelChangedEvent, value); }
			remove { RemoveTreeEventHandler(IFWModelChangedEventArgs.ModelChangedEvent, value); }
		}

		/// <summary>
		/// Raised the ModelChanged event.
		/// </summary>
		public void RaiseModelChanged()
		{
			RaiseEvent(new IFWModelChangedEventArgs(this, Model));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Constructor
		/// </summary>
		public IFWModelWrapperDCVM()
		{
			// Going through the setter attaches the reference counting handlers from the start.
			Extensions = new IFWObservableCollection<IIFWExtension>();
		}

		private void OnExtensionsItemRemoved(object sender, IFWGenericEventArgs<object> e)
		{
			var refReferencable = e.Param as IIFWReferencable;
			if (refReferencable != null)
			{
				// Every extension removed from the collection gives up the reference it gained
				// when it was added.
				refReferencable.RemoveReference();
			}
		}

		private void OnExtensionsItemAdded(object sender, IFWGenericEventArgs<object> e)
		{
			var refReferencable = e.Param as IIFWReferencable;
			if (refReferencable != null)
			{
				// Items that do not implement IIFWReferencable are added without any counting.
				refReferencable.AddReference();
			}
		}

		/// <summary>
		/// Notify the derived class instance that the model has been exchanged.
		/// </summary>
		protected virtual void HandleModelChanged(T refOldValue, T refNewValue)
		{
		}

		protected virtual void HandleExtensionsChanged(IFWObservableCollection<IIFWExtension> refOldValue, IFWObservableCollection<IIFWExtension> refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.ItemAdded -= OnExtensionsItemAdded;
				refOldValue.ItemRemoved -= OnExtensionsItemRemoved;
			}

			if (refNewValue != null)
			{
				refNewValue.ItemAdded += OnExtensionsItemAdded;
				refNewValue.ItemRemoved += OnExtensionsItemRemoved;
			}
		}

		/// <summary>
		/// Clears the extensions and the model, then disposes the object.
		/// </summary>
		public override void Dispose()
		{
			// Clearing first, while the handlers are still attached, releases each extension's
			// reference; setting null first would skip that.
			Extensions.Clear();
			Extensions = null;

			// Raises ModelChanged with a default model before the base is disposed.
			Model = default(T);

			base.Dispose();
		}

		#endregion
	}
}
