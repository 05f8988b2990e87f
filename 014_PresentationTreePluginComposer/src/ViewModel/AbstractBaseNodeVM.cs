/*
 * Base view model for a tree node that holds six boolean UI flags: selection, drop permission,
 * drag-over, expansion, drag-on-top and drag-on-bottom. Each flag follows the same setter
 * pipeline. A virtual Validate hook decides whether the assignment is accepted. The value is then
 * stored, a virtual Handle hook runs, a named property-change notification goes out, and finally a
 * typed per-flag event carries the old and new values. Subscriptions to the typed events are
 * updated without locks through compare-exchange loops, while the SpaceAdded event is stored and
 * raised through the tree-event members the class inherits.
 */
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.ComponentModel;

namespace PresentationTree.Plugin.Composer.ViewModel
{
    /// <summary>
    /// Abstract so concrete node types supply their own content. NotifyPropertyChanged,
    /// AddTreeEventHandler, RemoveTreeEventHandler and RaiseEvent are called unqualified but not
    /// declared here, so they come from the inherited view-model base.
    /// </summary>
    public abstract class AbstractBaseNodeVM : IFWTreeViewModel
    {

        #region IsSelected

        /// <summary>
        /// Holds the combined subscriber list for IsSelectedChanged and is null while nobody is
        /// subscribed. Only the event accessors below replace it, and they do so atomically.
        /// </summary>
        private IFWPropertyChangedEventHandler<bool> m_IsSelectedChanged;
        /// <summary>
        /// Protected so subclasses can read it. Writing it directly skips validation, the Handle
        /// hook and both notifications, so listeners would not learn of the change.
        /// </summary>
        protected bool m_refIsSelected = false;


