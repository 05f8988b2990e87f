/*
 * Models an inactivity trigger with two settings: a timeout held as a property value (an explicit
 * "10" by default) and a repeat flag (true by default). Each setter follows the same pipeline:
 * validate, run the protected Handle hook, call NotifyPropertyChanged, then raise the typed change
 * event. The timeout value inherits this trigger's reference context. The trigger gets a local
 * context of type TriggerDurationArgumentReferenceContext only while its tree root is a
 * PresentationModel. Cloning and both mashup finalizations go through the public setters, so the
 * same hooks and events run there too.
 */
#pragma warning disable 1591

namespace SellaNex.Presentation.Model.Triggers
{
    using System;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.MashUp;
    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
    using SellaNex.Presentation.Common;
    using ReferenceContext=Model.ReferenceContext.ReferenceContext;

    public class InactivityTriggerModel : TriggerModel
    {
        #region Attributes
        /// <summary>
        /// Backing delegates for the two change events; the custom add/remove accessors update them
        /// without locks.
        /// </summary>
        private IFWPropertyChangedEventHandler<PropertyValueModel> m_refTimeoutInSecondsChangedHandler;
        private IFWPropertyChangedEventHandler<bool> m_refRepeatTimerChangedHandler;

        /// <summary>
        /// Default timeout is a ValuePropertyValueModel with the explicit value "10", so a new
        /// trigger has a timeout before any setter runs.
        /// </summary>
        protected PropertyValueModel m_dTimeoutInSeconds = new ValuePropertyValueModel{ExplicitValue = "10"};
        protected bool m_bRepeatTimer = true;
        #endregion

