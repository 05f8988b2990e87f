/*
 * Wraps a System.Type given at construction as a design type; the setter is protected, so outside
 * code can only read the type. The setter stores the value, runs the empty virtual hook, sends the
 * property-changed notification and raises SystemTypeChanged with the old and new types.
 */
using System;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
	public class DesignExplicitTypeVM : DesignTypeVM
	{
		#region Fields

		// "SystemType"
		protected Type m_refSystemType = null;

		#endregion




		#region Events

		// "SystemType"
		public event IFWPropertyChangedEventHandler<Type> SystemTypeChanged = null;

		#endregion




		#region Properties

		#region override DesignTypeVM

		// "SystemType"
		public override Type SystemType
		{
			get { return m_refSystemType; }
			protected set
			{
				if (m_refSystemType != value)
				{
					Type refOldValue = m_refSystemType;

					m_refSystemType = value;

					HandleSystemTypeChanged(refOldValue, m_refSystemType);

					NotifyPropertyChanged("SystemType");
					RaiseSystemTypeChanged(refOldValue, m_refSystemType);
				}
			}
		}

		#endregion

		#endregion




		#region Constructors

		public DesignExplicitTypeVM(Type typSystemType)
		{
			// Passing null leaves the field null and raises nothing, because the setter sees no
			// change from the initial null.
			SystemType = typSystemType;
		}

		#endregion




		#region Methods

		#region Protected

		// "SystemType"
		protected void RaiseSystemTypeChanged(Type refOldValue, Type refNewValue)
		{
			if (this.SystemTypeChanged != null)
			{
				this.SystemTypeChanged(this, new IFWPropertyChangedEventArgs<Type>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Empty hook for subclasses; it runs before the notification and event for the same
		/// change.
		/// </summary>
		protected virtual void HandleSystemTypeChanged(Type refOldValue, Type refNewValue)
		{
		}

		#endregion

		#endregion
	}
}
