using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.DomainComponents;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Patterns.Dynamics
{
	/// <summary>
	/// Dynamic activity abstract class.
	/// Powered time sensitive elements ViewModel. The activity follows a start/stop workflow.
	/// </summary>
	[Obsolete]
	public class IFWDynamicActivityDCVM : IFWActivityVM, IIFWDynamicContract
	{
		#region Members

		/// <summary>
		/// The map between the dynamic property's name and its value
		/// </summary>
		protected Dictionary<string, object> m_mapDynamicPropertyNameToValues = new Dictionary<string, object>();

		#endregion

		#region Methods
		#region Events

		/// <summary>
		/// The tree event raised when a dynamic event occurs
		/// </summary>
		[IFWViewModelInterfaceEvent]
		public event IFWTreeEventHandler DynamicEvent
		{
			add { AddTreeEventHandler(IFWDynamicEventEventArgs.DynamicEventEvent, value); }
			remove { RemoveTreeEventHandler(IFWDynamicEventEventArgs.DynamicEventEvent, value); }
		}

		/// <summary>
		/// Raise the dynamic event
		/// </summary>
		/// <param name="strDynamicEventName">The name of the dynamic event to raise</param>
		public void RaiseDynamicEvent(string strDynamicEventName)
		{
			RaiseEvent(new IFWDynamicEventEventArgs(this, strDynamicEventName));
		}

		/// <summary>
		/// The event raised when a dynamic property has been added
		/// </summary>
		public event EventHandler<IFWGenericEventArgs<string>> DynamicPropertyAdded;

		/// <summary>
		/// Raise a dynamic property added event
		/// </summary>
		/// <param name="refArgument">The name of the dynamic property</param>
		protected void RaiseDynamicPropertyAdded(string refArgument)
		{
			EventHandler<IFWGenericEventArgs<string>> handler = DynamicPropertyAdded;
			if (handler != null)
			{
				handler(this, new IFWGenericEventArgs<string>(refArgument));
			}
		}

		/// <summary>
		/// The event raised when a dynamic property has been removed
		/// </summary>
		public event EventHandler<IFWGenericEventArgs<string>> DynamicPropertyRemoved;

		/// <summary>
		/// Raise a dynamic property removed event
		/// </summary>
		/// <param name="refArgument">The name of the dynamic property</param>
		protected void RaiseDynamicPropertyRemoved(string refArgument)
		{
			EventHandler<IFWGenericEventArgs<string>> handler = DynamicPropertyRemoved;
			if (handler != null)
			{
				handler(this, new IFWGenericEventArgs<string>(refArgument));
			}
		}

		/// <summary>
		/// The event raised when a dynamic property value has changed
		/// </summary>
		public event EventHandler<IFWGenericEventArgs<string>> DynamicPropertyValueChanged;

		/// <summary>
		/// Raise a dynamic property value changed event
		/// </summary>
		/// <param name="refArgument">The name of the dynamic property</param>
		protected void RaiseDynamicPropertyValueChanged(string refArgument)
		{
			EventHandler<IFWGenericEventArgs<string>> handler = DynamicPropertyValueChanged;
			if (handler != null)
			{
				handler(this, new IFWGenericEventArgs<string>(refArgument));
			}
		}

		#endregion

		/// <summary>
		/// Get the list of the dynamic property's names
		/// </summary>
		/// <returns>The list of dynamic property's names</returns>
		public virtual List<string> GetDynamicProperties()
		{
			// Returns a copy of the names, so callers may change the list without affecting the
			// dictionary.
			return m_mapDynamicPropertyNameToValues.Keys.ToList();
		}

		/// <summary>
		/// Verify if the ViewModel has a specific dynamic property
		/// </summary>
		/// <param name="strPropertyName">The property's name</param>
		/// <returns>true if the dynamic property exists, false otherwise.</returns>
		public virtual bool HasDynamicProperty(string strPropertyName)
		{
			return m_mapDynamicPropertyNameToValues.ContainsKey(strPropertyName);
		}

		/// <summary>
		/// Get the value of a specific dynamic property.
		/// </summary>
		/// <param name="strPropertyName">The name of the property to retrieve</param>
		/// <param name="refValue">The value of the retrieved property or null if no dynamic property named strPropertyName exists</param>
		/// <returns>true if the dynamic property strPropertyName exists, false otherwise.</returns>
		public virtual bool GetDynamicPropertyValue(string strPropertyName, out object refValue)
		{
			// The out value is null on a miss; a stored null value also returns true, so test the
			// return value, not the out value.
			refValue = null;
			if (m_mapDynamicPropertyNameToValues.ContainsKey(strPropertyName))
			{
				refValue = m_mapDynamicPropertyNameToValues[strPropertyName];
				return true;
			}

			return false;
		}

		/// <summary>
		/// Set a specific new dynamic property
		/// </summary>
		/// <param name="strPropertyName">The name of the property to set</param>
		/// <param name="refValue">The value of the property to set.</param>
		/// <returns>True if the dynamic property has been set, false otherwise</returns>
		public override bool SetProperty(string strPropertyName, object refValue)
		{
			// Declared properties take priority; only names the base class does not handle become
			// dynamic properties.
			if (base.SetProperty(strPropertyName, refValue))
			{
				return true;
			}

			// The check must come before the write, or every set would be reported as a value
			// change instead of an addition.
			bool bDynamicPropertyAlreadyExists = m_mapDynamicPropertyNameToValues.ContainsKey(strPropertyName);
			// Any name is accepted and the value is stored even when it equals the old one, so the
			// changed event fires again for the same value.
			m_mapDynamicPropertyNameToValues[strPropertyName] = refValue;

			if (!bDynamicPropertyAlreadyExists)
			{
				RaiseDynamicPropertyAdded(strPropertyName);
			}
			else
			{
				RaiseDynamicPropertyValueChanged(strPropertyName);
			}

			// Always true past this point: an unknown name is never rejected, it is added as a new
			// dynamic property.
			return true;
		}

		/// <summary>
		/// Removes all dynamic properties and disposes the object.
		/// </summary>
		public override void Dispose()
		{
			// Handlers must not add or remove dynamic properties here, because changing the
			// dictionary while enumerating its keys throws.
			foreach (string strDynamicPropertyName in m_mapDynamicPropertyNameToValues.Keys)
			{
				RaiseDynamicPropertyRemoved(strDynamicPropertyName);
			}

			// Cleared only after every removal has been announced, so handlers can still read the
			// values.
			m_mapDynamicPropertyNameToValues.Clear();

			base.Dispose();
		}

		#endregion
	}
}
