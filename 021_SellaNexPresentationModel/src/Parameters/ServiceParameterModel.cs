/*
 * A model for a named service parameter that owns one child AbstractParameterModel and keeps that
 * child's inherited reference context in step with its own. When Parameter is replaced, the old
 * child's inherited context is unset, the local context is rebuilt, and the new child receives
 * this model's ReferenceContext. When this model's ReferenceContext changes, the new value is
 * passed on to the child. UpdateLocalReferenceContext picks a local context from the direct parent
 * and runs again whenever ParamName, Parameter or any ancestor changes. FillPropertiesFrom copies
 * the name and a clone of the parameter through the setters, so the same hooks and notifications
 * run.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Presentation.Model.Parameters
{
    public class ServiceParameterModel : AbstractModel
    {
        #region ParamName
        protected string m_strParamName;
        public string ParamName
        {
            get
            {
                return m_strParamName;
            }
            set
            {
                string refOldValue = m_strParamName;
                // The default check turns down a name equal to the current one, so nothing is
                // rebuilt or raised.
                if (ValidateParamNameChange(refOldValue, value))
                {
                    m_strParamName = value;
                    this.HandleParamNameChanged(refOldValue, m_strParamName);
                    this.NotifyPropertyChanged("ParamName", refOldValue, value);
                    this.RaiseParamNameChanged(refOldValue, m_strParamName);
                }
            } // end set
        }
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> ParamNameChanged;
        protected void RaiseParamNameChanged(string refOldValue, string refNewValue)
        {
            if (ParamNameChanged != null)
            {
                ParamNameChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Parameter
        protected AbstractParameterModel m_refParameter;
        [IFWRegisterChildAttribute]
        public AbstractParameterModel Parameter
        {
            get
            {
                return m_refParameter;
            }
            set
            {
                AbstractParameterModel refOldValue = m_refParameter;
                // Re-assigning the same child reference is turned down, so the context handover
                // below runs only for a real replacement.
                if (ValidateParameterChange(refOldValue, value))
                {
                    m_refParameter = value;
                    this.HandleParameterChanged(refOldValue, m_refParameter);
                    this.NotifyPropertyChanged("Parameter", refOldValue, value);
                    this.RaiseParameterChanged(refOldValue, m_refParameter);
                }
            } // end set
        }

        protected virtual bool ValidateParameterChange(SellaNex.Presentation.Model.Parameters.AbstractParameterModel refOldValue, SellaNex.Presentation.Model.Parameters.AbstractParameterModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// m_refParameter already holds the new value when this runs, so
        /// UpdateLocalReferenceContext tests the new Parameter.
        /// </summary>
        protected virtual void HandleParameterChanged(SellaNex.Presentation.Model.Parameters.AbstractParameterModel refOldValue, SellaNex.Presentation.Model.Parameters.AbstractParameterModel refNewValue)
        {
            if (refOldValue != null)
            {
                // The old child is detached first, so it no longer inherits this model's context
                // once it is gone.
                refOldValue.UnsetInheritedReferenceContext();
            }
            UpdateLocalReferenceContext();
            if (refNewValue != null)
            {
                // A null new value receives nothing; the child only gets a context when one is
                // set.
                refNewValue.SetInheritedReferenceContext(ReferenceContext);
            }
        }


        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Parameters.AbstractParameterModel> ParameterChanged;
        protected void RaiseParameterChanged(SellaNex.Presentation.Model.Parameters.AbstractParameterModel refOldValue, SellaNex.Presentation.Model.Parameters.AbstractParameterModel refNewValue)
        {
            if (ParameterChanged != null)
            {
                ParameterChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Presentation.Model.Parameters.AbstractParameterModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        protected virtual bool ValidateParamNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleParamNameChanged(string refOldValue, string refNewValue)
        {
            // ParamName is passed into both kinds of local context, so a rename has to rebuild the
            // context or update it.
            UpdateLocalReferenceContext();
        }

        protected override void HandleReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            // The base runs first; then the new context goes to the child, if there is one.
            base.HandleReferenceContextChanged(refOldValue, refNewValue);
            if (Parameter != null)
            {
                Parameter.SetInheritedReferenceContext(refNewValue);
            }
        }

        protected override void UpdateLocalReferenceContext()
        {
            // Set only by a branch that builds a local context; if it stays false, the local
            // context is cleared at the end.
            bool bLocalReferenceContextUsed = false;
            // Outside a tree whose root is a PresentationModel, no branch runs and the local
            // context always ends up null.
            if (ModelsTreeRoot is PresentationModel)
            {
                // Only the direct Parent is examined, not higher ancestors.
                SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel refAncestor = Parent;

                if (refAncestor is ConvertedPropertyValueModel)
                {
                    ConvertedPropertyValueModel refConvertedPropertyValue = refAncestor as ConvertedPropertyValueModel;
                    // A converter context is kept only for a ValueParameterModel whose Value is
                    // non-null and not a ValuePropertyValueModel. For example, a parameter whose
                    // Value is a ValuePropertyValueModel leaves the flag false, and the local
                    // context is set to null.
                    if ((Parameter != null) && (Parameter is ValueParameterModel) && ((Parameter as ValueParameterModel).Value != null) &&
                        !((Parameter as ValueParameterModel).Value is ValuePropertyValueModel))
                    {
                        // A missing context, or one of another type, is replaced. A context of the
                        // right type is kept, and its ConvertedProperty and Parameter are updated
                        // in place.
                        if ((LocalReferenceContext == null) || !(LocalReferenceContext is ConverterReferenceContext))
                        {
                            LocalReferenceContext = new ConverterReferenceContext(refConvertedPropertyValue, ParamName);
                        }
                        else
                        {
                            (LocalReferenceContext as ConverterReferenceContext).ConvertedProperty = refConvertedPropertyValue;
                            (LocalReferenceContext as ConverterReferenceContext).Parameter = ParamName;
                        }
                        bLocalReferenceContextUsed = true;
                    }
                }
                else if (refAncestor is SellaNex.Presentation.Model.Actions.InvokeServiceModel)
                {
                    SellaNex.Presentation.Model.Actions.InvokeServiceModel refInvokeService = refAncestor as SellaNex.Presentation.Model.Actions.InvokeServiceModel;
                    // As above, a context of the right type is reused and its Action and Parameter
                    // are refreshed; any other context is replaced with a new one.
                    if ((LocalReferenceContext == null) || !(LocalReferenceContext is InvokeServiceActionArgumentReferenceContext))
                    {
                        LocalReferenceContext = new InvokeServiceActionArgumentReferenceContext(refInvokeService, ParamName);
                    }
                    else
                    {
                        (LocalReferenceContext as InvokeServiceActionArgumentReferenceContext).Action = refInvokeService;
                        (LocalReferenceContext as InvokeServiceActionArgumentReferenceContext).Parameter = ParamName;
                    }
                    bLocalReferenceContextUsed = true;
                }
            }
            if (!bLocalReferenceContextUsed)
            {
                // Covers every case that builds no local context, including a parent of any other
                // type.
                LocalReferenceContext = null;
            }
        }

        protected override void HandleAnyAncestorChanged()
        {
            base.HandleAnyAncestorChanged();
            // An ancestor change can give this model a new Parent or a new tree root, both of
            // which decide the local context.
            UpdateLocalReferenceContext();
        }

        public override void PrepareRemoving()
        {
            base.PrepareRemoving();
            // The child is prepared for removal together with this model.
            if (Parameter != null)
                Parameter.PrepareRemoving();
        }

        protected override void FillPropertiesFrom(object refObj, SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            // For any other source type, only the base class copies values.
            if (refObj is ServiceParameterModel)
            {
                ServiceParameterModel refServiceParameterModel = refObj as ServiceParameterModel;
                // ParamName is set before Parameter, so the context is first rebuilt with the
                // current child and then again once the cloned child is assigned.
                this.ParamName = refServiceParameterModel.ParamName;
                // The copy gets a clone made with the services locator rather than the source's
                // own child instance; a null source parameter gives null.
                this.Parameter = (refServiceParameterModel.Parameter != null) ? refServiceParameterModel.Parameter.Clone(refServicesLocator) as AbstractParameterModel : null;
            }
        }
    }
}