        #region Properties
        [IFWRegisterChild]
        public PropertyValueModel TimeoutInSeconds
        {
            get { return m_dTimeoutInSeconds; }
            set
            {
                // The old value is captured first because the handler, the notification and the
                // event all receive it after the field has been overwritten.
                PropertyValueModel refOldValue = m_dTimeoutInSeconds;
                if(ValidateTimeoutInSecondsChange(refOldValue, value))
                {
                    m_dTimeoutInSeconds = value;
                    // The handler runs before listeners are told, so the reference context has
                    // already moved to the new value when subscribers see the change.
                    HandleTimeoutInSecondsChanged(refOldValue, m_dTimeoutInSeconds);
                    NotifyPropertyChanged("TimeoutInSeconds", refOldValue, value);
                    RaiseTimeoutInSecondsChanged(refOldValue, m_dTimeoutInSeconds);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PropertyValueModel> TimeoutInSecondsChanged
        {
            add { IFWPropertyChangedEventHandler<PropertyValueModel> lOldHandler;
                IFWPropertyChangedEventHandler<PropertyValueModel> lCurrentHandler = m_refTimeoutInSecondsChangedHandler;
                // Compare-and-swap loop: if another thread replaced the delegate between the read
                // and the exchange, CompareExchange returns that newer delegate and the combine is
                // retried on top of it, so no subscription is lost.
                do
                {
                    lOldHandler = lCurrentHandler;
                    IFWPropertyChangedEventHandler<PropertyValueModel> lNewHandler = (IFWPropertyChangedEventHandler<PropertyValueModel>)Delegate.Combine(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_refTimeoutInSecondsChangedHandler, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
            remove { IFWPropertyChangedEventHandler<PropertyValueModel> lOldHandler;
                IFWPropertyChangedEventHandler<PropertyValueModel> lCurrentHandler = m_refTimeoutInSecondsChangedHandler;
                do
                {
                    lOldHandler = lCurrentHandler;
                    IFWPropertyChangedEventHandler<PropertyValueModel> lNewHandler = (IFWPropertyChangedEventHandler<PropertyValueModel>)Delegate.Remove(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_refTimeoutInSecondsChangedHandler, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
        }
        protected void RaiseTimeoutInSecondsChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // With no subscribers the field is null and nothing is raised.
            if (m_refTimeoutInSecondsChangedHandler != null)
            {
                m_refTimeoutInSecondsChangedHandler(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }

        public bool RepeatTimer
        {
            get
            {
                return m_bRepeatTimer;
            }
            set
            {
                bool refOldValue = m_bRepeatTimer;
                // Assigning the current value, for example true over true, is rejected here, so no
                // notification or event fires.
                if(ValidateRepeatTimerChange(refOldValue, value))
                {
                    m_bRepeatTimer = value;
                    HandleRepeatTimerChanged(refOldValue, m_bRepeatTimer);
                    NotifyPropertyChanged("RepeatTimer", refOldValue, value);
                    RaiseRepeatTimerChanged(refOldValue, m_bRepeatTimer);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> RepeatTimerChanged
        {
            add { IFWPropertyChangedEventHandler<bool> lOldHandler;
                IFWPropertyChangedEventHandler<bool> lCurrentHandler = m_refRepeatTimerChangedHandler;
                do
                {
                    lOldHandler = lCurrentHandler;
                    IFWPropertyChangedEventHandler<bool> lNewHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_refRepeatTimerChangedHandler, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
            remove { IFWPropertyChangedEventHandler<bool> lOldHandler;
                IFWPropertyChangedEventHandler<bool> lCurrentHandler = m_refRepeatTimerChangedHandler;
                do
                {
                    lOldHandler = lCurrentHandler;
                    IFWPropertyChangedEventHandler<bool> lNewHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_refRepeatTimerChangedHandler, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
        }
        protected void RaiseRepeatTimerChanged(bool refOldValue, bool refNewValue)
        {
            if (m_refRepeatTimerChangedHandler != null)
            {
                m_refRepeatTimerChangedHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region Methods to be overridden
        protected virtual bool ValidateTimeoutInSecondsChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            // This compares references, so assigning a different PropertyValueModel instance that
            // holds the same value still counts as a change.
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleTimeoutInSecondsChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // The order matters: the old value drops its inherited context, the local context is
            // recomputed, and only then does the new value inherit ReferenceContext.
            if (refOldValue != null)
            {
                refOldValue.UnsetInheritedReferenceContext();
            }
            UpdateLocalReferenceContext();
            if (refNewValue != null)
            {
                refNewValue.SetInheritedReferenceContext(ReferenceContext);
            }
        }

        protected virtual bool ValidateRepeatTimerChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleRepeatTimerChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected override void HandleReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);
            // A null timeout has no context to update and is skipped.
            if(TimeoutInSeconds != null)
            {
                TimeoutInSeconds.SetInheritedReferenceContext(refNewValue);
            }
        }
        protected override void UpdateLocalReferenceContext()
        {
            bool lIsSet = false;

            // The local context exists only while the tree root is a PresentationModel; otherwise
            // lIsSet stays false and the context is cleared below.
            if ((ModelsTreeRoot as PresentationModel) != null)
            {
                // An existing context of the right type is kept, so repeated calls do not replace
                // the instance.
                if ((LocalReferenceContext == null)  || (!(LocalReferenceContext is Model.ReferenceContext.TriggerDurationArgumentReferenceContext)))
                {
                    LocalReferenceContext = new Model.ReferenceContext.TriggerDurationArgumentReferenceContext(this);
                }
                lIsSet = true;
            }

            if (!lIsSet)
            {
                LocalReferenceContext = null;
            }

        }
        protected override void HandleAnyAncestorChanged()
        {
            base.HandleAnyAncestorChanged();
            // An ancestor change can change ModelsTreeRoot, so the local context must be
            // re-evaluated after the base handling.
            UpdateLocalReferenceContext();
        }
        protected override void FillPropertiesFrom(object refObj, SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is InactivityTriggerModel)
            {
                var lInactivityTriggerModel = refObj as InactivityTriggerModel;
                
                // When the source timeout is null this trigger keeps its current timeout, usually
                // the default "10", rather than being set to null.
                if (lInactivityTriggerModel.TimeoutInSeconds != null)
                {
                    // The timeout is cloned with the given services locator, so the copy does not
                    // share its value model with the source trigger.
                    TimeoutInSeconds = lInactivityTriggerModel.TimeoutInSeconds.Clone(refServicesLocator) as PropertyValueModel; 
                }

                // RepeatTimer is copied directly; if it equals the current value, the validator
                // turns the assignment into a no-op.
                RepeatTimer = lInactivityTriggerModel.RepeatTimer;
            }
        }
        #endregion

        #region MashUp methods
        /// <summary>
        /// Mashup build process
        /// </summary>
        /// <param name="refContext"></param>
        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            // Base processing runs first, then the timeout is replaced with the context's
            // processed value through the setter, so the reference-context handling and change
            // events still run.
            base.FinalizeMashupBuilderProcessing(refContext);

            // Timeout property
            TimeoutInSeconds = refContext.ProcessPropertyValue(TimeoutInSeconds);
        }

        /// <summary>
        /// Mashup Injection process
        /// </summary>
        /// <param name="refContext"></param>
        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            // Same order as the builder path: base injection first, then the processed timeout is
            // assigned through the setter.
            base.FinalizeMashupInjectorProcessing(refContext);

            // Timeout property
            TimeoutInSeconds = refContext.ProcessPropertyValue(TimeoutInSeconds);
        }
        #endregion
    }
}
#pragma warning restore 1591
