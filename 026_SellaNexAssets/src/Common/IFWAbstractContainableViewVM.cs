using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Containers;
using SellaNex.Attributes;
using SellaNex.Effects;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System;
using System.Linq;
using System.ComponentModel;

namespace SellaNex.Assets.Common
{
    /// <summary>
    /// Defines root MVVM view model which can host other view model.
    /// </summary>
    public abstract class IFWAbstractContainableViewVM : IFWAbstractViewVM
    {
        #region Attributes
        /// <summary>
        /// Represents the container/content relation.
        /// </summary>
        protected ContainerContentRelations m_refContainerContentRelation;

        /// <summary>
        /// Represents the effects performed on the item.
        /// </summary>
        protected IFWEffectsCollection m_refEffects = new IFWEffectsCollection();
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the container/content relation.
        /// </summary>
        public ContainerContentRelations ContainerContentRelation
        {
            get
            {
                return m_refContainerContentRelation;
            }

            set
            {
                // The old value is captured before assignment so the hook and the event can both
                // report what was replaced.
                ContainerContentRelations refOldValue = m_refContainerContentRelation;

                // Assigning the current value again is a no-op: no hook, no notification and no
                // event.
                if (m_refContainerContentRelation != value)
                {
                    // Order matters: the field is updated first so the hook and listeners read the
                    // new value, then the derived hook runs, then bindings are notified, and the
                    // typed event is raised last.
                    m_refContainerContentRelation = value;
                    HandleContainerContentRelationChanged(refOldValue, m_refContainerContentRelation);
                    NotifyPropertyChanged("ContainerContentRelation");
                    RaiseContainerContentRelationChanged(refOldValue, m_refContainerContentRelation);
                }
            }
        }

        /// <summary>
        /// Event raised when the ContainerContentRelation property value has been changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ContainerContentRelations> ContainerContentRelationChanged;

