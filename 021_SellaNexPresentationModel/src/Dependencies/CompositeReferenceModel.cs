using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Dependencies;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Dependencies
{
	/// <summary>
	/// This class stores the acceded model in an asset. (for a clone)
	/// </summary>
	public class CompositeReferenceModel : ReferenceModel
	{
	#region Register.Automatic property 'Name'
		/// <summary>
		/// This property's the composite name
		/// </summary>
		protected string m_strName;

		/// <summary>
		/// This property's the composite name
		/// </summary>
		public string Name
		{
			get
			{
				return m_strName;
			}

			// Unlike the context classes, the change test is a virtual validator, so subclasses
			// can reject or force a change.
			set
			{
				string refOldValue = m_strName;

				if (ValidateNameChange(refOldValue, value))
				{
					// Stored strings are interned so repeated names across many reference records
					// share one instance; null is kept as null because Intern rejects it.
					m_strName = value != null ? string.Intern(value) : null;
					HandleNameChanged(refOldValue, m_strName);
					// This overload passes old and new values along with the property name.
					NotifyPropertyChanged("Name", refOldValue, m_strName);
					RaiseNameChanged(refOldValue, m_strName);
				}
			}
		}
		#endregion
		#region Register.Event 'NameChanged'
		/// <summary>
		/// Events triggered when the property 'Name changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<string> NameChanged;

		/// <summary>
		/// Triggers the event 'Name changed'. 
		/// </summary>
		/// <param name="refOldValue">The old value of the property 'Name'.</param>
		/// <param name="refNewValue">The new value of the property 'Name'.</param>
		protected void RaiseNameChanged(string refOldValue, string refNewValue)
		{
			if (NameChanged != null)
			{
				NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}
		#endregion
	#region Register.Validate value
		/// <summary>
		/// Default rule: accept only a value different from the current one, compared by string
		/// value.
		/// </summary>
		protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}
		#endregion
	#region Register.Handle
		protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
		{
		}
		#endregion

		#region Constructor

		public CompositeReferenceModel()
		{

		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="refCompositeModel"></param>
		public CompositeReferenceModel(CompositeModel refCompositeModel)
			: base(refCompositeModel)
		{
			// Only the name is copied from the composite; the base constructor ignores its
			// argument, so no link to the live model is kept.
			Name = refCompositeModel.Name;
		}
		#endregion

		/// <summary>
		/// Base properties are filled first, then Name only when the source is also a composite
		/// reference; other source types leave Name untouched.
		/// </summary>
		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);

			if (refObj is CompositeReferenceModel)
			{
				CompositeReferenceModel refCompositeReferenceModel = refObj as CompositeReferenceModel;
				Name = refCompositeReferenceModel.Name;
			}
		}
	}
}
