/*
 * A trigger model that carries a DelayInSeconds property value, which defaults to an explicit
 * "10". Assigning the delay runs validate, then handle, then notify, then raise the event.
 * Handling moves the inherited reference context from the old value to the new one. A local
 * TriggerDurationArgumentReferenceContext exists only while the model tree's root is a
 * PresentationModel. Copying and both mashup passes replace the delay through the same setter.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Triggers
{
    public class UserActivityTriggerModel : TriggerModel
    {
        [IFWRegisterChild()]
        public PropertyValueModel DelayInSeconds
        {
            get { return m_dDelayInSeconds; }
            // The steps run in a fixed order: the old value is captured first so that handlers,
            // the property notification and the event all see both old and new values.
            set
            {
                PropertyValueModel refOldValue = m_dDelayInSeconds;
                if (ValidateDelayInSecondsChange(refOldValue, value))
                {
                    m_dDelayInSeconds = value;
                    HandleDelayInSecondsChanged(refOldValue, m_dDelayInSeconds);
                    NotifyPropertyChanged("DelayInSeconds", refOldValue, value);
                    RaiseDelayInSecondsChanged(refOldValue, m_dDelayInSeconds);
                }
            }
        }

        /// <summary>
        /// Each instance gets its own default object. It is assigned directly and not through the
        /// setter, so no inherited context is set on it until HandleReferenceContextChanged runs.
        /// </summary>
        protected PropertyValueModel m_dDelayInSeconds = new ValuePropertyValueModel() {ExplicitValue = "10"};

        public event IFWPropertyChangedEventHandler<PropertyValueModel> DelayInSecondsChanged;
        protected void RaiseDelayInSecondsChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (DelayInSecondsChanged != null)
            {
                DelayInSecondsChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateDelayInSecondsChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            // Assigning the same instance that is already held is rejected, so no handling,
            // notification or event occurs.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Detaches the old value before attaching the new one, and refreshes the local context in
        /// between. A null old or new value is skipped.
        /// </summary>
        protected virtual void HandleDelayInSecondsChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (refOldValue != null)
                refOldValue.UnsetInheritedReferenceContext();

            UpdateLocalReferenceContext();

            if (refNewValue != null)
                refNewValue.SetInheritedReferenceContext(ReferenceContext);
        }

        /// <summary>
        /// Propagates each new context to the current delay value so that it stays in step with the
        /// trigger.
        /// </summary>
        protected override void HandleReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);
            if (this.DelayInSeconds != null)
                this.DelayInSeconds.SetInheritedReferenceContext(refNewValue);
        }

        /// <summary>
        /// Clones the source's delay so the two triggers do not share one value object. Assigning
        /// through the setter runs the full change pipeline. If the source's delay is null, the
        /// current delay is kept.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is UserActivityTriggerModel)
            {
                UserActivityTriggerModel refUserActivityTriggerModel = refObj as UserActivityTriggerModel;

                if (refUserActivityTriggerModel.DelayInSeconds != null)
                    DelayInSeconds = (refUserActivityTriggerModel.DelayInSeconds.Clone(refServicesLocator)) as PropertyValueModel;
            }
        }

        /// <summary>
        /// Keeps an existing TriggerDurationArgumentReferenceContext instance and replaces any
        /// context of another type. Outside a PresentationModel tree the local context becomes
        /// null.
        /// </summary>
        protected override void UpdateLocalReferenceContext()
        {
            bool bUI = false;

            if (ModelsTreeRoot is Visuals.PresentationModel)
            {
                if (LocalReferenceContext == null || !(LocalReferenceContext is TriggerDurationArgumentReferenceContext))
                    LocalReferenceContext = new TriggerDurationArgumentReferenceContext(this);

                bUI = true;
            }

            if (!bUI)
                LocalReferenceContext = null;
        }

        /// <summary>
        /// An ancestor change can change ModelsTreeRoot, so the local context is recomputed
        /// afterwards.
        /// </summary>
        protected override void HandleAnyAncestorChanged()
        {
            base.HandleAnyAncestorChanged();
            UpdateLocalReferenceContext();
        }

        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);
            // Reassigned through the setter, so the change pipeline runs only when processing
            // returns a different instance.
            this.DelayInSeconds = refContext.ProcessPropertyValue(this.DelayInSeconds);
        }

        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);
            // Same as in the builder pass: the setter acts only on a different returned instance.
            this.DelayInSeconds = refContext.ProcessPropertyValue(this.DelayInSeconds);
        }
    }
}
