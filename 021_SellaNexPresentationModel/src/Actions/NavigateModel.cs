#pragma warning disable 1591

using System;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Properties;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.MashUp;


namespace SellaNex.Presentation.Model.Actions
{
    /// <summary>
    /// Model of navigate actions
    /// </summary>
    public class NavigateModel : ActionModel, IRemoteCompliantAction
    {
        #region Attributes

        /// <summary>
        /// Target of the action
        /// </summary>
        protected PropertyValueModel m_refTarget;

        /// <summary>
        /// Target change event handler
        /// </summary>
        private IFWPropertyChangedEventHandler<PropertyValueModel> m_refTargetChangedHandler;

        /// <summary>
        /// Remote target of the action
        /// </summary>
        protected string m_refRemoteTarget;

        /// <summary>
        /// Remote target change event handler
        /// </summary>
        private IFWPropertyChangedEventHandler<string> m_refRemoteTargetChangedHandler;

        /// <summary>
        /// Type of the navigation
        /// </summary>
        protected NavigationType m_refType;

        /// <summary>
        /// Type change event handler
        /// </summary>
        private IFWPropertyChangedEventHandler<NavigationType> m_refTypeChangedHandler;

        /// <summary>
        /// Transition that starts when the action is being processed
        /// </summary>
        protected TransitionModel m_refTransition;

        /// <summary>
        /// Transition change event handler
        /// </summary>
        private IFWPropertyChangedEventHandler<TransitionModel> m_refTransitionChangedHandler;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Target Property
        /// </summary>
        [IFWRegisterChild]
        public PropertyValueModel Target
        {
            get
            {
                return m_refTarget;
            }

            set
            {
                PropertyValueModel refOldValue = m_refTarget;
                // The default validation compares references, so assigning the same
                // PropertyValueModel instance is a no-op.
                if (ValidateTargetChange(refOldValue, value))
                {
                    // The field is set before HandleTargetChanged runs, because
                    // UpdateLocalReferenceContext inspects Target to decide which context to
                    // create.
                    m_refTarget = value;
                    // Referencer registration and context wiring happen before listeners are
                    // notified.
                    HandleTargetChanged(refOldValue, m_refTarget);
                    NotifyPropertyChanged("Target", refOldValue, value);
                    RaiseTargetChanged(refOldValue, m_refTarget);
                }
            }
        }

