/*
 * Keeps a Target object and a Parameter string for an invoke-service action argument, each a
 * property that raises change notifications. UpdateActionInfos resolves Target from the action's
 * target reference, while Parameter is set in the constructor and cleared in Dispose. Both setters
 * keep one order: store the field, call the virtual hook, call NotifyPropertyChanged, then raise
 * the typed event.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Properties;
using System;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
	/// <summary>
	/// invoke service action argument reference context
	/// </summary>
	public class InvokeServiceActionArgumentReferenceContext
		: ActionArgumentReferenceContext
	{
        #region Ref Target
        /// <summary>Target property</summary>
        protected object m_refTarget;
        /// <summary>Occurs when Target property changed.</summary>
        public event IFWPropertyChangedEventHandler<object> TargetChanged;

        public object Target
        {
            get
            {
                return m_refTarget;
            }
            set
            {
                object refOldTarget = m_refTarget;
                // With object operands, != compares references, so an equal but distinct instance,
                // such as a newly boxed value, still counts as a change.
                if (refOldTarget != value)
                {
                    // The field is written before the hook and notifications, so handlers reading
                    // Target already see the new value.
                    m_refTarget = value;
                    HandleTargetChanged(refOldTarget, m_refTarget);
                    NotifyPropertyChanged("Target");
                    RaiseTargetChanged(refOldTarget, m_refTarget);
                }
            }
        }

        /// <summary>Raise Target changed event.</summary>
        protected void RaiseTargetChanged(object refOldValue, object refNewValue)
		{
            // Raises nothing when there are no subscribers.
            if (TargetChanged != null)
			{
                TargetChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
			}
		}
        #endregion

        #region Ref Parameter
        /// <summary>Parameter property</summary>
        protected string m_refParameter;
        /// <summary>Occurs when Parameter property changed.</summary>
        public event IFWPropertyChangedEventHandler<string> ParameterChanged;

        public string Parameter
        {
            get
            {
                return m_refParameter;
            }
            set
            {
                string refOldParameter = m_refParameter;
                // Unlike Target, string operands make != compare contents, so assigning an equal
                // string raises nothing.
                if (refOldParameter != value)
                {
                    m_refParameter = value;
                    HandleParameterChanged(refOldParameter, m_refParameter);
                    NotifyPropertyChanged("Parameter");
                    RaiseParameterChanged(refOldParameter, m_refParameter);
                }
            }
        }

        /// <summary>Raise Parameter changed event.</summary>
        protected void RaiseParameterChanged(string refOldValue, string refNewValue)
		{
            if (ParameterChanged != null)
			{
                ParameterChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}
        #endregion

        public InvokeServiceActionArgumentReferenceContext(InvokeServiceModel refAction, string strParameter)
			: base(refAction)
		{
            // Goes through the setter, so HandleParameterChanged and both notifications run during
            // construction when strParameter is non-null; a null argument matches the null field
            // and raises nothing.
            Parameter = strParameter;
		}

        /// <summary>Callback on Target changed</summary>
        protected virtual void HandleTargetChanged(object refOldValue, object refNewValue)
        {
        }

        /// <summary>Callback on Parameter changed</summary>
        protected virtual void HandleParameterChanged(string refOldValue, string refNewValue)
        {
        }

        #region Override
        /// <summary>
        /// A local reference whose value is a visual or external-asset property value yields that
        /// value's Composite, and a remote reference yields its own Target. Every other case leaves
        /// null: no action, no target, a null local value or another value type. For example, a
        /// local reference holding a VisualPropertyValueModel with Composite C sets Target to C.
        /// </summary>
        protected override void UpdateActionInfos()
		{
			base.UpdateActionInfos();

            object refTarget = null;

            if (null != Action)
            {
                InvokeServiceModel refInvokeServiceAction = Action as InvokeServiceModel;

                if (null != refInvokeServiceAction.Target)
                {
                    if (refInvokeServiceAction.Target is LocalTargetReferenceModel &&
                        null != (refInvokeServiceAction.Target as LocalTargetReferenceModel).Target)
                    {
                        PropertyValueModel refPropertyValue = (refInvokeServiceAction.Target as LocalTargetReferenceModel).Target;

                        if (refPropertyValue is VisualPropertyValueModel)
                        {
                            refTarget = (refPropertyValue as VisualPropertyValueModel).Composite;
                        }
                        else if (refPropertyValue is ExternalAssetPropertyValueModel)
                        {
                            refTarget = (refPropertyValue as ExternalAssetPropertyValueModel).Composite;
                        }
                    }
                    else if (refInvokeServiceAction.Target is RemoteTargetReferenceModel)
                    {
                        refTarget = (refInvokeServiceAction.Target as RemoteTargetReferenceModel).Target;
                    }
                }
            }

            // Assigned even when null, so an earlier resolved target is cleared once the action's
            // target no longer matches.
            Target = refTarget;
		}

		public override void Dispose()
		{
            // Clearing through the setters tells listeners about the change to null before base
            // disposal; values that are already null raise nothing.
            Target = null;

            Parameter = null;

			base.Dispose();
		}
		#endregion
	}
}
