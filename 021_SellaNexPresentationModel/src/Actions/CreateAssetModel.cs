using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Common.Debug;

namespace SellaNex.Presentation.Model.Actions
{
    /// <summary>
    /// Creates an asset
    /// </summary>
    public class CreateAssetModel : ActionModel
    {
        #region Part_5_Protected_Attributes_Declaration
        protected PropertyValueModel m_refTarget;
        #endregion

        #region Part_6_Public_Attributes_Declaration

        [IFWRegisterChild]
        public PropertyValueModel Target
        {
            get { return m_refTarget; }
            set
            {
                var refOldValue = m_refTarget;

                // A change is applied only when ValidateTargetChange accepts it, so assigning the
                // current instance again does nothing: no context swap, no PropertyChanged and no
                // TargetChanged.
                if (ValidateTargetChange(refOldValue, value))
                {
                    // Update the value
                    m_refTarget = value;

                    // Empty trees management
                    HandleTargetChanged(refOldValue, m_refTarget);

                    // Property changed notifications
                    NotifyPropertyChanged("Target", refOldValue, value);

                    // End-user notifications
                    RaiseTargetChanged(refOldValue, m_refTarget);
                }
            }
        }
        #endregion

        #region Events_Declarations

        /// <summary>
        /// Occurs when <see cref="Target"/> has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyValueModel> TargetChanged;

        /// <summary>
        /// Raises the <see cref="TargetChanged"/> event.
        /// </summary>
        protected void RaiseTargetChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // The delegate is copied to a local first so that a handler unsubscribing on another
            // thread between the null test and the call cannot cause a null invocation.
            var refHandler = TargetChanged;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Part_4_Internal_Methods
        /// <summary>
        /// Called when the value of the <see cref="Target"/> property is changed to do some tree attachement and detachment.
        /// </summary>
        /// <param name="refOldValue">
        /// The <see cref="PropertyValueModel"/> object being replaced.
        /// </param>
        /// <param name="refNewValue">
        /// The new <see cref="PropertyValueModel"/> object.
        /// </param>
        protected virtual void HandleTargetChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (refOldValue != null)
            {
                // The old value is detached from this action's context before the local context is
                // rebuilt, so it never keeps pointing at a context that no longer belongs to it.
                refOldValue.UnsetInheritedReferenceContext();
            }

            // The local context depends on the new Target, so it must be recomputed before the new
            // value inherits ReferenceContext; otherwise the new value would receive the context
            // built for the old one.
            UpdateLocalReferenceContext();

            if (refNewValue != null)
            {
                refNewValue.SetInheritedReferenceContext(ReferenceContext);
            }
        }

        /// <summary>
        /// Called to validate a change of the <see cref="Target"/> property value.
        /// </summary>
        /// <param name="refOldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="refRequestedValue">
        /// The new property value requested.
        /// </param>
        /// <returns>
        /// <b>true</b> if the new property value is acceptable, <b>false</b> otherwise.
        /// </returns>
        protected virtual bool ValidateTargetChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            // Reference comparison: a different instance that is equal in content still counts as
            // a change.
            return (refOldValue != refRequestedValue);
        }
        #endregion

        /// <summary>
        /// When this action's own context changes, the Target is re-parented onto the new context
        /// so the pair stays consistent; a null Target is skipped.
        /// </summary>
        protected override void HandleReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);

            if (Target != null)
            {
                Target.SetInheritedReferenceContext(refNewValue);
            }
        }

        protected override void UpdateLocalReferenceContext()
        {
            // A dedicated target context exists only while this action sits under a
            // PresentationModel and its Target is a VisualPropertyValueModel; in every other case
            // the local context is cleared.
            if (ModelsTreeRoot is PresentationModel && Target != null && Target is VisualPropertyValueModel)
            {
                // An existing context of the right type is kept rather than rebuilt, so repeated
                // calls leave it untouched.
                if (LocalReferenceContext == null || !(LocalReferenceContext is CreateAssetTargetReferenceContext))
                {
                    LocalReferenceContext = new CreateAssetTargetReferenceContext(this);
                }
            }
            else
            {
                LocalReferenceContext = null;
            }
        }

        /// <summary>
        /// Fills the specified properties with the values of the specified object.
        /// </summary>
        /// <param name="refObj">object to use as source</param>
        /// <param name="refServicesLocator">The services locator</param>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            // A source of another type is ignored here, leaving Target as it was.
            if (refObj != null && refObj is CreateAssetModel)
            {
                var refCreateMediaAction = refObj as CreateAssetModel;

                if (refCreateMediaAction.Target != null)
                {
                    // The Target is cloned, not shared, so the copy and the source never own the
                    // same tree node; going through the setter also moves the reference context
                    // onto the clone.
                    Target = refCreateMediaAction.Target.Clone(refServicesLocator) as PropertyValueModel;
                }
                else
                {
                    Target = null;
                }
            }
        }

        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);

            // Whatever the processing context returns becomes the new Target, including null, and
            // it goes through the setter so the context bookkeeping runs.
            Target = refContext.ProcessPropertyValue(Target);
        }

        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);

            Target = refContext.ProcessPropertyValue(Target);
        }
    }
}
