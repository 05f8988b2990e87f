/*
 * Holds a reference to a remote composite model and registers itself as one of that model's
 * referencers for as long as it points at it. The Target setter removes this instance from the old
 * model's referencers and adds it to the new one's, then notifies and raises TargetChanged. When
 * the referenced model is unreferenced, or the reference is about to be removed, the target is
 * cleared through the same setter, so the registration is undone.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;

using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Visuals;

using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Model.Targets
{
	public class RemoteTargetReferenceModel : TargetReferenceModel
	{
		#region Properties

		#region Target
		protected RemoteCompositeModel m_refTarget = null;

		/// <summary>
		/// Target to reference remotly
		/// </summary>
		public RemoteCompositeModel Target
		{
			get { return m_refTarget; }
			set
			{
				RemoteCompositeModel refOldValue = m_refTarget;

                if (m_refTarget != value)
                {
					m_refTarget = value;

                    HandleTargetChanged(refOldValue, m_refTarget);
					NotifyPropertyChanged("Target", refOldValue, m_refTarget);
					RaiseTargetChanged(refOldValue, m_refTarget);
                }
			}
		}

		public event IFWPropertyChangedEventHandler<RemoteCompositeModel> TargetChanged;
		protected void RaiseTargetChanged(RemoteCompositeModel refOldValue, RemoteCompositeModel refNewValue)
		{
			if (TargetChanged != null)
			{
				TargetChanged(this, new IFWPropertyChangedEventArgs<RemoteCompositeModel>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleTargetChanged(RemoteCompositeModel refOldValue, RemoteCompositeModel refNewValue)
		{
			if (refOldValue != null)
			{
				// Undoing the registration on the old model means it no longer lists this
				// reference after the switch.
				refOldValue.RemoveReferencer(this);
			}
			if (refNewValue != null)
			{
				refNewValue.AddReferencer(this);
			}
		}
        #endregion

		#region UnreferenceTarget
        protected virtual void UnreferenceTarget()
        {
            // Clearing Target removes this from the model's referencers before this reference
            // itself requests to be unreferenced, here without a services locator.
            Target = null;
            RequestUnreferenceModel();
        }
		#endregion

		#region UnreferenceModel
		protected override void UnreferenceModel(AbstractModel refModel)
		{
			// Only the current target triggers the clearing; any other model, or null, goes
			// straight to the base.
			if (refModel != null && refModel == Target)
			{
				UnreferenceTarget();
			}
			base.UnreferenceModel(refModel);
		}
		#endregion

		#endregion

        #region Deserialization helpers
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is RemoteTargetReferenceModel)
            {
                RemoteTargetReferenceModel refModelToFill = refObj as RemoteTargetReferenceModel;

                // Unlike a copy of a local reference, this copy shares the same remote model
                // instance and, through the setter, registers itself as a further referencer of
                // it.
                Target = refModelToFill.Target;
            }
        }
        #endregion

		public override void PrepareRemoving()
		{
			this.Target = null;
		}
	}
}
