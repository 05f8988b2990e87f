/*
 * This generic template action writes one value to a named property of a chosen part of the
 * visual, by default its Visual part. When the value is a tree view model, its DataChanged tree
 * event is relayed as ActionChanged. A change inside the value can therefore make the owning
 * template request a new apply. Apply reports the property name and part it wrote, so the caller
 * knows which property was touched.
 */
using System;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel.TreeViewModel;


namespace SellaNex.Assets.Templates.Generic.Actions
{
	public class IFWTemplateSetPropertyAction<T> : IFWTemplateAction<T>, IIFWTemplateSetPropertyAction where T : IFWVisualVM
	{
		protected IFWCompositePartTypes m_refPartType = IFWCompositePartTypes.Visual;
		public IFWCompositePartTypes PartType
		{
			get { return m_refPartType; }
			set
			{
				if (m_refPartType != value)
				{
					m_refPartType = value;

					NotifyPropertyChanged("PartType");
				}
			}
		}

		protected string m_refPropertyName;
		public string PropertyName
		{
			get { return m_refPropertyName; }
			set
			{
				if (m_refPropertyName != value)
				{
					m_refPropertyName = value;

					NotifyPropertyChanged("PropertyName");
				}
			}
		}

		protected object m_refPropertyValue;
		public object PropertyValue
		{
			get { return m_refPropertyValue; }
			set
			{
				var refOldValue = m_refPropertyValue;

				if (ValidatePropertyValueChange(refOldValue, value))
				{
					m_refPropertyValue = value;

					HandlePropertyValueChanged(refOldValue, m_refPropertyValue);

					NotifyPropertyChanged("PropertyValue");
				}
			}
		}

		/// <summary>
		/// This is a reference comparison on object: two boxed copies of the same number count as
		/// different, so reassigning one runs the handler.
		/// </summary>
		protected virtual bool ValidatePropertyValueChange(object refOldValue, object refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// The DataChanged subscription moves from the old value to the new one, so only the
		/// current value can trigger ActionChanged.
		/// </summary>
		protected virtual void HandlePropertyValueChanged(object refOldValue, object refNewValue)
		{
			{
				var refOldValueAsTreeViewModel = refOldValue as IFWTreeViewModel;
				if (refOldValueAsTreeViewModel != null)
				{
					refOldValueAsTreeViewModel.RemoveTreeEventHandler("DataChanged", new IFWTreeEventHandler<IFWTreeEventArgs<object>>(OnPropertyValueDataChanged));
				}
			}

			{
				var refNewValueAsTreeViewModel = refNewValue as IFWTreeViewModel;
				if (refNewValueAsTreeViewModel != null)
				{
					refNewValueAsTreeViewModel.AddTreeEventHandler("DataChanged", new IFWTreeEventHandler<IFWTreeEventArgs<object>>(OnPropertyValueDataChanged));
				}
			}
		}

		private void OnPropertyValueDataChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> refArgs)
		{
			RaiseActionChanged();
		}

		public override IFWTemplatesApplyResult Apply(T refVisual, IFWTemplateContext refContext)
		{
			// A null name or value means the action writes nothing, so a null value cannot be set
			// through it.
			if (PropertyName != null && PropertyValue != null)
			{
				refVisual.SetPartPropertyValue(PartType, PropertyName, PropertyValue);

				return new IFWTemplatesApplyResult
				{
					AffectedProperty = new Tuple<string, IFWCompositePartTypes>(PropertyName, PartType)
				};
			}

			return IFWTemplatesApplyResult.EmptyResult;
		}

		public override void Dispose()
		{
			PropertyName = null;
			// Setting the value to null detaches the DataChanged handler from a tree view model
			// value.
			PropertyValue = null;

			base.Dispose();
		}
	}
}
