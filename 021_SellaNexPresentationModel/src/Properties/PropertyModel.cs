using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using System;
using System.Linq;

namespace SellaNex.Presentation.Model.Properties
{
public partial  class PropertyModel : AbstractModel
{
	/// <summary>
	/// The initial type is Domain, so a fresh property resolves its path under "DomainComponent/"
	/// until the type is changed.
	/// </summary>
	protected PartEnumType m_eType = PartEnumType.Domain;
	/// <summary>
	/// Represent the Type of the Property. DomainComponent/PhysicalComponent Property or SuperVisor Property
	/// </summary>
	public PartEnumType Type
	{
		get
		{
			return m_eType;
		}
		set
		{
			// The old value is captured before assignment so that the handler, the view
			// notification and the event all receive both the previous and the new type.
			PartEnumType refOldValue = m_eType;

			// Check whether the specified value is valid
			if (ValidateTypeChange(refOldValue, value) == true)
			{
				// Perform the concrete change
				m_eType = value;

				// Update the model, with respect to the specified change
				HandleTypeChanged(refOldValue, m_eType);

				// Notify local view model changes
				NotifyPropertyChanged("Type", refOldValue, value);

				// Notify external parties about this change
				RaiseTypeChanged(refOldValue, m_eType);
			}
		}
	}

	#region TypeChanged Event

	/// <summary>
	/// Represents the action to invoke when the Type property changes.
	/// Handlers will receive, through their Old and New properties (see the IFWPropertyChangedEventArgs
	/// object), the previous and new values of the Type respectively.
	/// </summary>
	public event IFWPropertyChangedEventHandler<PartEnumType> TypeChanged;

	/// <summary>
	/// Call this from within a concrete model instance when you want to raise a TypeChanged event.
	/// </summary>
	/// <param name="refOldValue">Previous Type value.</param>
	/// <param name="refNewValue">New Type value.</param>
	protected void RaiseTypeChanged(PartEnumType refOldValue, PartEnumType refNewValue)
	{
		if (TypeChanged != null)
		{
			// The event is raised last, after HandleTypeChanged has already rebuilt the local
			// reference context, so handlers see a model that is consistent with the new type.
			TypeChanged(this, new IFWPropertyChangedEventArgs<PartEnumType>(refOldValue, refNewValue));
		}
	}

	#endregion

	#region Name

	protected string m_strName;
	/// <summary>
	/// Represent the Name of the the Property.
	/// </summary>
	public string Name
	{
		get
		{
			return m_strName;
		}
		set
		{
			string refOldValue = m_strName;

			// Check whether the specified value is valid
			if (ValidateNameChange(refOldValue, value) == true)
			{
				// Perform the concrete change, and intern new string if it's not null.
				m_strName = value != null ? string.Intern(value) : null;

				// Update the model, with respect to the specified change
				HandleNameChanged(refOldValue, m_strName);

				// Notify local view model changes
				NotifyPropertyChanged("Name", refOldValue, m_strName);

				// Notify external parties about this change
				RaiseNameChanged(refOldValue, m_strName);
			}
		}
	}

	#region NameChanged Event

	/// <summary>
	/// Represents the action to invoke when the Name property changes.
	/// Handlers will receive, through their Old and New properties (see the IFWPropertyChangedEventArgs
	/// object), the previous and new values of the Name respectively.
	/// </summary>
	public event IFWPropertyChangedEventHandler<string> NameChanged;

	/// <summary>
	/// Call this from within a concrete model instance when you want to raise a NameChanged event.
	/// </summary>
	/// <param name="refOldValue">Previous Name value.</param>
	/// <param name="refNewValue">New Name value.</param>
	protected void RaiseNameChanged(string refOldValue, string refNewValue)
	{
		if (NameChanged != null)
		{
			// The Name event is raised only when ValidateNameChange accepted the value; assigning
			// the current name again raises nothing.
			NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
		}
	}

	#endregion

	#endregion

	#region Value

