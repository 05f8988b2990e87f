/*
 * Holds a literal object as a design value, set by the constructor through a protected setter. The
 * setter runs the hook, notifies and raises ExplicitValueChanged. Equality between two such values
 * uses the held object's Equals, so boxed values match by content rather than by instance. Dispose
 * clears the value through the same setter.
 */
using System;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
	public class DesignExplicityValueVM : DesignValueVM
	{
		#region Fields

		// "ExplicitValue"
		protected object m_refExplicitValue = null;

		#endregion




		#region Events

		// "ExplicitValue"
		public event IFWPropertyChangedEventHandler<object> ExplicitValueChanged = null;

		#endregion




		#region Properties

		#region properties to observe

		public object ExplicitValue
		{
			get { return m_refExplicitValue; }
			protected set
			{
				// On object this is a reference comparison: a newly boxed 5 replacing another
				// boxed 5 counts as a change and raises the events, even though Equals below
				// treats the two as equal.
				if (m_refExplicitValue != value)
				{
					object refOldValue = m_refExplicitValue;

					m_refExplicitValue = value;

					HandleExplicitValueChanged(refOldValue, m_refExplicitValue);

					NotifyPropertyChanged("ExplicitValue");
					RaiseExplicitValueChanged(refOldValue, m_refExplicitValue);
				}
			}
		}

		#endregion

		#endregion




		#region Constructors

		public DesignExplicityValueVM(object refExplicitValue)
		{
			ExplicitValue = refExplicitValue;
		}

		#endregion




		#region Methods

		#region Protected

		protected void RaiseExplicitValueChanged(object refOldValue, object refNewValue)
		{
			if (ExplicitValueChanged != null)
			{
				this.ExplicitValueChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Empty hook for subclasses; it runs before the notification and event for the same
		/// change.
		/// </summary>
		protected virtual void HandleExplicitValueChanged(object refOldValue, object refNewValue)
		{
		}

		#endregion

		#region override DesignValueVM

		public override bool Equals(object obj)
		{
			if (obj != null && obj is DesignExplicityValueVM)
			{
				DesignExplicityValueVM refValue = obj as DesignExplicityValueVM;
				// Null matches only null; otherwise the held object's Equals decides, so boxed 5
				// against boxed 5 gives true, and "a" against null gives false.
				return ExplicitValue == null? refValue.ExplicitValue == null : ExplicitValue.Equals(refValue.ExplicitValue);
			}

			return base.Equals(obj);
		}

		#endregion

		#region IFWDisposable Members

		/// <summary>
		/// Clearing through the setter raises ExplicitValueChanged when a value was held, before
		/// base disposal.
		/// </summary>
		public override void Dispose()
		{
			// "ExplicitValue"
			ExplicitValue = null;

			base.Dispose();
		}

		#endregion

		#endregion
	}
}
