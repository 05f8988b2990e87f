/*
 * Models a trigger that holds an Interval property value and an integer tick count. Each setter
 * runs the same sequence: validate, store, run the Handle hook, call NotifyPropertyChanged, then
 * raise its typed event. The Interval value is wired into the trigger's reference context. The old
 * value's inherited context is unset, the trigger's local context is rebuilt, and the new value
 * receives ReferenceContext. Later context changes are pushed down to it as well. Copying from
 * another timer and the mashup finalization steps all replace Interval through its setter, so that
 * wiring runs each time.
 */
using System;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using System.Windows.Markup;
using SellaNex.Attributes;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Resources;

namespace SellaNex.Presentation.Model.Triggers
{
    #region TimerTriggerModel

    public partial class TimerTriggerModel : TriggerModel
    {
        #region IntervalChanged event

        /// <summary>
        /// Holds the combined delegate of IntervalChanged subscribers. It is null when nobody
        /// subscribes.
        /// </summary>
        private IFWPropertyChangedEventHandler<PropertyValueModel> m_dIntervalChangedHandler = null;

        public event IFWPropertyChangedEventHandler<PropertyValueModel> IntervalChanged
        {
            // Subscribes without a lock. The loop combines the handler into a new delegate and
            // publishes it only if the field still holds the snapshot it started from. If another
            // thread changed the field in between, CompareExchange returns that newer delegate and
            // the loop retries with it, so a concurrent subscription is never overwritten.
            add
            {
                IFWPropertyChangedEventHandler<PropertyValueModel> dPreviousHandler;
                IFWPropertyChangedEventHandler<PropertyValueModel> dCurrentHandler = m_dIntervalChangedHandler;
                do
                {
                    dPreviousHandler = dCurrentHandler;
                    IFWPropertyChangedEventHandler<PropertyValueModel> dNewHandler =
                        (IFWPropertyChangedEventHandler<PropertyValueModel>)
                        Delegate.Combine(dPreviousHandler, value);
                    // CompareExchange returns the field's value from before the call. The swap
                    // took effect only when that value equals dPreviousHandler.
                    dCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_dIntervalChangedHandler, dNewHandler, dPreviousHandler);
                }
                while (dCurrentHandler != dPreviousHandler);
            }

