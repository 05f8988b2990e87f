/*
 * This template condition matches a visual when the value found at a property path on it equals a
 * given value written as a string. Both settings are plain strings with change events, and no
 * lookup happens until MatchesCondition. That method reads the path through reflection on each
 * call. The awaited string is converted to the found value's runtime type before comparing, so one
 * string can test properties of different types.
 */
using SellaNex.Assets.Composites;
using SellaNex.Assets.Templates.Generic.Conditions;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;


namespace SellaNex.Assets.Templates.Asset.Conditions
{
	public class IFWAssetTemplatePropertyValueCondition : IFWTemplateCondition<IFWVisualVM>
	{
		protected string m_refPropertyPath = "";
		public string PropertyPath
		{
			get { return m_refPropertyPath; }
			set
			{
				var refOldValue = m_refPropertyPath;

				// Assigning an equal string again is ignored, so no events fire.
				if (ValidatePropertyPathChange(refOldValue, value))
				{
					m_refPropertyPath = value;

					HandlePropertyPathChanged(refOldValue, m_refPropertyPath);
					NotifyPropertyChanged("PropertyPath");

					RaisePropertyPathChanged(refOldValue, m_refPropertyPath);
				}
			}
		}

		protected virtual void HandlePropertyPathChanged(string refOldValue, string refNewValue)
		{ }

		protected virtual bool ValidatePropertyPathChange(string refOldValue, string refRequestedValue)
		{ return refOldValue != refRequestedValue; }

		public event IFWPropertyChangedEventHandler<string> PropertyPathChanged;
		protected void RaisePropertyPathChanged(string refOldValue, string refNewValue)
		{
			var refHandler = PropertyPathChanged;

			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}


		protected string m_refAwaitedValue = "";
		public string AwaitedValue
		{
			get { return m_refAwaitedValue; }
			set
			{
				var refOldValue = m_refAwaitedValue;

				if (ValidateAwaitedValueChange(refOldValue, value))
				{
					m_refAwaitedValue = value;

					HandleAwaitedValueChanged(refOldValue, m_refAwaitedValue);
					NotifyPropertyChanged("AwaitedValue");

					RaiseAwaitedValueChanged(refOldValue, m_refAwaitedValue);
				}
			}
		}

		protected virtual void HandleAwaitedValueChanged(string refOldValue, string refNewValue)
		{ }

		protected virtual bool ValidateAwaitedValueChange(string refOldValue, string refRequestedValue)
		{ return refOldValue != refRequestedValue; }


		public event IFWPropertyChangedEventHandler<string> AwaitedValueChanged;
		protected void RaiseAwaitedValueChanged(string refOldValue, string refNewValue)
		{
			var refHandler = AwaitedValueChanged;

			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		public override bool MatchesCondition(IFWVisualVM refCandidate, IFWTemplateContext refContext)
		{
			if (refCandidate != null)
			{
				// The path is resolved against the visual itself, not against one of its composite
				// parts.
				object foundValue = IFWReflection.GetValueOfPropertyFromPath(refCandidate, PropertyPath);
				// A null found value never matches, so there is no way to await a null property.
				if (foundValue != null)
				{
					// For example, if the path yields a boxed int, AwaitedValue is converted to
					// int and the two are compared with Equals. The found value's Equals decides,
					// so the converted value must be of a type it accepts.
					object convertedAwaitedValue = IFWReflection.ConvertToType(foundValue.GetType(), AwaitedValue);
					return foundValue.Equals(convertedAwaitedValue);
				}
			}

			return false;
		}

		public override void Dispose()
		{
			// Resetting both strings to null raises their change events one last time, before the
			// base disposal.
			PropertyPath = null;
			AwaitedValue = null;

			base.Dispose();
		}
	}
}