        [IFWViewModelInterfaceProperty, Browsable(true), IFWShowHeader(true), IFWEditable(true)]
        public virtual bool IsSelected
        {
            get { return m_refIsSelected; }
            set
            {
                // The previous value is captured before the field is overwritten, because the hook
                // and the typed event both need old and new values together.
                bool refOldValue = m_refIsSelected;

                // With the default hook, an assignment equal to the current value is rejected. For
                // example, setting true while already true stores nothing and raises nothing.
                // Overrides can also veto genuine changes.
                if (this.ValidateIsSelectedChange(refOldValue, value))
                {
                    m_refIsSelected = value;

                    // also raise PropertyChangedEvent
                    this.HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    // The name is a string literal, so renaming the property requires editing this
                    // text or bindings listening for the old name stop updating.
                    NotifyPropertyChanged("IsSelected");

                    // Raised last, after the hook and the generic notification, so typed
                    // subscribers see a state that is already fully updated.
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged
        {
            add
            {
                // Takes a snapshot of the current list. The loop below retries until the snapshot
                // is still current at the moment of the swap.
                IFWPropertyChangedEventHandler<bool> handler = m_IsSelectedChanged;
                IFWPropertyChangedEventHandler<bool> assumedValue;
                do
                {
                    assumedValue = handler;
                    // CompareExchange stores the combined list only if the field still equals
                    // assumedValue, and it always returns the field's prior content. If another
                    // thread added handler B after the snapshot, the returned list differs, so the
                    // loop recombines from that newer list and B is kept.
                    handler = System.Threading.Interlocked.CompareExchange(ref m_IsSelectedChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(assumedValue, value), assumedValue);
                } while (handler != assumedValue);
            }
            remove
            {
                IFWPropertyChangedEventHandler<bool> handler = m_IsSelectedChanged;
                IFWPropertyChangedEventHandler<bool> assumedValue;
                do
                {
                    assumedValue = handler;
                    // Delegate.Remove returns the list unchanged when value is not subscribed and
                    // returns null when the last handler goes, which puts the field back into its
                    // no-subscriber state.
                    handler = System.Threading.Interlocked.CompareExchange(ref m_IsSelectedChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(assumedValue, value), assumedValue);
                } while (handler != assumedValue);
            }
        }

        /// <summary>
        /// Does nothing when there are no subscribers. Otherwise it invokes every handler in order
        /// with this node as sender and a fresh args object holding both values.
        /// </summary>
        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (m_IsSelectedChanged != null)
            {
                m_IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty extension point that runs after the field already holds the new value but before
        /// any notification. An override can therefore adjust dependent state before listeners
        /// react.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Returns true only for a real change: old false and requested true gives true, while old
        /// true and requested true gives false and the setter stops.
        /// </summary>
        protected virtual bool ValidateIsSelectedChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        #endregion

        #region IsAllowingDrop

        private IFWPropertyChangedEventHandler<bool> m_IsAllowingDropChanged;
        /// <summary>
        /// This is the only flag that starts as true, so a new node accepts drops until it is told
        /// otherwise; every other flag starts as false.
        /// </summary>
        protected bool m_refIsAllowingDrop = true;

        [IFWViewModelInterfaceProperty, Browsable(true), IFWShowHeader(true), IFWEditable(true)]
        public virtual bool IsAllowingDrop
        {
            get { return m_refIsAllowingDrop; }
            set
            {
                bool refOldValue = m_refIsAllowingDrop;

                // Same equality gate as IsSelected. A subclass can override it to refuse drops for
                // particular node kinds.
                if (this.ValidateIsAllowingDropChange(refOldValue, value))
                {
                    m_refIsAllowingDrop = value;

                    // also raise PropertyChangedEvent
                    this.HandleIsAllowingDropChanged(refOldValue, m_refIsAllowingDrop);
                    // Literal name that must match the property name exactly.
                    NotifyPropertyChanged("IsAllowingDrop");

                    RaiseIsAllowingDropChanged(refOldValue, m_refIsAllowingDrop);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsAllowingDropChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> handler = m_IsAllowingDropChanged;
                IFWPropertyChangedEventHandler<bool> assumedValue;
                do
                {
                    assumedValue = handler;
                    // Same lock-free combine-and-retry loop as for IsSelectedChanged, applied to
                    // this flag's own delegate field.
                    handler = System.Threading.Interlocked.CompareExchange(ref m_IsAllowingDropChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(assumedValue, value), assumedValue);
                } while (handler != assumedValue);
            }
            remove
            {
                IFWPropertyChangedEventHandler<bool> handler = m_IsAllowingDropChanged;
                IFWPropertyChangedEventHandler<bool> assumedValue;
                do
                {
                    assumedValue = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref m_IsAllowingDropChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(assumedValue, value), assumedValue);
                } while (handler != assumedValue);
            }
        }

        protected void RaiseIsAllowingDropChanged(bool refOldValue, bool refNewValue)
        {
            if (m_IsAllowingDropChanged != null)
            {
                // Sender is this node, so one handler attached to many nodes can tell which node
                // changed.
                m_IsAllowingDropChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleIsAllowingDropChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual bool ValidateIsAllowingDropChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        #endregion

        #region IsDraggingOver

        private IFWPropertyChangedEventHandler<bool> m_IsDraggingOverChanged;
        /// <summary>
        /// Starts as false, so no drag-over highlight is shown until a drag operation sets this
        /// flag.
        /// </summary>
        protected bool m_refIsDraggingOver = false;


        [IFWViewModelInterfaceProperty, Browsable(true), IFWShowHeader(true), IFWEditable(true)]
        public virtual bool IsDraggingOver
        {
            get { return m_refIsDraggingOver; }
            set
            {
                bool refOldValue = m_refIsDraggingOver;

                // Repeated writes of the same value, which are typical while a drag hovers over a
                // node, are filtered here and raise nothing.
                if (this.ValidateIsDraggingOverChange(refOldValue, value))
                {
                    m_refIsDraggingOver = value;

                    // also raise PropertyChangedEvent
                    this.HandleIsDraggingOverChanged(refOldValue, m_refIsDraggingOver);
                    NotifyPropertyChanged("IsDraggingOver");

                    // Fires only after the property-change notification above has gone out.
                    RaiseIsDraggingOverChanged(refOldValue, m_refIsDraggingOver);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsDraggingOverChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> handler = m_IsDraggingOverChanged;
                IFWPropertyChangedEventHandler<bool> assumedValue;
                do
                {
                    assumedValue = handler;
                    // Retry loop that keeps concurrent subscriptions from overwriting each other.
                    handler = System.Threading.Interlocked.CompareExchange(ref m_IsDraggingOverChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(assumedValue, value), assumedValue);
                } while (handler != assumedValue);
            }
            remove
            {
                IFWPropertyChangedEventHandler<bool> handler = m_IsDraggingOverChanged;
                IFWPropertyChangedEventHandler<bool> assumedValue;
                do
                {
                    assumedValue = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref m_IsDraggingOverChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(assumedValue, value), assumedValue);
                } while (handler != assumedValue);
            }
        }

        protected void RaiseIsDraggingOverChanged(bool refOldValue, bool refNewValue)
        {
            if (m_IsDraggingOverChanged != null)
            {
                m_IsDraggingOverChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleIsDraggingOverChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual bool ValidateIsDraggingOverChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        #endregion

        #region IsExpanded

        private IFWPropertyChangedEventHandler<bool> m_IsExpandedChanged;
        /// <summary>
        /// Nodes start collapsed.
        /// </summary>
        protected bool m_refIsExpanded = false;


        [IFWViewModelInterfaceProperty, Browsable(true), IFWShowHeader(true), IFWEditable(true)]
        public virtual bool IsExpanded
        {
            get { return m_refIsExpanded; }
            set
            {
                bool refOldValue = m_refIsExpanded;

                // An override returning false here would keep a node from expanding or collapsing,
                // with no notification at all.
                if (this.ValidateIsExpandedChange(refOldValue, value))
                {
                    m_refIsExpanded = value;

                    // also raise PropertyChangedEvent
                    this.HandleIsExpandedChanged(refOldValue, m_refIsExpanded);
                    NotifyPropertyChanged("IsExpanded");

                    RaiseIsExpandedChanged(refOldValue, m_refIsExpanded);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsExpandedChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> handler = m_IsExpandedChanged;
                IFWPropertyChangedEventHandler<bool> assumedValue;
                do
                {
                    assumedValue = handler;
                    // Combines handlers into this flag's own delegate field, independent of the
                    // other five flags.
                    handler = System.Threading.Interlocked.CompareExchange(ref m_IsExpandedChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(assumedValue, value), assumedValue);
                } while (handler != assumedValue);
            }
            remove
            {
                IFWPropertyChangedEventHandler<bool> handler = m_IsExpandedChanged;
                IFWPropertyChangedEventHandler<bool> assumedValue;
                do
                {
                    assumedValue = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref m_IsExpandedChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(assumedValue, value), assumedValue);
                } while (handler != assumedValue);
            }
        }

        protected void RaiseIsExpandedChanged(bool refOldValue, bool refNewValue)
        {
            if (m_IsExpandedChanged != null)
            {
                m_IsExpandedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleIsExpandedChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual bool ValidateIsExpandedChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        #endregion

        #region IsDraggingOnTop

        private IFWPropertyChangedEventHandler<bool> m_IsDraggingOnTopChanged;
        /// <summary>
        /// Starts as false and is tracked separately from the drag-over and drag-on-bottom flags;
        /// nothing in this class keeps those flags mutually exclusive.
        /// </summary>
        protected bool m_refIsDraggingOnTop = false;

        [IFWViewModelInterfaceProperty, Browsable(true), IFWShowHeader(true), IFWEditable(true)]
        public virtual bool IsDraggingOnTop
        {
            get { return m_refIsDraggingOnTop; }
            set
            {
                bool refOldValue = m_refIsDraggingOnTop;

                // The default gate only compares the old and new values. Any coordination with
                // IsDraggingOnBottom would have to live in an override.
                if (this.ValidateIsDraggingOnTopChange(refOldValue, value))
                {
                    m_refIsDraggingOnTop = value;

                    // also raise PropertyChangedEvent
                    this.HandleIsDraggingOnTopChanged(refOldValue, m_refIsDraggingOnTop);
                    NotifyPropertyChanged("IsDraggingOnTop");

                    RaiseIsDraggingOnTopChanged(refOldValue, m_refIsDraggingOnTop);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsDraggingOnTopChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> handler = m_IsDraggingOnTopChanged;
                IFWPropertyChangedEventHandler<bool> assumedValue;
                do
                {
                    assumedValue = handler;
                    // Identical compare-exchange loop; the retry condition is reference inequality
                    // between the returned list and the snapshot.
                    handler = System.Threading.Interlocked.CompareExchange(ref m_IsDraggingOnTopChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(assumedValue, value), assumedValue);
                } while (handler != assumedValue);
            }
            remove
            {
                IFWPropertyChangedEventHandler<bool> handler = m_IsDraggingOnTopChanged;
                IFWPropertyChangedEventHandler<bool> assumedValue;
                do
                {
                    assumedValue = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref m_IsDraggingOnTopChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(assumedValue, value), assumedValue);
                } while (handler != assumedValue);
            }
        }

        protected void RaiseIsDraggingOnTopChanged(bool refOldValue, bool refNewValue)
        {
            if (m_IsDraggingOnTopChanged != null)
            {
                // Handlers run synchronously on the thread that performed the set.
                m_IsDraggingOnTopChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleIsDraggingOnTopChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual bool ValidateIsDraggingOnTopChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        #endregion

        #region IsDraggingOnBottom

        private IFWPropertyChangedEventHandler<bool> m_IsDraggingOnBottomChanged;
        /// <summary>
        /// Starts as false, like the other drag flags.
        /// </summary>
        protected bool m_refIsDraggingOnBottom = false;


        [IFWViewModelInterfaceProperty, Browsable(true), IFWShowHeader(true), IFWEditable(true)]
        public virtual bool IsDraggingOnBottom
        {
            get { return m_refIsDraggingOnBottom; }
            set
            {
                bool refOldValue = m_refIsDraggingOnBottom;

                // Same old-versus-new equality gate as the other flags.
                if (this.ValidateIsDraggingOnBottomChange(refOldValue, value))
                {
                    m_refIsDraggingOnBottom = value;

                    // also raise PropertyChangedEvent
                    this.HandleIsDraggingOnBottomChanged(refOldValue, m_refIsDraggingOnBottom);
                    NotifyPropertyChanged("IsDraggingOnBottom");

                    RaiseIsDraggingOnBottomChanged(refOldValue, m_refIsDraggingOnBottom);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsDraggingOnBottomChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> handler = m_IsDraggingOnBottomChanged;
                IFWPropertyChangedEventHandler<bool> assumedValue;
                do
                {
                    assumedValue = handler;
                    // Combine with a null snapshot yields just the new handler, so the first
                    // subscription needs no special case.
                    handler = System.Threading.Interlocked.CompareExchange(ref m_IsDraggingOnBottomChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(assumedValue, value), assumedValue);
                } while (handler != assumedValue);
            }
            remove
            {
                IFWPropertyChangedEventHandler<bool> handler = m_IsDraggingOnBottomChanged;
                IFWPropertyChangedEventHandler<bool> assumedValue;
                do
                {
                    assumedValue = handler;
                    // Removing from a null list yields null again, so unsubscribing when nothing
                    // is subscribed changes nothing.
                    handler = System.Threading.Interlocked.CompareExchange(ref m_IsDraggingOnBottomChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(assumedValue, value), assumedValue);
                } while (handler != assumedValue);
            }
        }

        protected void RaiseIsDraggingOnBottomChanged(bool refOldValue, bool refNewValue)
        {
            if (m_IsDraggingOnBottomChanged != null)
            {
                // Fires once per accepted change.
                m_IsDraggingOnBottomChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleIsDraggingOnBottomChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Last of the six identical gates. Overriding one leaves the others unchanged.
        /// </summary>
        protected virtual bool ValidateIsDraggingOnBottomChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        #endregion

        #region SpaceAdded

        /// <summary>
        /// One static descriptor shared by every node instance. Handlers are keyed by this object
        /// in the inherited tree-event store, not by a delegate field on this class.
        /// </summary>
        public static IFWTreeEvent SpaceAddedTreeEvent =
            new IFWTreeEvent("SpaceAdded", IFWRoutingMode.Cascading);

        /// <summary>
        /// Handlers receive args typed with the added SpaceNodeVM.
        /// </summary>
        public event IFWTreeEventHandler<IFWTreeEventArgs<SpaceNodeVM>> SpaceAdded
        {
            add
            {
                // Stores the subscription in the inherited tree-event machinery, which also
                // decides how a raised event travels between nodes according to the Cascading
                // mode.
                AddTreeEventHandler(SpaceAddedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(SpaceAddedTreeEvent, value);
            }
        }

        /// <summary>
        /// Protected, so only this node or a subclass can announce that a space was added.
        /// </summary>
        protected void RaiseSpaceAdded(SpaceNodeVM space)
        {
            // Builds args naming the shared descriptor, this node as source and the new space as
            // payload, then leaves delivery to the inherited RaiseEvent.
            RaiseEvent(new IFWTreeEventArgs<SpaceNodeVM>(SpaceAddedTreeEvent, this, space));
        }
        #endregion
    }
}