            // Mirrors add. Delegate.Remove returns the list unchanged when the handler is not in
            // it, so removing an unknown handler finishes after one pass.
            remove
            {
                IFWPropertyChangedEventHandler<PropertyValueModel> dPreviousHandler;
                IFWPropertyChangedEventHandler<PropertyValueModel> dCurrentHandler = m_dIntervalChangedHandler;
                do
                {
                    dPreviousHandler = dCurrentHandler;
                    IFWPropertyChangedEventHandler<PropertyValueModel> dNewHandler =
                        (IFWPropertyChangedEventHandler<PropertyValueModel>)
                        Delegate.Remove(dPreviousHandler, value);
                    dCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_dIntervalChangedHandler, dNewHandler, dPreviousHandler);
                }
                while (dCurrentHandler != dPreviousHandler);
            }
        }

        /// <summary>
        /// Does nothing without subscribers. Otherwise it sends the old and new Interval values to
        /// every handler.
        /// </summary>
        protected void RaiseIntervalChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (m_dIntervalChangedHandler != null)
            {
                m_dIntervalChangedHandler(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region NumberOfTicksChanged event

        /// <summary>
        /// Rejects a request equal to the current count. Setting NumberOfTicks to 3 while it is 3
        /// runs no hook, sends no notification and raises no event. Subclasses can override this to
        /// add range checks.
        /// </summary>
        protected virtual bool ValidateNumberOfTicksChange(int refOldValue, int refRequestedValue)
        {
            return !refOldValue.Equals(refRequestedValue);
        }

        private IFWPropertyChangedEventHandler<int> m_dNumberOfTicksChangedHandler = null;

        /// <summary>
        /// Uses the same retry-until-swapped subscription as IntervalChanged, applied to the
        /// tick-count delegate field.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> NumberOfTicksChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<int> dPreviousHandler;
                IFWPropertyChangedEventHandler<int> dCurrentHandler = m_dNumberOfTicksChangedHandler;
                do
                {
                    dPreviousHandler = dCurrentHandler;
                    IFWPropertyChangedEventHandler<int> dNewHandler =
                        (IFWPropertyChangedEventHandler<int>)
                        Delegate.Combine(dPreviousHandler, value);
                    dCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_dNumberOfTicksChangedHandler, dNewHandler, dPreviousHandler);
                }
                while (dCurrentHandler != dPreviousHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<int> dPreviousHandler;
                IFWPropertyChangedEventHandler<int> dCurrentHandler = m_dNumberOfTicksChangedHandler;
                do
                {
                    dPreviousHandler = dCurrentHandler;
                    IFWPropertyChangedEventHandler<int> dNewHandler =
                        (IFWPropertyChangedEventHandler<int>)
                        Delegate.Remove(dPreviousHandler, value);
                    dCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_dNumberOfTicksChangedHandler, dNewHandler, dPreviousHandler);
                }
                while (dCurrentHandler != dPreviousHandler);
            }
        }

        /// <summary>
        /// Has no effect when nobody subscribes. Handlers receive the old and new tick counts.
        /// </summary>
        protected void RaiseNumberOfTicksChanged(int refOldValue, int refNewValue)
        {
            if (m_dNumberOfTicksChangedHandler != null)
            {
                m_dNumberOfTicksChangedHandler(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        #endregion
    }

    #endregion

    #region TimerTriggerModel

    public partial class TimerTriggerModel
    {
        #region Properties

        /// <summary>
        /// The setter changes nothing unless ValidateIntervalChange accepts the new value.
        /// HandleIntervalChanged then rewires reference contexts before any listener is told, so
        /// notified code already sees the new value attached to this trigger's context.
        /// </summary>
        [IFWRegisterChildAttribute]
        public PropertyValueModel Interval
        {
            get { return m_dInterval; }
            set
            {
                PropertyValueModel refOldValue = m_dInterval;

                // The check is by reference. A different instance holding the same explicit value
                // still counts as a change and goes through the full rewiring.
                if (ValidateIntervalChange(refOldValue, value))
                {
                    m_dInterval = value;
                    HandleIntervalChanged(refOldValue, m_dInterval);
                    NotifyPropertyChanged("Interval", refOldValue, value);
                    RaiseIntervalChanged(refOldValue, m_dInterval);
                }
            }
        }

        /// <summary>
        /// Every timer starts with a count of 1. Assigning 1 to a fresh instance is ignored by
        /// validation.
        /// </summary>
        protected int m_nNumberOfTicks = 1;

        public int NumberOfTicks
        {
            get { return m_nNumberOfTicks; }
            set
            {
                var refOldValue = m_nNumberOfTicks;

                // For example, a change from 1 to 4 stores 4, calls the empty hook, and notifies
                // with (1, 4) before raising NumberOfTicksChanged with the same pair.
                if (ValidateNumberOfTicksChange(refOldValue, value))
                {
                    m_nNumberOfTicks = value;
                    HandleNumberOfTicksChanged(refOldValue, m_nNumberOfTicks);
                    NotifyPropertyChanged("NumberOfTicks", refOldValue, value);
                    RaiseNumberOfTicksChanged(refOldValue, m_nNumberOfTicks);
                }
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Every instance gets its own value model whose explicit value is the string "1000.0". No
        /// reference context is attached to this default until a setter or
        /// HandleReferenceContextChanged passes one.
        /// </summary>
        protected PropertyValueModel m_dInterval = new ValuePropertyValueModel { ExplicitValue = "1000.0" };

        #endregion

        #region Handles property change

        /// <summary>
        /// Reference identity decides the change, so null to null is ignored and two distinct
        /// equal-looking models are not.
        /// </summary>
        protected virtual bool ValidateIntervalChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Detaches the outgoing value first so it no longer inherits this trigger's context. Next
        /// it refreshes the local context. Only then does it hands the current ReferenceContext to
        /// the incoming value. Either argument may be null and is then skipped.
        /// </summary>
        protected virtual void HandleIntervalChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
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

        /// <summary>
        /// Left empty so subclasses can react to tick count changes. It runs before listeners are
        /// notified.
        /// </summary>
        protected virtual void HandleNumberOfTicksChanged(int refOldValue, int refNewValue)
        {
        }

        #endregion

        #region TriggerModel Members

        /// <summary>
        /// Runs the base handling first, then forwards the new context to Interval so the child
        /// follows the trigger. A null Interval is skipped.
        /// </summary>
        protected override void HandleReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);

            if (Interval != null)
            {
                Interval.SetInheritedReferenceContext(refNewValue);
            }
        }

        /// <summary>
        /// Gives the trigger a TriggerDurationArgumentReferenceContext only while the tree root is
        /// a PresentationModel. Under any other root, or with no root, the local context is cleared
        /// to null.
        /// </summary>
        protected override void UpdateLocalReferenceContext()
        {
            var success = false;

            if (ModelsTreeRoot is PresentationModel)
            {
                // Keeps an existing context of the right type instead of replacing it on every
                // call. A context of any other type is replaced.
                if (LocalReferenceContext == null || !(LocalReferenceContext is TriggerDurationArgumentReferenceContext))
                {
                    LocalReferenceContext = new TriggerDurationArgumentReferenceContext(this);
                }

                success = true;
            }

            if (!success)
            {
                LocalReferenceContext = null;
            }
        }

        /// <summary>
        /// A changed ancestor can change ModelsTreeRoot, so the local context is re-evaluated after
        /// the base handling.
        /// </summary>
        protected override void HandleAnyAncestorChanged()
        {
            base.HandleAnyAncestorChanged();

            UpdateLocalReferenceContext();
        }

        /// <summary>
        /// Copies the timer-specific state after the base copy. A source that is not a
        /// TimerTriggerModel contributes only what the base copies.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is TimerTriggerModel)
            {
                var pTimer = refObj as TimerTriggerModel;

                if (pTimer.Interval != null)
                {
                    // Clones the source's Interval with the given services locator, so the copy
                    // does not share the source's value model. If the clone is not a
                    // PropertyValueModel, the as cast makes Interval null. A null source Interval
                    // leaves this timer's current Interval in place.
                    Interval = pTimer.Interval.Clone(refServicesLocator) as PropertyValueModel;
                }

                // Goes through the setter, so events fire only when the counts differ.
                NumberOfTicks = pTimer.NumberOfTicks;
            }
        }

        #endregion

        /// <summary>
        /// Lets the builder context substitute the Interval value. Returning a different instance
        /// triggers the reference-context rewiring and the change events. Returning the same
        /// instance is ignored.
        /// </summary>
        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);

            Interval = refContext.ProcessPropertyValue(Interval);
        }

        /// <summary>
        /// Same substitution for the injector pass, again after the base processing.
        /// </summary>
        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);

            Interval = refContext.ProcessPropertyValue(Interval);
        }
    }

    #endregion
}