        /// <summary>
        /// Triggers the ContainerContentRelationChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseContainerContentRelationChanged(ContainerContentRelations refOldValue, ContainerContentRelations refNewValue)
        {
            // The delegate is copied to a local so a handler unsubscribing on another thread
            // between the null check and the call cannot leave a null reference to invoke.
            var eTemporary = ContainerContentRelationChanged;

            if (eTemporary != null)
            {
                eTemporary(this, new IFWPropertyChangedEventArgs<ContainerContentRelations>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the effects performed on the item.
        /// </summary>
        [IFWComposer(Description = "Indicates the effects being associated with the entity", DisplayedName = "", Category = "", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty()]
        public IFWEffectsCollection Effects
        {
            get
            {
                return m_refEffects;
            }

            set
            {
                // The old collection is kept so the hook and the event can compare it with the new
                // one.
                IFWEffectsCollection refOldValue = m_refEffects;

                // Whether the change happens is left to the overridable validation; by default
                // only a different reference passes, so reassigning the same collection raises
                // nothing.
                if (ValidateEffectsChange(refOldValue, value))
                {
                    // The field, hook, property notification and typed event follow the same order
                    // as the container/content relation setter.
                    m_refEffects = value;
                    HandleEffectsChanged(refOldValue, m_refEffects);
                    NotifyPropertyChanged("Effects");
                    RaiseEffectsChanged(refOldValue, m_refEffects);
                }
            }
        }

        /// <summary>
        /// Event raised when the Effects property value has been changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWEffectsCollection> EffectsChanged;

        /// <summary>
        /// Triggers the EffectsChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value for the Effects property.</param>
        /// <param name="refNewValue">The new value for the Effects property.</param>
        protected void RaiseEffectsChanged(IFWEffectsCollection refOldValue, IFWEffectsCollection refNewValue)
        {
            // The local copy keeps the null check and the call on the same delegate instance.
            var eTemporary = EffectsChanged;

            if (eTemporary != null)
            {
                eTemporary(this, new IFWPropertyChangedEventArgs<IFWEffectsCollection>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the IFWAbstractContainableViewVM class.
        /// </summary>
        protected IFWAbstractContainableViewVM()
        {

        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Determines if a change on Effects is possible.
        /// </summary>
        /// <param name="refOldValue">The current value.</param>
        /// <param name="refRequestedValue">The new requested value.</param>
        /// <returns>TRUE if the modification can be done, otherwise RETURN FALSE.</returns>
        protected virtual Boolean ValidateEffectsChange(IFWEffectsCollection refOldValue, IFWEffectsCollection refRequestedValue)
        {
            // This compares references, so a different collection holding the same effects still
            // counts as a change and replaces the current one.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles a change on ContainerContentRelation property.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleContainerContentRelationChanged(ContainerContentRelations refOldValue, ContainerContentRelations refNewValue)
        {
            // Empty, the derived class is reponsible for override this method.
        }

        /// <summary>
        /// Handles a change on the Effects property.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleEffectsChanged(IFWEffectsCollection refOldValue, IFWEffectsCollection refNewValue)
        {
            // Empty, the derived class is reponsible for override this method.
        }
        #endregion

        #region Tap & touch management

        /// <summary>
        /// Manages the tap recognition for this container.
        /// </summary>
        /// <param name="x">The X coodinate of the tap.</param>
        /// <param name="y">The Y coodinate of the tap.</param>
        public override void ManageTapRecognition(double x, double y)
        {
			// A handler of the detection event can claim the tap; only an unclaimed tap goes on to
			// the tapped event, so the two never fire for the same tap.
			var bHandled = RaiseTapDetected(x, y);

			if (!bHandled)
			{
				RaiseTapped(x, y);
			}
        }

        /// <summary>
        /// Manages the double tap recognition for this container.
        /// </summary>
        /// <param name="x">The X coodinate of the tap.</param>
        /// <param name="y">The Y coodinate of the tap.</param>
        public override void ManageDoubleTapRecognition(double x, double y)
        {
			// The same claim rule as for single taps: the double-tapped event is raised only when
			// no detection handler reported it handled.
			var bHandled = RaiseDoubleTapDetected(x, y);

			if (!bHandled)
			{
				RaiseDoubleTapped(x, y);
			}
        }

        /// <summary>
        /// Changes the effect being process over the item.
        /// </summary>
        /// <param name="refEffects">The EffectsCollection to apply on the entity.</param>
        /// <param name="dDuration">The duration of the effect.</param>
        /// <param name="eTweeningTypes">The tweening type of the animation.</param>
        /// <param name="eRepeatBehavior">The binding repeat behavior.</param>
        /// <param name="nRunningCount">The number of times the animation should run.</param>
        /// <param name="dDelayBeforeRepeat">The delay before repeating the animation.</param>
        /// <param name="bResetAtEnd">Indicates if the binding should reset the VM at end.</param>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Effects" })]
        [IFWViewModelInterfaceMethod(Description = "Change the effects on the item.")]
        [IFWComposer(Category = "Visibility & Effects", SubCategory = "Effects", Family = " ", DisplayedName = "Apply effects", Description = "Apply visual effects on this asset.", IsBrowsable = true)]
        public virtual void ChangeEffect([IFWViewModelInterfaceMethodArgument(Description = "Effects")]
                                         [IFWComposer(DisplayedName = "Effects")]
                                         IFWEffectsCollection refEffects,

                                         [IFWComposer(DisplayedName = "Duration (in seconds)")]
                                         [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
                                         [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)]
                                         Double dDuration,

                                         [IFWComposer(DisplayedName = "Tweening type")]
                                         [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
                                         [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
                                         IFWTweeningTypes eTweeningTypes,

                                         [IFWComposer(DisplayedName = "Running count")]
                                         [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
                                         [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1L)]
                                         Int64 nRunningCount,

                                         [IFWComposer(DisplayedName = "Repeat behavior")]
                                         [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
                                         [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
                                         IFWAnimationRepeatBehaviors eRepeatBehavior,

                                         [IFWComposer(DisplayedName = "Delay before repeat")]
                                         [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
                                         [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0d)]
                                         Double dDelayBeforeRepeat,

                                         [IFWComposer(DisplayedName = "Reset at end")]
                                         [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
                                         [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
                                         Boolean bResetAtEnd)
        {
            // Registration is wrapped in a batch so the scheduler receives the animation task as
            // one unit between start and stop.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();

            // The task animates the "Effects" property of this item toward the given collection;
            // durations are turned into ticks, so 0.5 seconds becomes 5,000,000 ticks.
            IFWEffectsAnimationTask animationTask = new IFWEffectsAnimationTask(0,
                                                                                this,
                                                                                "Effects",
                                                                                refEffects,
                                                                                TimeSpan.FromSeconds(dDuration).Ticks,
                                                                                eTweeningTypes,
                                                                                nRunningCount,
                                                                                eRepeatBehavior,
                                                                                null,
                                                                                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                                                                                bResetAtEnd);

            // The effects are not set here; the scheduler changes the Effects property as the task
            // runs.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animationTask);

            // Each start must be paired with this stop; an exception from the task constructor or
            // from AddTask would skip it.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
        }
        #endregion
    }    
}