	protected PropertyValueModel m_refValue;
	/// <summary>
	/// Represent the Value of the the Property
	/// </summary>
	[IFWRegisterChildAttribute]
	public PropertyValueModel Value
	{
		get
		{
			return m_refValue;
		}
		set
		{
			// The previous value is passed to HandleValueChanged, which detaches it from this
			// property before the new value is attached.
			PropertyValueModel refOldValue = m_refValue;

			// Check whether the specified value is valid
			if (ValidateValueChange(refOldValue, value) == true)
			{
				// Perform the concrete change
				m_refValue = value;

				// Update the model, with respect to the specified change
				HandleValueChanged(refOldValue, m_refValue);

				// Notify local view model changes
				NotifyPropertyChanged("Value", refOldValue, value);

				// Notify external parties about this change
				RaiseValueChanged(refOldValue, m_refValue);
			}
		}
	}

	#region ValueChanged Event

	/// <summary>
	/// Represents the action to invoke when the Value property changes.
	/// Handlers will receive, through their Old and New properties (see the IFWPropertyChangedEventArgs
	/// object), the previous and new values of the Value respectively.
	/// </summary>
	public event IFWPropertyChangedEventHandler<PropertyValueModel> ValueChanged;

	/// <summary>
	/// Call this from within a concrete model instance when you want to raise a ValueChanged event.
	/// </summary>
	/// <param name="refOldValue">Previous Value value.</param>
	/// <param name="refNewValue">New Value value.</param>
	protected void RaiseValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
	{
		if (ValueChanged != null)
		{
			// When this fires, the new value already carries this property's reference context and
			// RuntimeData has already been updated from its Data.
			ValueChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
		}
	}

	#endregion

	#endregion

	#region RuntimeData

	/// <summary>
	/// Event associated to RuntimeDataChanged tree event.
	/// </summary>
	public event IFWTreeEventHandler<IFWTreeEventArgs<object>> RuntimeDataChanged
	{
		add
		{
			// This event has no delegate field of its own; handlers are kept in the tree event
			// registry under RuntimeDataChangedTreeEvent.
			AddTreeEventHandler(RuntimeDataChangedTreeEvent, value);
		}
		remove
		{
			RemoveTreeEventHandler(RuntimeDataChangedTreeEvent, value);
		}
	}

	protected object m_refRuntimeData;

	/// <summary>
	/// Represents the current runtime value of this property.
	/// This accessor is protected to ensure this property can not be modified through the
	/// usual property setting / control binding scenarios.
	/// Just a handy version of the Data property, common to all property values.
	/// </summary>
	public object RuntimeData
	{
		get
		{
			return m_refRuntimeData;
		}
		protected set
		{
			// String runtime data is interned in the same way as names, so repeated values share
			// one instance.
			if (value is string)
			{
				m_refRuntimeData = String.Intern(value as string);
			}
			else
			{
				m_refRuntimeData = value;
			}
			// RaiseRuntimeDataChanged sends this same notification again, so listeners get
			// "RuntimeData" twice for each assignment.
			NotifyPropertyChanged("RuntimeData");

			// In addition to that, raise an event down the tree
			RaiseRuntimeDataChanged();
		}
	}

	/// <summary>
	/// Call this to raise a RuntimeDataChanged tree event.
	/// </summary>
	protected void RaiseRuntimeDataChanged()
	{
		// First of all, do a local property changed
		NotifyPropertyChanged("RuntimeData");

		// Then, raise the tree event
		RaiseEvent(new IFWTreeEventArgs<object>(RuntimeDataChangedTreeEvent, this, RuntimeData));
	}
	#endregion

	#region RuntimeDataChanged Event

	/// <summary>
	/// Description of the RuntimeDataChanged event.
	/// </summary>
	public static IFWTreeEvent RuntimeDataChangedTreeEvent = new IFWTreeEvent("RuntimeDataChanged", IFWRoutingMode.None);

	#endregion
}
}
