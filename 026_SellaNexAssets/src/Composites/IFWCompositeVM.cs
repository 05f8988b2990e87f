/*
 * Groups library items into one composite view model, one item per part type (Domain, Visual,
 * Container and others), and keeps two mirrored dictionaries so it can look up an item by type and
 * a type by item. BindToPart subscribes to an item's events, its state, its activity and its
 * availability, and UnbindFromPart removes those subscriptions. Part events are re-raised as
 * EventDispatched tree events tagged with the part type, and the composite's own State and
 * AvailabilityInfo are recomputed from all bound parts. A binding context flows down to child tree
 * nodes unless a local one has been set. Every property setter follows the same order: compare,
 * store, run the Handle hook, call NotifyPropertyChanged, then raise the typed change event.
 */
using SellaNex.Animations;
using SellaNex.Assets.Bindings;
using SellaNex.Assets.Common;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.Services;
using SellaNex.Assets.States;
using SellaNex.Assets.Attachments;
using SellaNex.Attributes;
using SellaNex.Dynamic;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SellaNex.Assets.Composites
{
    public class IFWCompositeVM : IFWTreeViewModel, IIFWComposite, IIFWAttachable
    {
        #region Public events

        // EventDispatched
        public static IFWTreeEvent EventDispatchedTreeEvent = new IFWTreeEvent("EventDispatched", IFWRoutingMode.Bubbling);
        /// <summary>
        /// Handlers are not kept in a delegate field but registered against the static
        /// EventDispatchedTreeEvent, which is declared with IFWRoutingMode.Bubbling, so
        /// subscription goes through the tree event system.
        /// </summary>
        public event EventDispatchedHandler EventDispatched
        {
            add { AddTreeEventHandler(EventDispatchedTreeEvent, value); }
            remove { RemoveTreeEventHandler(EventDispatchedTreeEvent, value); }
        }

        // ActivityNotified
        public static IFWTreeEvent ActivityNotifiedTreeEvent = new IFWTreeEvent("ActivityNotified", IFWRoutingMode.Bubbling);
        /// <summary>
        /// Uses the same tree-event storage as EventDispatched, also declared Bubbling;
        /// OnPartPartActivityNotified raises it with the part type that reported activity.
        /// </summary>
        public event IFWActivityNotifiedHandler ActivityNotified
        {
            add { AddTreeEventHandler(ActivityNotifiedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ActivityNotifiedTreeEvent, value); }
        }
        /// <summary>
        /// The event source is always this composite; the argument carries which part was active,
        /// never the part item itself.
        /// </summary>
        public void RaiseActivityNotified(IFWCompositePartTypes refCompositePart)
        {
            this.RaiseEvent(new IFWActivityNotifiedEventArgs(ActivityNotifiedTreeEvent, this, refCompositePart));
        }

        // StopAnimationRequested
        public static IFWTreeEvent StopAnimationRequestedTreeEvent = new IFWTreeEvent("StopAnimationRequested",IFWRoutingMode.Direct);
        /// <summary>
        /// Declared with Direct routing; the constructor subscribes OnStopAnimationRequested, so
        /// raising it cancels the animation tasks of the parts.
        /// </summary>
        public event IFWTreeEventHandler StopAnimationRequested
        {
            add { AddTreeEventHandler(StopAnimationRequestedTreeEvent, value); }
            remove { RemoveTreeEventHandler(StopAnimationRequestedTreeEvent, value); }
        }
        protected void RaiseStopAnimationRequested()
        {
            this.RaiseEvent(new IFWTreeEventArgs(StopAnimationRequestedTreeEvent, this));
        }

        // PartAdded
        public event System.EventHandler<IFWGenericEventArgs<IFWAbstractLibraryItem>> PartAdded;
        /// <summary>
        /// Plain CLR event, not routed through the tree; BindToPart raises it after the state has
        /// been recomputed for the new part.
        /// </summary>
        public void RaisePartAdded(IFWAbstractLibraryItem refLibraryItem)
        {
            if (PartAdded != null)
            {
                PartAdded(this, new IFWGenericEventArgs<IFWAbstractLibraryItem>(refLibraryItem));
            }
        }

        // PartRemoved
        public event System.EventHandler<IFWGenericEventArgs<IFWAbstractLibraryItem>> PartRemoved;
        /// <summary>
        /// Raised by UnbindFromPart after both maps have dropped the item but before its animation
        /// tasks are cancelled and the state is recomputed.
        /// </summary>
        public void RaisePartRemoved(IFWAbstractLibraryItem refLibraryItem)
        {
            if (PartRemoved != null)
            {
                PartRemoved(this, new IFWGenericEventArgs<IFWAbstractLibraryItem>(refLibraryItem));
            }
        }

        #endregion Public events

        #region private

        #region Constructors/Destructors

        /// <summary>
        /// Attachments are created first so HandleServicesLocatorChanged can forward locator
        /// changes to them; the two self-subscriptions are removed again in Dispose.
        /// </summary>
        public IFWCompositeVM()
        {
            Attachments = new IFWAttachments(this);
            EventDispatched += OnEventDispatched;
            StopAnimationRequested += OnStopAnimationRequested;
        }

        #endregion 

        #endregion private

        #region protected

        #region protected attributes

        /// <summary>
        /// Replaced only through the State setter, whose HandleStateChanged disposes the previous
        /// instance.
        /// </summary>
        protected IFWAbstractStateVM m_refState;
        protected IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// Either set locally through SetLocalBindingContext or pushed down from a parent through
        /// SetInheritedBindingContext.
        /// </summary>
        protected object m_refBindingContext;
        /// <summary>
        /// Starts true, so a new composite accepts contexts pushed from its parent until
        /// SetLocalBindingContext switches it to a local context.
        /// </summary>
        protected bool m_bIsBindingContextInherited = true;
        /// <summary>
        /// True only when SetLocalBindingContext called AddReference on the current context, so
        /// RemoveReference is called only for a reference this composite actually took.
        /// </summary>
        protected bool m_bBindingContextHasBeenReferenced = false;

        protected IFWAttachments m_refAttachments;

        protected IFWAvailabilityInfo m_refAvailabilityInfo;

        /// <summary>
        /// Holds one item per part type; binding another item under the same type overwrites the
        /// entry. Read by State, availability, animation and property or service access.
        /// </summary>
        protected Dictionary<IFWCompositePartTypes, IFWAbstractLibraryItem> m_mapPartTypeToPart
            = new Dictionary<IFWCompositePartTypes, IFWAbstractLibraryItem>();
        /// <summary>
        /// Reverse lookup used by the part event handlers to tag re-raised events with the sender's
        /// part type; if one item is bound under two types it keeps the last one.
        /// </summary>
        protected Dictionary<IFWAbstractLibraryItem, IFWCompositePartTypes> m_mapPartToPartType
            = new Dictionary<IFWAbstractLibraryItem, IFWCompositePartTypes>();

        #endregion protected attributes

        #region protected methods

        #region State

        /// <summary>
        /// Assigning the same reference does nothing. On a change the old state is disposed in
        /// HandleStateChanged before StateChanged is raised, so listeners receive an old value that
        /// has already been disposed.
        /// </summary>
        [IstarSync(skip = true)]
        public IFWAbstractStateVM State
        {
            get { return m_refState; }

            protected set
            {
                IFWAbstractStateVM refOldValue = m_refState;
                if (m_refState != value)
                {
                    m_refState = value;

                    HandleStateChanged(refOldValue, m_refState);
                    NotifyPropertyChanged("State");
                    RaiseStateChanged(refOldValue, m_refState);
                }
            }
        }

        #region State notification

        public event IFWPropertyChangedEventHandler<IFWAbstractStateVM> StateChanged;
        /// <summary>
        /// Raised last in the setter, after the property-changed notification.
        /// </summary>
        protected void RaiseStateChanged(IFWAbstractStateVM refOldValue, IFWAbstractStateVM refNewValue)
        {
            if (StateChanged != null)
            {
                StateChanged(this, new IFWPropertyChangedEventArgs<IFWAbstractStateVM>(refOldValue, refNewValue));
            }
        }

        #endregion State notification

        /// <summary>
        /// Disposes the replaced state; an override that still needs to read the old state must do
        /// so before calling the base method.
        /// </summary>
        protected virtual void HandleStateChanged(IFWAbstractStateVM refOldValue, IFWAbstractStateVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Dispose();
            }
        }

        #endregion State

        #region ServicesLocator

        /// <summary>
        /// Setting the same reference is ignored; a new locator is pushed to the attachments
        /// through HandleServicesLocatorChanged before any notification is raised.
        /// </summary>
        [Browsable(false), IFWEditable(true), IFWShowHeader(true), IstarSync(skip = true)]
        public virtual IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }

            set
            {
                IIFWServicesLocator refOldValue = m_refServicesLocator;
                if(refOldValue != value)
                {
                    m_refServicesLocator = value;

                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    NotifyPropertyChanged("ServicesLocator");
                    RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        #region ServicesLocator notification
        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;
        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (ServicesLocatorChanged != null)
            {
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
            }
        }
        #endregion ServicesLocator notification

        /// <summary>
        /// The null check matters during Dispose, where Attachments is cleared before
        /// ServicesLocator is set to null.
        /// </summary>
        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (Attachments != null)
            {
                Attachments.UpdateServicesLocator();
            }
        }

        #endregion ServicesLocator

        #region BindingContext

        /// <summary>
        /// Whether a change is applied is decided by ValidateBindingContextChange, so subclasses
        /// can refuse or force updates.
        /// </summary>
        public object BindingContext
        {
            get { return m_refBindingContext; }

            protected set
            {
                object refOldValue = m_refBindingContext;
                if (ValidateBindingContextChange(refOldValue, value))
                {
                    m_refBindingContext = value;

                    HandleBindingContextChanged(refOldValue, m_refBindingContext);
                    NotifyPropertyChanged("BindingContext");
                    RaiseBindingContextChanged(refOldValue, m_refBindingContext);
                }
            }
        }

        #region BindingContext notification

        public event IFWPropertyChangedEventHandler<object> BindingContextChanged;
        protected void RaiseBindingContextChanged(object refOldValue, object refNewValue)
        {
            if (BindingContextChanged != null)
            {
                BindingContextChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
            }
        }

        #endregion BindingContext notification

        /// <summary>
        /// By default only a different reference is accepted, so reassigning the same context
        /// neither notifies nor reaches the children.
        /// </summary>
        protected virtual bool ValidateBindingContextChange(object refOldValue, object refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Copies Children to a list first so that children added or removed by a child's handler
        /// do not break the loop. Only children implementing IIFWBindingContextHolder receive the
        /// new context, and those with a local context keep their own.
        /// </summary>
        protected virtual void HandleBindingContextChanged(object refOldValue, object refNewValue)
        {
            if (Children != null)
            {
                List<IFWTreeViewModel> lstChildren = Children.ToList();
                foreach (IFWTreeViewModel refChild in lstChildren)
                {
                    var refChildAsBindingContextHolder = refChild as IIFWBindingContextHolder;
                    if (refChildAsBindingContextHolder != null)
                    {
                        refChildAsBindingContextHolder.SetInheritedBindingContext(refNewValue);
                    }
                }
            }
        }

        /// <summary>
        /// Releases the reference taken for the previous local context, resets both flags before
        /// assigning so the setter's handlers see a local, unreferenced state, then takes a
        /// reference on the new context if it is a tree view model other than Parent. Example:
        /// passing the parent itself takes no reference, so replacing it later calls no
        /// RemoveReference. Passing null, as Dispose does, only releases and clears.
        /// </summary>
        public void SetLocalBindingContext(object context)
        {
            var refPrecipitentOfOldContext = BindingContext as IIFWReferencable;
            if (refPrecipitentOfOldContext != null && m_bBindingContextHasBeenReferenced)
            {
                refPrecipitentOfOldContext.RemoveReference();
            }

            m_bIsBindingContextInherited = false;
            m_bBindingContextHasBeenReferenced = false;
            BindingContext = context;

            var refPrecipitentOfNewContext = context as IFWTreeViewModel;
            if (refPrecipitentOfNewContext != null && refPrecipitentOfNewContext != Parent)
            {
                refPrecipitentOfNewContext.AddReference();
                m_bBindingContextHasBeenReferenced = true;
            }
        }

        /// <summary>
        /// Accepted while the context is inherited or while none is set. Once a non-null local
        /// context exists, parent pushes are ignored; a local context of null lets the next push
        /// through and switches the composite back to inherited mode.
        /// </summary>
        public void SetInheritedBindingContext(object context)
        {
            if (m_bIsBindingContextInherited || BindingContext == null)
            {
                BindingContext = context;
                m_bIsBindingContextInherited = true;
            }
        }

        #endregion BindingContext

        #region Attachments

        /// <summary>
        /// The protected setter disposes any replaced collection through HandleAttachmentsChanged
        /// and raises only the property-changed notification, with no typed change event.
        /// </summary>
        [Browsable(false), IFWRegisterChildrenCollection]
        public IFWAttachments Attachments
        {
            get { return m_refAttachments; }

            protected set
            {
                IFWAttachments refOldValue = m_refAttachments;
                if (m_refAttachments != value)
                {
                    m_refAttachments = value;

                    HandleAttachmentsChanged(refOldValue, m_refAttachments);
                    NotifyPropertyChanged("Attachments");
                }
            }
        }

        /// <summary>
        /// Disposes the collection being replaced; assigning null also disposes the current one.
        /// </summary>
        protected virtual void HandleAttachmentsChanged(IFWAttachments refOldValue, IFWAttachments refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Dispose();
            }
        }

        #endregion Attachments

        #region AvailabilityInfo

        /// <summary>
        /// Only UpdateAvailabilityInfo assigns this, so it always reflects the combination computed
        /// from the bound parts.
        /// </summary>
        public IFWAvailabilityInfo AvailabilityInfo
        {
            get { return m_refAvailabilityInfo; }
            private set
            {
                IFWAvailabilityInfo refOldValue = m_refAvailabilityInfo;
                if (ValidateAvailabilityInfoChange(refOldValue, value))
                {
                    m_refAvailabilityInfo = value;

                    HandleAvailabilityInfoChanged(refOldValue, m_refAvailabilityInfo);
                    NotifyPropertyChanged("AvailabilityInfo");
                    RaiseAvailabilityInfoChanged(refOldValue, m_refAvailabilityInfo);
                }
            }
        }

        #region AvailabilityInfo notification

        public event IFWPropertyChangedEventHandler<IFWAvailabilityInfo> AvailabilityInfoChanged;
        protected void RaiseAvailabilityInfoChanged(IFWAvailabilityInfo refOldValue, IFWAvailabilityInfo refNewValue)
        {
            if (AvailabilityInfoChanged != null)
            {
                AvailabilityInfoChanged(this, new IFWPropertyChangedEventArgs<IFWAvailabilityInfo>(refOldValue, refNewValue));
            }
        }

        #endregion AvailabilityInfo notification

        /// <summary>
        /// Default gate: only a different reference causes handlers and events to run.
        /// </summary>
        protected virtual bool ValidateAvailabilityInfoChange(IFWAvailabilityInfo refOldValue, IFWAvailabilityInfo refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty hook that a subclass can override to react after the value is stored and before
        /// notifications are raised.
        /// </summary>
        protected virtual void HandleAvailabilityInfoChanged(IFWAvailabilityInfo refOldValue, IFWAvailabilityInfo refNewValue)
        {

        }

        #endregion AvailabilityInfo

        /// <summary>
        /// A part without a ServicesLocator is still bound and only a high-priority warning is
        /// logged. The maps are recreated if Dispose has nulled them, both directions are recorded,
        /// and every event the item's Infos lists is routed to OnPartPartEvent. Dynamic types also
        /// report events added later. State is recomputed and PartAdded raised before availability
        /// is hooked, so PartAdded listeners see the new State but the previous AvailabilityInfo.
        /// </summary>
        protected virtual void BindToPart(IFWCompositePartTypes ePart, IFWAbstractLibraryItem refLibraryItem)
        {
            if (refLibraryItem.ServicesLocator == null)
            {
                string strWarningMessage = "BindToPart : A library item '" + refLibraryItem + "' without ServicesLocator " +
                    "was assigned as " + ePart + " part to a composite '" + this + "'";
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, strWarningMessage, IFWLogPriority.High);
            }

            if (m_mapPartTypeToPart == null)
            {
                m_mapPartTypeToPart = new Dictionary<IFWCompositePartTypes, IFWAbstractLibraryItem>();
            }

            if (m_mapPartToPartType == null)
            {
                m_mapPartToPartType = new Dictionary<IFWAbstractLibraryItem, IFWCompositePartTypes>();
            }

            m_mapPartTypeToPart[ePart] = refLibraryItem;
            m_mapPartToPartType[refLibraryItem] = ePart;

            // Activity notification Event routing
            refLibraryItem.ActivityNotified += OnPartPartActivityNotified;

            // Events routing
            if (refLibraryItem.Infos != null)
            {
                List<IFWEventInfo> lstEvents = refLibraryItem.Infos.ListEvents(refLibraryItem);
                foreach(IFWEventInfo refEventInfo in lstEvents)
                {
                    // The handler is named by string and resolved on this object, so renaming
                    // OnPartPartEvent stops all part event routing here and in the dynamic
                    // handlers.
                    refEventInfo.RegisterEventHandler(refLibraryItem, this, "OnPartPartEvent");
                }
            }

            if(refLibraryItem is IIFWDynamicType)
            {
                (refLibraryItem as IIFWDynamicType).DynamicEventAdded += OnDynamicPartEventAdded;
                (refLibraryItem as IIFWDynamicType).DynamicEventRemoved += OnDynamicPartEventRemoved;
            }

            // Subscribing before UpdateState means a state change raised by the part during the
            // recompute is also seen.
            refLibraryItem.StateChanged += OnPartStateChanged;
            UpdateState();
            RaisePartAdded(refLibraryItem);

            refLibraryItem.AvailabilityInfoChanged += OnPartAvailabilityInfoChanged;
            UpdateAvailabilityInfo();
        }

        /// <summary>
        /// Reverses the subscriptions made by BindToPart using the same handler name. It then drops
        /// both map entries, raises PartRemoved, cancels the item's animation tasks when a
        /// scheduler service is registered, and recomputes State without the item.
        /// </summary>
        public virtual void UnbindFromPart(IFWCompositePartTypes ePart, IFWAbstractLibraryItem refLibraryItem)
        {
            // Activity notification Event routing
            refLibraryItem.ActivityNotified -= OnPartPartActivityNotified;

            // Events routing
            if (refLibraryItem.Infos != null)
            {
                List<IFWEventInfo> lstEvents = refLibraryItem.Infos.ListEvents(refLibraryItem);
                foreach (IFWEventInfo refEventInfo in lstEvents)
                {
                    refEventInfo.UnregisterEventHandler(refLibraryItem, this, "OnPartPartEvent");
                }
            }

            if (refLibraryItem is IIFWDynamicType)
            {
                (refLibraryItem as IIFWDynamicType).DynamicEventAdded -= OnDynamicPartEventAdded;
                (refLibraryItem as IIFWDynamicType).DynamicEventRemoved -= OnDynamicPartEventRemoved;
            }

            refLibraryItem.StateChanged -= OnPartStateChanged;
            refLibraryItem.AvailabilityInfoChanged -= OnPartAvailabilityInfoChanged;

            // Removes whatever item is currently stored under ePart, which is the one passed in
            // only if it was the last item bound under that type.
            m_mapPartTypeToPart.Remove(ePart);
            m_mapPartToPartType.Remove(refLibraryItem);

            RaisePartRemoved(refLibraryItem);

            if (ServicesLocator != null && ServicesLocator.HasService<IIFWTasksSchedulerService>())
            {
                ServicesLocator.Resolve<IIFWTasksSchedulerService>().CancelAllAnimationTasks(refLibraryItem);
            }

            UpdateState();
        }

        /// <summary>
        /// Scans all parts: any error wins over loading, loading wins over nominal, and no parts
        /// means nominal. Example: two parts in error with messages "A" and "B" and one loading
        /// give an error state with "A", a newline, then "B". An existing error state gets its
        /// message updated in place, so no StateChanged is raised; other states are replaced only
        /// when the kind differs.
        /// </summary>
        protected virtual void UpdateState()
        {
            bool bError = false;
            bool bLoading = false;
            string strError = "";

            foreach (KeyValuePair<IFWCompositePartTypes, IFWAbstractLibraryItem> pair in m_mapPartTypeToPart)
            {
                if (pair.Value.State is IFWErrorStateVM)
                {
                    // Puts a newline before every message after the first, so no separator leads
                    // or trails.
                    if (bError) strError += "\n";
                    bError = true;
                    strError += (pair.Value.State as IFWErrorStateVM).ErrorMessage;
                }

                if (pair.Value.State is IFWLoadingStateVM)
                {
                    bLoading = true;
                }
            }

            // Keeping the current instance whenever the kind is unchanged avoids disposing and
            // re-raising StateChanged on each part update.
            if (bError) // Error state
            {
                if (State is IFWErrorStateVM)
                {
                    (State as IFWErrorStateVM).ErrorMessage = strError;
                }
                else
                {
                    State = new IFWErrorStateVM(strError);
                }
            }
            else if (bLoading)//for loading state
            {
                if (!(State is IFWLoadingStateVM))
                {
                    State = new IFWLoadingStateVM(false);
                }
            }
            else if (!(State is IFWNominalStateVM)) // Nominal state
            {
                State = new IFWNominalStateVM();
            }

        }

        /// <summary>
        /// Starts from IFWAvailabilityInfo.GetMaximumAvailability and folds in each part's info
        /// with Combine; with no parts, or after Dispose when GetParts returns null, the result
        /// stays at the starting value.
        /// </summary>
        protected void UpdateAvailabilityInfo()
        {
            Dictionary<IFWCompositePartTypes, IFWAbstractLibraryItem> refParts = GetParts();
            IFWAvailabilityInfo refAvailabilityInfo = IFWAvailabilityInfo.GetMaximumAvailability();
            if (refParts != null)
            {
                foreach (IFWAbstractLibraryItem refLibraryItem in refParts.Values)
                {
                    refAvailabilityInfo.Combine(refLibraryItem.AvailabilityInfo);
                }
            }

            AvailabilityInfo = refAvailabilityInfo;
        }

        #region Current Composite Event handlers

        /// <summary>
        /// A newly added child receives the current context at once, instead of waiting for the
        /// next change to be pushed down by HandleBindingContextChanged.
        /// </summary>
        protected override void OnChildAdded(object sender, IFWTreeViewModel refTreeViewModel)
        {
            base.OnChildAdded(sender, refTreeViewModel);

            IIFWBindingContextHolder refBindingContextHolder = refTreeViewModel as IIFWBindingContextHolder;
            if (refBindingContextHolder != null)
            {
                refBindingContextHolder.SetInheritedBindingContext(BindingContext);
            }
        }

        // Catch IIFWComposite dispatched event propagated through the visualTree and propagate it through the LogicalTree
        protected virtual void OnEventDispatched(IIFWComposite source, IFWDispatchedEventArgs refDispatchedEventArgs)
        {
            // The dispatching mode describe the manner to find in the compositeTree the concerned part
            // a *Composite* dispatched event is not propagated through LogicalTree
            if (refDispatchedEventArgs.DispatchingMode == IFWDispatchingModes.eDispatchedOnce)
            {
                // Once-only dispatched events stop here; events in every other dispatching mode
                // keep propagating.
                refDispatchedEventArgs.IsPropagating = false;
            }

        }

        #endregion Current Composite Event handlers

        #region Part Event handlers

        /// <summary>
        /// Reached through the name-based registration in BindToPart and OnDynamicPartEventAdded.
        /// Returns early once the composite is flagged as disposed, because Dispose does not unbind
        /// parts. A sender that is not a library item, or that is not in the map, is tagged as
        /// Domain, and the unmapped case logs a warning. The original event args are wrapped with
        /// their tree event name and raised as EventDispatched from this composite.
        /// </summary>
        protected void OnPartPartEvent(IFWTreeViewModel sender, IFWTreeEventArgs e)
        {
            // Events routing
            if (m_bHasBeenDisposed) { return; }
            var refTreeEventArgs = e;
            if (refTreeEventArgs == null) { return; }
            IFWCompositePartTypes ePart = IFWCompositePartTypes.Domain;

            if (sender is IFWAbstractLibraryItem)
            {
                if (m_mapPartToPartType.ContainsKey(sender as IFWAbstractLibraryItem))
                {
                    ePart = m_mapPartToPartType[sender as IFWAbstractLibraryItem];
                }
                else
                {
                    string strWarningMessage = "Unable to find part for Abstract Library Item " + sender + " : assuming domain";
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, strWarningMessage, IFWLogPriority.High);
                }
            }

            IFWDispatchedEventArgs refDispatchedEventArgs =
                new IFWDispatchedEventArgs(EventDispatchedTreeEvent,this, ePart, refTreeEventArgs.TreeEvent.Name, refTreeEventArgs);

            RaiseEvent(refDispatchedEventArgs);
        }

        // Register events of the dynamically added part property
        protected void OnDynamicPartEventAdded(object sender, IFWGenericEventArgs<IFWDynamicEventInfo> e)
        {
            // Registers on the event's Owner, not on the sender, with the same handler name used
            // for static events.
            IFWDynamicEventInfo refEventInfo = e.Param;
            refEventInfo.RegisterEventHandler(refEventInfo.Owner, this, "OnPartPartEvent");
        }

        // Unregister events of the dynamically added part property
        protected void OnDynamicPartEventRemoved(object sender, IFWGenericEventArgs<IFWDynamicEventInfo> e)
        {
            IFWDynamicEventInfo refEventInfo = e.Param;
            refEventInfo.UnregisterEventHandler(refEventInfo.Owner, this, "OnPartPartEvent");
        }

        /// <summary>
        /// Non-library-item senders are tagged as Domain; library-item senders are looked up
        /// directly in the reverse map with no fallback.
        /// </summary>
        protected void OnPartPartActivityNotified(object sender, IFWActivityNotifiedEventArgs refActivityNotifiedEventArgs)
        {
            IFWCompositePartTypes ePart = IFWCompositePartTypes.Domain;

            if (sender is IFWAbstractLibraryItem)
            {
                ePart = m_mapPartToPartType[sender as IFWAbstractLibraryItem];
            }

            RaiseActivityNotified(ePart);
        }

        #region part states handling

        /// <summary>
        /// Any part state change triggers a full recompute over all parts, not just the sender.
        /// </summary>
        private void OnPartStateChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractStateVM> args)
        {
            UpdateState();
        }

        #endregion part states handling

        #region part licensing handling

        /// <summary>
        /// Rebuilds the whole availability from all parts rather than patching in the sender's
        /// value.
        /// </summary>
        private void OnPartAvailabilityInfoChanged(object sender, IFWPropertyChangedEventArgs<IFWAvailabilityInfo> args)
        {
            UpdateAvailabilityInfo();
        }

        #endregion part licensing handling

        #endregion Part Event handlers

        #region Current composite request handlers

        /// <summary>
        /// Does nothing without a task scheduler service. The values are copied to a list so that
        /// cancellations changing the parts during the loop do not break enumeration.
        /// </summary>
        protected virtual void OnStopAnimationRequested(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            if (ServicesLocator != null && ServicesLocator.HasService<IIFWTasksSchedulerService>())
            {
                IIFWTasksSchedulerService refAnimationService = ServicesLocator.Resolve<IIFWTasksSchedulerService>();

                if (m_mapPartTypeToPart != null)
                {
                    List<IFWAbstractLibraryItem> lstParts = m_mapPartTypeToPart.Values.ToList();

                    foreach (var refPart in lstParts)
                    {
                        refAnimationService.CancelAllAnimationTasks(refPart);
                    }
                }

            }
        }

        #endregion Current composite request handlers

        #endregion protected methods

        #endregion protected

        #region public

        #region public methods

        /// <summary>
        /// Reads the map directly, so it depends on the map not having been nulled by Dispose.
        /// </summary>
        public bool HasPart(IFWCompositePartTypes ePartType)
        {
            return m_mapPartTypeToPart.ContainsKey(ePartType);
        }

        /// <summary>
        /// Returns null for an unbound part type instead of throwing.
        /// </summary>
        public IFWAbstractLibraryItem GetPart(IFWCompositePartTypes ePartType)
        {
            if (m_mapPartTypeToPart.ContainsKey(ePartType))
            {
                return m_mapPartTypeToPart[ePartType];
            }

            return null;
        }

        /// <summary>
        /// Returns the live internal dictionary, not a copy, so changes by callers bypass
        /// BindToPart's subscriptions; it is null after Dispose.
        /// </summary>
        public Dictionary<IFWCompositePartTypes, IFWAbstractLibraryItem> GetParts()
        {
            return m_mapPartTypeToPart;
        }

        /// <summary>
        /// Tries Domain, then Visual, then Container. Domain and Visual count only if they
        /// implement IIFWExportable with AllowExport true; the Container result is returned
        /// whatever its AllowExport value. Example: a non-exportable Domain, a Visual with
        /// AllowExport false and no Container give null.
        /// </summary>
        public virtual IIFWExportable GetFirstExportablePart()
        {
            IIFWExportable refExportable;

            // The exportable part is the Domain part
            refExportable = GetPart(IFWCompositePartTypes.Domain) as IIFWExportable;

            // if the domain part hasn't been found let's search for the exportable visual part
            if (refExportable == null || !refExportable.AllowExport)
            {
                refExportable = GetPart(IFWCompositePartTypes.Visual) as IIFWExportable;

                // if the visual part hasn't been found let's search for the exportable container part
                if (refExportable == null || !refExportable.AllowExport)
                {
                    refExportable = GetPart(IFWCompositePartTypes.Container) as IIFWExportable;
                }
            }

            return refExportable;
        }

        /// <summary>
        /// Same Domain, Visual, Container order as GetFirstExportablePart, but a part qualifies
        /// just by casting to T, with no export flag check.
        /// </summary>
        public virtual T GetFirstFeaturedPart<T>() where T : class
        {
            T refPart;

            refPart = GetPart(IFWCompositePartTypes.Domain) as T;

            // if the domain part hasn't been found let's search for the visual part
            if (refPart == null)
            {
                refPart = GetPart(IFWCompositePartTypes.Visual) as T;

                // if the visual part hasn't been found let's search for the container part
                if (refPart == null)
                {
                    refPart = GetPart(IFWCompositePartTypes.Container) as T;
                }
            }

            return refPart;
        }

        #region Part properties/services access

        /// <summary>
        /// Fails with null and false when the part type is unbound. When a composite controller
        /// service is registered the read goes through it, so its result may differ from reading
        /// the part directly.
        /// </summary>
        public virtual bool GetPartPropertyValue(IFWCompositePartTypes ePart, string strPropertyName, out object refValue)
        {
            if (m_mapPartTypeToPart.ContainsKey(ePart))
            {
                if (ServicesLocator != null && ServicesLocator.HasService<IIFWCompositeControllerService>())
                {
                    return ServicesLocator.Resolve<IIFWCompositeControllerService>().GetCompositePartPropertyValue(this, ePart, strPropertyName, out refValue);
                }
                else
                {
                    return m_mapPartTypeToPart[ePart].GetProperty(strPropertyName, out refValue);
                }
            }

            refValue = null;
            return false;
        }

        /// <summary>
        /// Mirrors GetPartPropertyValue: the controller service takes precedence over the part's
        /// own SetProperty, and an unbound type returns false.
        /// </summary>
        public virtual bool SetPartPropertyValue(IFWCompositePartTypes ePart, string strPropertyName, object refValue)
        {
            if (m_mapPartTypeToPart.ContainsKey(ePart))
            {
                if (ServicesLocator != null && ServicesLocator.HasService<IIFWCompositeControllerService>())
                {
                    return ServicesLocator.Resolve<IIFWCompositeControllerService>().SetCompositePartPropertyValue(this, ePart, strPropertyName, refValue);
                }
                else
                {
                    return m_mapPartTypeToPart[ePart].SetProperty(strPropertyName, refValue);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the part type is unbound; otherwise the lookup is left entirely to the
        /// part's Infos.
        /// </summary>
        public virtual IFWMethodInfo GetServiceInfo(IFWCompositePartTypes ePart, string strServiceName)
        {
            if (m_mapPartTypeToPart.ContainsKey(ePart))
            {
                IFWAbstractLibraryItem refPart = m_mapPartTypeToPart[ePart];
                return refPart.Infos.GetMethodByName(refPart, strServiceName, false);
            }

            return null;
        }

        /// <summary>
        /// Logs a high-priority error and returns null when the part or the named method is
        /// missing, so a null result does not tell those failures apart from a service that itself
        /// returned null.
        /// </summary>
        public virtual object InvokeService(IFWCompositePartTypes ePart, string strServiceName, Dictionary<string, object> dicArguments)
        {
            if (m_mapPartTypeToPart.ContainsKey(ePart))
            {
                IFWAbstractLibraryItem refPart = m_mapPartTypeToPart[ePart];
                IFWMethodInfo refServiceInfo = refPart.Infos.GetMethodByName(refPart, strServiceName, false);
                if (refServiceInfo != null)
                {
                    return refServiceInfo.Invoke(refPart, dicArguments);
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "IFWCompositeVM.InvokeService : '" + strServiceName + "' service doesn't exist in composite " + ePart + " part.", IFWLogPriority.High);
                    return null;
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "IFWCompositeVM.InvokeService : The composite doesn't define any " + ePart + " part.", IFWLogPriority.High);
                return null;
            }
        }

        #endregion Part properties/services access

		#endregion public methods

        /// <summary>
        /// Order: remove self-subscriptions, dispose attachments, release and clear the local
        /// binding context, dispose the state, drop the locator, then clear and null both maps
        /// before base.Dispose. Bound parts are not unbound here, so their subscriptions to this
        /// composite remain.
        /// </summary>
        public override void Dispose()
        {
            EventDispatched -= OnEventDispatched;
            StopAnimationRequested -= OnStopAnimationRequested;

            if (Attachments != null)
            {
                Attachments.Dispose();
                Attachments = null;
            }
            // Releases any reference taken on the local context and, through
            // HandleBindingContextChanged, pushes null to children that inherit it.
            SetLocalBindingContext(null);
            State = null;
            ServicesLocator = null;

            m_mapPartTypeToPart.Clear();
            m_mapPartToPartType.Clear();
            // With the maps nulled, BindToPart recreates them, while HasPart, GetPart and the
            // property and service accessors read them without a null check.
            m_mapPartTypeToPart = null;
            m_mapPartToPartType = null;
        
            base.Dispose();
        }

		#endregion public
    }
}