        /// <summary>
        /// Target change event
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyValueModel> TargetChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<PropertyValueModel> lOldHandler;
                IFWPropertyChangedEventHandler<PropertyValueModel> lCurrentHandler = m_refTargetChangedHandler;
                // Lock-free subscribe: the combined delegate is published only if the field still
                // holds the list that was read, otherwise the loop retries.
                do
                {
                    lOldHandler = lCurrentHandler;
                    IFWPropertyChangedEventHandler<PropertyValueModel> lNewHandler = (IFWPropertyChangedEventHandler<PropertyValueModel>)Delegate.Combine(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_refTargetChangedHandler, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<PropertyValueModel> lOldHandler;
                IFWPropertyChangedEventHandler<PropertyValueModel> lCurrentHandler = m_refTargetChangedHandler;
                // Lock-free unsubscribe using the same retry loop with Delegate.Remove.
                do
                {
                    lOldHandler = lCurrentHandler;
                    IFWPropertyChangedEventHandler<PropertyValueModel> lNewHandler = (IFWPropertyChangedEventHandler<PropertyValueModel>)Delegate.Remove(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_refTargetChangedHandler, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
        }

        /// <summary>
        /// Handles changes on the target
        /// </summary>
        /// <param name="refOldValue">Former target</param>
        /// <param name="refNewValue">New target</param>
        protected void RaiseTargetChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (m_refTargetChangedHandler != null)
            {
                m_refTargetChangedHandler(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }
   
        /// <summary>
        /// Gets or sets the RemoteTarget Property
        /// </summary>
        public string RemoteTarget
        {
            get
            {
                return m_refRemoteTarget;
            }

            set
            {
                string refOldValue = m_refRemoteTarget;
                // For strings, != compares by value, so an equal string in another instance
                // triggers no change.
                if (ValidateRemoteTargetChange(refOldValue, value))
                {
                    m_refRemoteTarget = value;
                    HandleRemoteTargetChanged(refOldValue, m_refRemoteTarget);
                    NotifyPropertyChanged("RemoteTarget", refOldValue, value);
                    RaiseRemoteTargetChanged(refOldValue, m_refRemoteTarget);
                }
            }
        }

        /// <summary>
        /// Remote target change event
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> RemoteTargetChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<string> lOldHandler;
                IFWPropertyChangedEventHandler<string> lCurrentHandler = m_refRemoteTargetChangedHandler;
                do
                {
                    lOldHandler = lCurrentHandler;
                    IFWPropertyChangedEventHandler<string> lNewHandler = (IFWPropertyChangedEventHandler<string>)Delegate.Combine(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_refRemoteTargetChangedHandler, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<string> lOldHandler;
                IFWPropertyChangedEventHandler<string> lCurrentHandler = m_refRemoteTargetChangedHandler;
                do
                {
                    lOldHandler = lCurrentHandler;
                    IFWPropertyChangedEventHandler<string> lNewHandler = (IFWPropertyChangedEventHandler<string>)Delegate.Remove(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_refRemoteTargetChangedHandler, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
        }

        /// <summary>
        /// Handles changes on the remote target
        /// </summary>
        /// <param name="refOldValue">Former remote target</param>
        /// <param name="refNewValue">New remote target</param>
        protected void RaiseRemoteTargetChanged(string refOldValue, string refNewValue)
        {
            if (m_refRemoteTargetChangedHandler != null)
            {
                m_refRemoteTargetChangedHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the Type Property
        /// </summary>
        public NavigationType Type
        {
            get
            {
                return m_refType;
            }

            set
            {
                NavigationType refOldValue = m_refType;
                // Enum comparison: setting the current navigation type raises nothing.
                if(ValidateTypeChange(refOldValue, value))
                {
                    m_refType = value;
                    HandleTypeChanged(refOldValue, m_refType);
                    NotifyPropertyChanged("Type", refOldValue, value);
                    RaiseTypeChanged(refOldValue, m_refType);
                }
            }
        }

        /// <summary>
        /// Type change event
        /// </summary>
        public event IFWPropertyChangedEventHandler<NavigationType> TypeChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<NavigationType> lOldHandler;
                IFWPropertyChangedEventHandler<NavigationType> lCurrentHandler = m_refTypeChangedHandler;
                do
                {
                    lOldHandler = lCurrentHandler;
                    IFWPropertyChangedEventHandler<NavigationType> lNewHandler = (IFWPropertyChangedEventHandler<NavigationType>)Delegate.Combine(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_refTypeChangedHandler, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<NavigationType> lOldHandler;
                IFWPropertyChangedEventHandler<NavigationType> lCurrentHandler = m_refTypeChangedHandler;
                do
                {
                    lOldHandler = lCurrentHandler;
                    IFWPropertyChangedEventHandler<NavigationType> lNewHandler = (IFWPropertyChangedEventHandler<NavigationType>)Delegate.Remove(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_refTypeChangedHandler, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
        }

        /// <summary>
        /// Handles changes on the type
        /// </summary>
        /// <param name="refOldValue">Former type</param>
        /// <param name="refNewValue">New type</param>
        protected void RaiseTypeChanged(NavigationType refOldValue, NavigationType refNewValue)
        {
            if (m_refTypeChangedHandler != null)
            {
                m_refTypeChangedHandler(this, new IFWPropertyChangedEventArgs<NavigationType>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the Transition Property
        /// </summary>
        [IFWRegisterChild]
        public TransitionModel Transition
        {
            get
            {
                return m_refTransition;
            }

            set
            {
                TransitionModel refOldValue = m_refTransition;
                // Reference comparison. Unlike Target, the transition gets no context or
                // referencer wiring when it changes, because HandleTransitionChanged is empty.
                if(ValidateTransitionChange(refOldValue, value))
                {
                    m_refTransition = value;
                    HandleTransitionChanged(refOldValue, m_refTransition);
                    NotifyPropertyChanged("Transition", refOldValue, value);
                    RaiseTransitionChanged(refOldValue, m_refTransition);
                }
            }
        }

        /// <summary>
        /// Transition change event
        /// </summary>
        public event IFWPropertyChangedEventHandler<TransitionModel> TransitionChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<TransitionModel> lOldHandler;
                IFWPropertyChangedEventHandler<TransitionModel> lCurrentHandler = m_refTransitionChangedHandler;
                do
                {
                    lOldHandler = lCurrentHandler;
                    IFWPropertyChangedEventHandler<TransitionModel> lNewHandler = (IFWPropertyChangedEventHandler<TransitionModel>)Delegate.Combine(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_refTransitionChangedHandler, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<TransitionModel> lOldHandler;
                IFWPropertyChangedEventHandler<TransitionModel> lCurrentHandler = m_refTransitionChangedHandler;
                do
                {
                    lOldHandler = lCurrentHandler;
                    IFWPropertyChangedEventHandler<TransitionModel> lNewHandler = (IFWPropertyChangedEventHandler<TransitionModel>)Delegate.Remove(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_refTransitionChangedHandler, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
        }

        /// <summary>
        /// Handles changes on the transition
        /// </summary>
        /// <param name="refOldValue">Former transition</param>
        /// <param name="refNewValue">New transition</param>
        protected void RaiseTransitionChanged(TransitionModel refOldValue, TransitionModel refNewValue)
        {
            if (m_refTransitionChangedHandler != null)
            {
                m_refTransitionChangedHandler(this, new IFWPropertyChangedEventArgs<TransitionModel>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Builders
        /// <summary>
        /// Default constructor
        /// </summary>
        public NavigateModel()
        {
            // Listens for obsolete-value tree events raised beneath this action, so a target that
            // becomes obsolete is dropped.
            AddTreeEventHandler(PropertyValueModel.ObsoleteValueNotifiedTreeEvent, new IFWTreeEventHandler<IFWTreeEventArgs<PropertyValueModel>>(this.OnObsoletePropertyValueNotified));
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Obsolete property value notification callback
        /// </summary>
        /// <param name="source">Source of the tree event</param>
        /// <param name="e">Tree event parameters</param>
        public void OnObsoletePropertyValueNotified(IFWTreeViewModel source, IFWTreeEventArgs<PropertyValueModel> e)
        {
            // Any PropertyValueModel source clears Target, even when it is not the current target.
            if (e.Source != null)
            {
                if ((e.Source as PropertyValueModel) != null)
                {
                    UnreferenceTargetModel();
                }
            }
            // The event is always consumed here, so ancestors never see it, whether or not the
            // target was cleared.
            e.IsPropagating = false;
        }
        #endregion

        #region Virtual methods
        /// <summary>
        /// Unreferences the target model
        /// </summary>
        protected virtual void UnreferenceTargetModel()
        {
            // Clearing Target runs HandleTargetChanged, which removes this action as referencer.
            // The action is then reported as obsolete, since without a target it has nowhere to
            // navigate.
            Target = null;
            RaiseObsoleteActionNotified(this);
        }

        /// <summary>
        /// Unreferences a given model
        /// </summary>
        /// <param name="refModel">Model that has to be unreferenced</param>
        protected override void UnreferenceModel(AbstractModel refModel)
        {
            if (refModel != null)
            {
                // Only the Target is handled here. Any other model is left to the base
                // implementation, which always runs.
                if (refModel == Target)
                {
                    UnreferenceTargetModel();
                }
            }

            base.UnreferenceModel(refModel);
        }

        /// <summary>
        /// Validates the target changes
        /// </summary>
        /// <param name="refOldValue">Target before</param>
        /// <param name="refRequestedValue">New target</param>
        /// <returns>True if the target can be changed, false otherwise</returns>
        protected virtual bool ValidateTargetChange(
            PropertyValueModel refOldValue, 
            PropertyValueModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Validates the RemoteTargetChange
        /// </summary>
        /// <param name="refOldValue">Target before</param>
        /// <param name="refRequestedValue">New target</param>
        /// <returns>True if the RemoteTarget can be changed, false otherwise</returns>
        protected virtual bool ValidateRemoteTargetChange(
            string refOldValue, 
            string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Validates the transition changes
        /// </summary>
        /// <param name="refOldValue">Former transition</param>
        /// <param name="refRequestedValue">New Transition</param>
        /// <returns>True of the transition can be changed, false otherwise</returns>
        protected virtual bool ValidateTransitionChange(
            TransitionModel refOldValue, 
            TransitionModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Validates the type changes
        /// </summary>
        /// <param name="refOldValue">Type before</param>
        /// <param name="refRequestedValue">New type</param>
        /// <returns>True if the type can be changed, false otherwise</returns>
        protected virtual bool ValidateTypeChange(
            NavigationType refOldValue, 
            NavigationType refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Deals with changes on the target
        /// </summary>
        /// <param name="refOldValue">Former target</param>
        /// <param name="refNewValue">New target</param>
        protected virtual void HandleTargetChanged(
            PropertyValueModel refOldValue, 
            PropertyValueModel refNewValue)
        {
            // The old target is detached from the context and loses this action as referencer. The
            // new one is registered and inherits the context only after the local context has been
            // recomputed against the new Target.
            if (refOldValue != null)
            {
                refOldValue.UnsetInheritedReferenceContext();
                refOldValue.RemoveReferencer(this);
            }
            UpdateLocalReferenceContext();
            if (refNewValue != null)
            {
                refNewValue.AddReferencer(this);
                refNewValue.SetInheritedReferenceContext(ReferenceContext);
            }
        }

        /// <summary>
        /// Deals with changes on the remote target
        /// </summary>
        /// <param name="refOldValue">Former remote target</param>
        /// <param name="refNewValue">New remote target</param>
        protected virtual void HandleRemoteTargetChanged(
            string refOldValue, 
            string refNewValue)
        {
        }

        /// <summary>
        /// Deals with changes on the type
        /// </summary>
        /// <param name="refOldValue">Type before</param>
        /// <param name="refNewValue">New type</param>
        protected virtual void HandleTypeChanged(
            NavigationType refOldValue,
            NavigationType refNewValue)
        {
        }

        /// <summary>
        /// Deals with changes on the transition
        /// </summary>
        /// <param name="refOldValue">Former transition</param>
        /// <param name="refNewValue">New transition</param>
        protected virtual void HandleTransitionChanged(
            TransitionModel refOldValue, 
            TransitionModel refNewValue)
        {
        }

        /// <summary>
        /// Propagates updates of reference context throughout the tree
        /// </summary>
        /// <param name="refOldValue">Reference context before</param>
        /// <param name="refNewValue">New reference context</param>
        protected override void HandleReferenceContextChanged(
            ReferenceContext refOldValue, 
            ReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);
            // The target inherits this action's context and must follow every change to it.
            if (Target != null)
            {
                Target.SetInheritedReferenceContext(refNewValue);
            }
            
        }

        /// <summary>
        /// Updates the local reference context
        /// </summary>
        protected override void UpdateLocalReferenceContext()
        {
            // A navigate-target context applies only in a PresentationModel tree with a visual
            // target. A null or non-visual target clears the context. An existing context of the
            // right type is reused.
            if (((ModelsTreeRoot as PresentationModel) != null) && (Target != null) && (Target is VisualPropertyValueModel))
            {
                if ((LocalReferenceContext == null) || (!(LocalReferenceContext is Model.ReferenceContext.NavigateTargetReferenceContext)))
                {
                    LocalReferenceContext = new Model.ReferenceContext.NavigateTargetReferenceContext(this);
                }
            }
            else
            {
                LocalReferenceContext = null;
            }
        }

        /// <summary>
        /// Updates the local reference context when an ancestor changes
        /// </summary>
        protected override void HandleAnyAncestorChanged()
        {
            base.HandleAnyAncestorChanged();
            UpdateLocalReferenceContext();
        }

        /// <summary>
        /// Performs a clone from another model
        /// </summary>
        /// <param name="refObj">Model that must be cloned</param>
        /// <param name="refServicesLocator">Service locator</param>
        protected override void FillPropertiesFrom(object refObj, SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
        {
            // Target and Transition are cloned and a null source value is copied as null. A null
            // RemoteTarget is skipped, so the existing value is kept. The string itself is shared,
            // since strings are immutable.
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is NavigateModel)
            {
                NavigateModel lNavigateModel = refObj as NavigateModel;
                if (lNavigateModel.Target != null)
                {
                    Target = lNavigateModel.Target.Clone(refServicesLocator) as PropertyValueModel;
                }
                else
                {
                    Target = null;
                }
                if (lNavigateModel.RemoteTarget != null)
                {
                    RemoteTarget = lNavigateModel.RemoteTarget;
                }
                if (lNavigateModel.Transition != null)
                {
                    Transition = lNavigateModel.Transition.Clone(refServicesLocator) as TransitionModel;
                }
                else
                {
                    Transition = null;
                }
                Type = lNavigateModel.Type;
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
            // The target may be replaced by the context; the property setter rewires referencers
            // and the context for the returned instance.
            base.FinalizeMashupBuilderProcessing(refContext);

            // Target property
            Target = refContext.ProcessPropertyValue(Target);
        }

        /// <summary>
        /// Mashup Injection process
        /// </summary>
        /// <param name="refContext"></param>
        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            // Same as the builder step: the base runs first, then the target is reassigned through
            // the property.
            base.FinalizeMashupInjectorProcessing(refContext);

            // Target property
            Target = refContext.ProcessPropertyValue(Target);
        }
        #endregion

        #region Other methods
        /// <summary>
        /// Gets the target space of this action's target for spaces
        /// </summary>
        /// <returns>The target space of the Target property if defined, otherwise null</returns>
        public SpaceModel GetTargetSpace()
        {
            // Returns null for a missing target, a non-visual target, or a composite that is not a
            // SpaceModel.
            if (Target != null)
            {
                if (Target is VisualPropertyValueModel)
                {
                    if ((Target as VisualPropertyValueModel).Composite != null)
                    {
                        return (Target as VisualPropertyValueModel).Composite as SpaceModel;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Set the given space as the action's target space, i.e sets it as target
        /// </summary>
        /// <param name="refSpaceModel">Space to set as the target space</param>
        public void SetTargetSpace(SpaceModel refSpaceModel)
        {
            if (refSpaceModel != null)
            {
                // Wraps the space in a visual value with an empty path, meaning the space itself.
                // A new instance is always created, so the setter always fires, even for the same
                // space.
                Target = 
                    new VisualPropertyValueModel()
                    {
                        ServicesLocator = this.ServicesLocator,
                        Composite = refSpaceModel,
                        PropertyPath = ""
                    };
            }
            else
            {
                // A null space clears the target and detaches it like any other target change.
                Target = null;
            }
        }
        #endregion
    }
}
#pragma warning restore 1591
