/*
 * Binds a design value to a ResourceModel given at construction, through a protected setter. The
 * setter stores the model, runs the hook, notifies and raises ResourceChanged. Dispose sets
 * Resource to null through the same path, so listeners see the release before base disposal. Two
 * such values are equal when they refer to the same resource.
 */
using System;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Resources;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
	public class DesignResourceValueVM : DesignValueVM
	{
		#region Fields

		// "Resource"
		protected ResourceModel m_refResource = null;

		#endregion




		#region Events

		// "Resource"
		public event IFWPropertyChangedEventHandler<ResourceModel> ResourceChanged = null;

		#endregion




		#region Properties

		#region properties to observe

		public ResourceModel Resource
		{
			get { return m_refResource; }
			protected set
			{
				// Assigning the model already held does nothing, so the events fire only on a real
				// change.
				if (m_refResource != value)
				{
					ResourceModel refOldValue = m_refResource;

					m_refResource = value;

					HandleResourceChanged(refOldValue, m_refResource);

					NotifyPropertyChanged("Resource");
					RaiseResourceChanged(refOldValue, m_refResource);
				}
			}
		}

		#endregion

		#endregion




		#region Constructors

		public DesignResourceValueVM(ResourceModel refResource)
		{
			// A null resource leaves the field null, and nothing is raised.
			Resource = refResource;
		}

		#endregion




		#region Methods

		#region Protected

		protected void RaiseResourceChanged(ResourceModel refOldValue, ResourceModel refNewValue)
		{
			if (this.ResourceChanged != null)
			{
				this.ResourceChanged(this, new IFWPropertyChangedEventArgs<ResourceModel>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Empty hook for subclasses; it runs before the notification and event for the same
		/// change.
		/// </summary>
		protected virtual void HandleResourceChanged(ResourceModel refOldValue, ResourceModel refNewValue)
		{
		}

		#endregion

		public override bool Equals(object obj)
		{
            if (obj != null && obj is DesignResourceValueVM)
			{
                DesignResourceValueVM refValue = obj as DesignResourceValueVM;
				// Equal when both point at the same ResourceModel by its == operator; two values
				// holding null are also equal.
				return Resource == refValue.Resource;
			}

			return base.Equals(obj);
		}

	    #region IFWDisposable Members

		public override void Dispose()
		{
			// "Resource"
			Resource = null;

			// Runs after Resource is cleared, so the resource is released before the base tears
			// down.
			base.Dispose();
		}

		#endregion

		#endregion
	}
}
