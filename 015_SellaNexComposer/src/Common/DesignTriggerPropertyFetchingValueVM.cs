/*
 * Binding value that takes its source from a property of the enclosing trigger, chosen by
 * PropertyPath. It resolves only inside a binding context that carries a trigger context. There it
 * picks the first trigger property whose BindingName equals the path, and that property records
 * the caller's reference tag. Two instances compare equal when their paths are equal. Disposal
 * clears the path, which raises the usual change events before the base cleanup.
 */
using System;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Common
{
	public class DesignTriggerPropertyFetchingValueVM : DesignBindingValueVM
	{
		#region Properties
		protected string m_refPropertyPath = null;
		public string PropertyPath
		{
			get
			{
				return m_refPropertyPath;
			}
			// Order on change: the hook runs, then the notification, then PropertyPathChanged with
			// the old and new values. An equal value does nothing.
			set
			{
				String refOldValue = m_refPropertyPath;
				if (m_refPropertyPath != value)
				{
					m_refPropertyPath = value;
					HandlePropertyPathChanged(refOldValue, m_refPropertyPath);
					NotifyPropertyChanged("PropertyPath");
					RaisePropertyPathChanged(refOldValue, m_refPropertyPath);
				}
			}
		}
		#endregion

		#region Constructors Destructors
		public DesignTriggerPropertyFetchingValueVM(string strPropertyPath)
		{
			PropertyPath = strPropertyPath;
		}
		#endregion

		#region Events
		#region PropertyPath
		public event IFWPropertyChangedEventHandler<String> PropertyPathChanged;
		protected void RaisePropertyPathChanged(String refOldValue, String refNewValue)
		{
			if (PropertyPathChanged != null)
			{
				PropertyPathChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
			}
		}
		protected virtual void HandlePropertyPathChanged(String refOldValue, String refNewValue){}
		#endregion
		#endregion

		#region Methods
		/// <summary>
		/// Resolves only within a trigger context; otherwise returns null. The first matching
		/// property definition, when one is found, records strReferenceTag as a reference.
		/// </summary>
		public override DesignNamedValueDefinitionVM GetBindingSource(CompositeModel refOwner, string strReferenceTag, DesignBindingContext refContext = null)
		{
			var refServices = refOwner.ServicesLocator;

			DesignNamedValueDefinitionVM refBindingSource = null;
			// Without a context or a trigger context, the method returns null even if the owner
			// has matching properties. When TriggerContext is set, its Definition must be
			// non-null.
			if (refContext != null && refContext.TriggerContext != null)
			{
				// Find property definition
                var refDesignTriggerPropertyDefinition = refContext.TriggerContext.Definition.Properties.Where(item => item.BindingName == PropertyPath).FirstOrDefault();
				refBindingSource = refDesignTriggerPropertyDefinition;
				if (refDesignTriggerPropertyDefinition != null)
				{
					refDesignTriggerPropertyDefinition.AddReference(strReferenceTag);
				}
			}

			return refBindingSource;
		}

		/// <summary>
		/// Two instances are equal exactly when their PropertyPath strings are equal, so two null
		/// paths also count as equal. Any other object falls back to the base comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj != null && 
					obj is DesignTriggerPropertyFetchingValueVM)
			{
				DesignTriggerPropertyFetchingValueVM otherVM = obj as DesignTriggerPropertyFetchingValueVM;
				return this.PropertyPath == otherVM.PropertyPath;
			}
			else 
			{
				return base.Equals(obj);
			}
		}

		public override void Dispose()
		{
			// Clearing the path goes through the setter, so a non-null path raises
			// PropertyPathChanged with new value null before the base dispose.
			PropertyPath = null;

			base.Dispose();
		}
		#endregion
	}
}
