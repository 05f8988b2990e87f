/*
 * Holds a reference to a property value that lives inside the model itself, and keeps that value's
 * inherited reference context in step with its own. Every assignment to Target runs
 * HandleTargetChanged first, which detaches the old value and attaches the new one to the current
 * ReferenceContext, then notifies and raises TargetChanged. Context and ancestor changes either
 * flow down to the target or rebuild the local context. Cloning, mashup finalization,
 * unreferencing and removal all go back through the same setter.
 */
using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;

using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Visuals;

using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.MashUp;

namespace SellaNex.Presentation.Model.Model.Targets
{
	public class LocalTargetReferenceModel : TargetReferenceModel
	{
		#region Properties

		#region Target

		protected PropertyValueModel m_refTarget = null;
		/// <summary>
		/// Target to reference locally
		/// </summary>
		[IFWRegisterChild]
		public PropertyValueModel Target
		{
			get { return m_refTarget; }
			set
			{
				PropertyValueModel refOldValue = m_refTarget;

				// Assigning the current value again does nothing, so the old target is not
				// detached and no events fire.
				if (m_refTarget != value)
				{
					m_refTarget = value;

					// The old value is detached and the new one wired to ReferenceContext before
					// notification, so listeners of the property change and of TargetChanged
					// already see the new target attached.
					HandleTargetChanged(refOldValue, m_refTarget);
					NotifyPropertyChanged("Target", refOldValue, m_refTarget);
					RaiseTargetChanged(refOldValue, m_refTarget);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<PropertyValueModel> TargetChanged;

		/// <summary>
		/// Raises the TargetChanged event.
		/// </summary>
		protected void RaiseTargetChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
		{
			if (TargetChanged != null)
			{
				TargetChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleTargetChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.UnsetInheritedReferenceContext();
				// The detached target is also asked to unreference its model, using this
				// instance's ServicesLocator.
				refOldValue.RequestUnreferenceModel(ServicesLocator);
			}
			if (refNewValue != null)
			{
				// A new target inherits this reference's current context;
				// HandleReferenceContextChanged pushes later context changes to it.
				refNewValue.SetInheritedReferenceContext(ReferenceContext);
			}
		}

		#region RequestUnreferenceModel
		public override void RequestUnreferenceModel(IIFWServicesLocator refServicesLocator = null)
		{
			// Clearing Target through the setter first detaches and unreferences the current
			// target, before the base class unreferences this model.
			Target = null;
			base.RequestUnreferenceModel(refServicesLocator);
		}
		#endregion

		#endregion

		#endregion

		#region Management of "Reverse" Context

		/// <summary>
		/// Any ancestor changed : update the reverse target context.
		/// </summary>
		protected override void HandleAnyAncestorChanged()
		{
			base.HandleAnyAncestorChanged();
			UpdateLocalReferenceContext();
		}

		protected override void HandleReferenceContextChanged(SellaNex.Presentation.Model.Model.ReferenceContext.ReferenceContext refOldValue, SellaNex.Presentation.Model.Model.ReferenceContext.ReferenceContext refNewValue)
		{
			base.HandleReferenceContextChanged(refOldValue, refNewValue);

			if (Target != null)
			{
				// Keeps the target's inherited context equal to this reference's context; a null
				// Target is skipped.
				Target.SetInheritedReferenceContext(refNewValue);
			}
		}

		protected override void UpdateLocalReferenceContext()
		{
			// Stays false unless every condition below holds, and a false flag clears the local
			// context at the end.
			bool bFlag = false;
			if (ModelsTreeRoot is PresentationModel && Target != null)
			{
				// Only these five property value kinds get an action target context; any other
				// Target leads to a null LocalReferenceContext.
				if (Target is VisualPropertyValueModel || Target is ExternalAssetPropertyValueModel || Target is ConvertedPropertyValueModel || Target is ResourcePropertyValueModel || Target is CMSResourcePropertyValueModel)
				{
					IFWTreeViewModel refParent = Parent;
					if (refParent is InvokeServiceModel)
					{
						InvokeServiceModel refInvokeServiceModel = refParent as InvokeServiceModel;

                        // An existing ActionTargetReferenceContext is reused with its Action
                        // updated; a missing context or one of another kind is replaced by a new
                        // one built on the parent service invocation.
                        if (LocalReferenceContext == null || !(LocalReferenceContext is ActionTargetReferenceContext))
                        {
                            LocalReferenceContext = new ActionTargetReferenceContext(refInvokeServiceModel);
                        }
                        else
                        {
                            (LocalReferenceContext as ActionTargetReferenceContext).Action = refInvokeServiceModel;
                        }
						bFlag = true;
					}
				}
			}

			// Example: in a PresentationModel tree with a VisualPropertyValueModel target whose
			// parent is not an InvokeServiceModel, bFlag remains false and the local context
			// becomes null.
			if (!bFlag)
			{
				LocalReferenceContext = null;
			}
		}
		#endregion // Management of "Reverse" Context

        #region FillPropertiesFrom
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is LocalTargetReferenceModel)
            {
                LocalTargetReferenceModel refModelToFill = refObj as LocalTargetReferenceModel;

                if (refModelToFill.Target != null)
                {
                    // The copy gets its own clone of the source target, not the same instance, so
                    // detaching one copy's target leaves the other's untouched.
                    Target = refModelToFill.Target.Clone(refServicesLocator) as PropertyValueModel;
                }
                else
                {
                    Target = null;
                }
            }
        }
        #endregion

        #region Mashup processing
        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);

            // The processed value goes through the setter: if processing returns the same instance
            // nothing changes, otherwise the old target is detached and the new one attached.
            Target = refContext.ProcessPropertyValue(Target);
        }

        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);

            Target = refContext.ProcessPropertyValue(Target);
        }
        #endregion

        protected override void HandleParentChanged(IFWTreeViewModel refOldParent, IFWTreeViewModel refNewParent)
        {
            base.HandleParentChanged(refOldParent, refNewParent);
        }

		public override void PrepareRemoving()
		{
			// Clearing through the setter detaches and unreferences the current target.
			this.Target = null;
		}
	}
}
