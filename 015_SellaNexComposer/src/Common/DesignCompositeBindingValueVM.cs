/*
 * Represents a binding value that points to a property path on a CompositeModel. The Source and
 * PropertyPath setters each store the value, run a virtual hook, send a property-changed
 * notification and raise a typed event. GetBindingSource gets the design composite manager from
 * the owner's services locator. It fetches the design definition for Source under a temporary tag,
 * asks that definition for the named value at PropertyPath, and releases the tag before returning.
 * Two bindings are equal when Source and PropertyPath both match.
 */
using System;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
	public class DesignCompositeBindingValueVM : DesignBindingValueVM
	{
		#region Fields

		// "Source"
		protected CompositeModel m_refSource = null;


		// "PropertyPath"
		protected string m_refPropertyPath = null;

		#endregion




		#region Events

		// "Source"
		public event IFWPropertyChangedEventHandler<CompositeModel> SourceChanged = null;


		// "PropertyPath"
		public event IFWPropertyChangedEventHandler<string> PropertyPathChanged = null;

		#endregion




		#region Properties

		#region properties to observe

		public CompositeModel Source
		{
			get { return m_refSource; }
			protected set
			{
				if (m_refSource != value)
				{
					CompositeModel refOldValue = m_refSource;

					m_refSource = value;

					HandleSourceChanged(refOldValue, m_refSource);

					NotifyPropertyChanged("Source");
					RaiseSourceChanged(refOldValue, m_refSource);
				}
			}
		}

		public string PropertyPath
		{
			get
			{
				return m_refPropertyPath;
			}
			set
			{
				// String inequality compares contents, so assigning an equal string held in a
				// different instance raises nothing.
				if (m_refPropertyPath != value)
				{
					string refOldValue = m_refPropertyPath;

					m_refPropertyPath = value;

					HandlePropertyPathChanged(refOldValue, m_refPropertyPath);

					NotifyPropertyChanged("PropertyPath");
					RaisePropertyPathChanged(refOldValue, m_refPropertyPath);
				}
			}
		}

		#endregion

		#endregion




		#region Constructors

		/// <summary>
		/// Source is assigned before PropertyPath, so the two hooks and events run in that order
		/// during construction.
		/// </summary>
		public DesignCompositeBindingValueVM(CompositeModel refSource, string strPropertyPath)
		{
			Source = refSource;
			PropertyPath = strPropertyPath;
		}

		#endregion




		#region Methods

		#region Protected

		protected void RaiseSourceChanged(CompositeModel refOldValue, CompositeModel refNewValue)
		{
			if (this.SourceChanged != null)
			{
				this.SourceChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
			}
		}

		protected void RaisePropertyPathChanged(string refOldValue, string refNewValue)
		{
			if (this.PropertyPathChanged != null)
			{
				this.PropertyPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleSourceChanged(CompositeModel refOldValue, CompositeModel refNewValue)
		{
		}

		protected virtual void HandlePropertyPathChanged(string refOldValue, string refNewValue)
		{
		}

		#endregion

		#region override DesignBindingValueVM

		/// <summary>
		/// Returns null when Source is null; refOwner is read before that check, so it must be
		/// non-null even then.
		/// </summary>
		public override DesignNamedValueDefinitionVM GetBindingSource(CompositeModel refOwner, string strReferenceTag, DesignBindingContext refContext = null)
		{
			IIFWServicesLocator refServicesLocator = refOwner.ServicesLocator;

			DesignNamedValueDefinitionVM refNamedValue = null;
			if (Source != null)
			{
				IDesignCompositeManager refDesignCompositeManager = refServicesLocator.Resolve<IDesignCompositeManager>();
			    // The definition is taken under the "DCBV_GBS" tag only for the lookup and
			    // released with the same tag two steps later, so this method keeps no lasting
			    // reference.
			    DesignLocalCompositeDefinitionVM refDesignCompositeDefinition = refDesignCompositeManager.GetDesignCompositeDefinition(Source, "DCBV_GBS");

				// The caller's reference tag is passed through unchanged to the lookup on the
				// composite definition.
				refNamedValue = refDesignCompositeDefinition.GetPropertyDefinitionForBindingPath(PropertyPath, strReferenceTag);
				
				refDesignCompositeDefinition.RemoveReference("DCBV_GBS");
			}

			return refNamedValue;
		}

		public override bool Equals(object obj)
		{
			if (obj != null && obj is DesignCompositeBindingValueVM)
			{
				DesignCompositeBindingValueVM refBinding = obj as DesignCompositeBindingValueVM;
				// PropertyPath uses string value equality, so two bindings to the same model with
				// path "Name" compare equal, and two null paths also match.
				return Source == refBinding.Source && PropertyPath == refBinding.PropertyPath;
			}

		    // Objects of any other type fall back to the base comparison.
		    return base.Equals(obj);
		}

		#endregion

		#region IFWDisposable Members

		public override void Dispose()
		{
			// "Source"
			Source = null;

			// "PropertyPath"
			PropertyPath = null;

			// Both properties are cleared through their setters first, so each change hook and
			// event fires before base disposal.
			base.Dispose();
		}

		#endregion

		#endregion
	}
}
