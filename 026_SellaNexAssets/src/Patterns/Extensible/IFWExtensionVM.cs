using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Patterns.Extensible
{
	/// <summary>
	/// Abstract extension view-model.
	/// </summary>
	public class IFWExtensionVM : IFWTreeViewModel, IIFWExtension
	{
		#region Members

		/// <summary>
		/// The extender.
		/// </summary>
		protected IIFWExtender m_refExtender = null;

		#endregion

		#region Properties

		/// <summary>
		/// The extender.
		/// </summary>
		public IIFWExtender Extender
		{
			get { return m_refExtender; }
			set
			{
				IIFWExtender refOldValue = m_refExtender;

				// Compares by reference; reassigning the same extender does not change any
				// reference count.
				if (m_refExtender != value)
				{
					m_refExtender = value;

					// The handler moves the reference count from the old extender to the new one
					// before anyone is notified.
					HandleExtenderChanged(refOldValue, m_refExtender);

					NotifyPropertyChanged("Extender");

					RaiseExtenderChanged(refOldValue, m_refExtender);
				}
			}
		}

		#endregion
		
		#region Events

		/// <summary>
		///  Occurs when the extender changes.
		/// </summary>
		public event IFWPropertyChangedEventHandler<IIFWExtender> ExtenderChanged;

		/// <summary>
		/// Raises the <see cref="ExtenderChanged"/> event.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseExtenderChanged(IIFWExtender refOldValue, IIFWExtender refNewValue)
		{
			if (ExtenderChanged != null)
			{
				ExtenderChanged(this, new IFWPropertyChangedEventArgs<IIFWExtender>(refOldValue, refNewValue));
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="IFWExtensionVM"/> class.
		/// </summary>
		public IFWExtensionVM()
		{
			// Null equals the initial field value, so this assignment changes nothing and adds no
			// reference.
			Extender = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IFWExtensionVM"/> class.
		/// </summary>
		/// <param name="refExtender">The extender.</param>
		public IFWExtensionVM(IIFWExtender refExtender)
		{
			Extender = refExtender;
		}

		/// <summary>
		/// Occurs when the extender changes.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected virtual void HandleExtenderChanged(IIFWExtender refOldValue, IIFWExtender refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.RemoveReference();
			}

			if (refNewValue != null)
			{
				refNewValue.AddReference();
			}
		}

		/// <summary>
		/// Disposes the object.
		/// </summary>
		public override void Dispose()
		{
			// Setting null releases the reference this extension holds on its extender.
			Extender = null;

			base.Dispose();
		}

		#endregion
	}
}
