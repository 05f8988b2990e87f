/*
 * Keeps a tree of reference contexts in which each node knows its parent, its children and the
 * shared root of its tree. Registering or unregistering a child rewires the parent and top links,
 * and a change of the top link is pushed down through every descendant before this node's own
 * notifications fire. Each link change raises a property-changed notification and a typed event
 * with the old and new value, and each register or unregister also raises ReferencesChainModified
 * on the current top context.
 */
using System;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
    public class ReferenceContext : IFWViewModel
    {
        /// <summary>
        /// Set through ParentContext, which only notifies; it does not touch the children
        /// collection or the top link, so RegisterChildContext and UnregisterChildContext keep them
        /// in step.
        /// </summary>
        protected ReferenceContext m_refParentContext;

        public virtual ReferenceContext ParentContext
        {
            get
            {
                return m_refParentContext;
            }
            set
            {
                // The old value is captured before the check so the event can report it; assigning
                // the same reference does nothing and raises nothing.
                ReferenceContext refOldParentContext = m_refParentContext;

                if (m_refParentContext != value)
                {
                    m_refParentContext = value;

                    NotifyPropertyChanged("ParentContext");

                    RaiseParentContextChanged(refOldParentContext, m_refParentContext);
                }
            }
        }

        /// <summary>
        /// Occurs when [parent context changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<ReferenceContext> ParentContextChanged;

        /// <summary>
        /// Raises the <see cref="ParentContextChanged" /> event
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseParentContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            if (ParentContextChanged != null)
            {
                ParentContextChanged(this, new IFWPropertyChangedEventArgs<ReferenceContext>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Root of the tree this context belongs to; a context with no parent is its own top, as
        /// set in the constructor and in UnregisterChildContext.
        /// </summary>
        protected ReferenceContext m_refTopContext;

        public virtual ReferenceContext TopContext
        {
            get
            {
                return m_refTopContext;
            }
            set
            {
                ReferenceContext refOldTopContext = m_refTopContext;

                if (m_refTopContext != value)
                {
                    m_refTopContext = value;

                    // Children are updated before this node notifies, so when TopContextChanged
                    // fires here every descendant already carries the new top.
                    HandleTopContextChanged(refOldTopContext, m_refTopContext);

                    NotifyPropertyChanged("TopContext");

                    RaiseTopContextChanged(refOldTopContext, m_refTopContext);
                }
            }
        }

        /// <summary>
        /// Occurs when [top context changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<ReferenceContext> TopContextChanged;

        /// <summary>
        /// Raises the <see cref="TopContextChanged" /> event
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseTopContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            if (TopContextChanged != null)
            {
                TopContextChanged(this, new IFWPropertyChangedEventArgs<ReferenceContext>(refOldValue, refNewValue));
            }
        }

        protected ReferenceContext m_refBottomRelativeChainContext;

        public virtual ReferenceContext BottomRelativeChainContext
        {
            get
            {
                return m_refBottomRelativeChainContext;
            }
            set
            {
                ReferenceContext refOldBottomRelativeChainContext = m_refBottomRelativeChainContext;

                if (m_refBottomRelativeChainContext != value)
                {
                    m_refBottomRelativeChainContext = value;

                    // The handler does nothing in this class; unlike the top link, this value is
                    // not pushed to children.
                    HandleBottomRelativeChainContextChanged(refOldBottomRelativeChainContext, m_refBottomRelativeChainContext);

                    NotifyPropertyChanged("BottomRelativeChainContext");

                    RaiseBottomRelativeChainContextChanged(refOldBottomRelativeChainContext, m_refBottomRelativeChainContext);
                }
            }
        }

        /// <summary>
        /// Occurs when [bottom context changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<ReferenceContext> BottomRelativeChainContextChanged;

        /// <summary>
        /// Raises the <see cref="BottomRelativeChainContextChanged" /> event
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseBottomRelativeChainContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            if (BottomRelativeChainContextChanged != null)
            {
                BottomRelativeChainContextChanged(this, new IFWPropertyChangedEventArgs<ReferenceContext>(refOldValue, refNewValue));
            }
        }

        protected IFWObservableCollection<ReferenceContext> m_refChildrenContexts;

        public virtual IFWObservableCollection<ReferenceContext> ChildrenContexts
        {
            get
            {
                return m_refChildrenContexts;
            }
            set
            {
                IFWObservableCollection<ReferenceContext> refOldChildrenContexts = m_refChildrenContexts;

                // Replacing the whole collection only notifies; the parent and top links of the
                // new children are not updated.
                if (m_refChildrenContexts != value)
                {
                    m_refChildrenContexts = value;

                    NotifyPropertyChanged("ChildrenContexts");

                    RaiseChildrenContextsChanged(refOldChildrenContexts, m_refChildrenContexts);
                }
            }
        }

        /// <summary>
        /// Occurs when [children contexts changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ReferenceContext>> ChildrenContextsChanged;

        /// <summary>
        /// Raises the <see cref="ChildrenContextsChanged" /> event
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseChildrenContextsChanged(IFWObservableCollection<ReferenceContext> refOldValue, IFWObservableCollection<ReferenceContext> refNewValue)
        {
            if (ChildrenContextsChanged != null)
            {
                ChildrenContextsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ReferenceContext>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// RegisterChildContext and UnregisterChildContext raise this on the context's top, so
        /// subscribers on a root hear about structural edits from any depth.
        /// </summary>
        public event EventHandler ReferencesChainModified;

        public void RaiseReferencesChainModified()
        {
            if (ReferencesChainModified != null)
            {
                ReferencesChainModified(this, new EventArgs());
            }
        }

        public ReferenceContext()
        {
            // The field already starts as null, so this assignment changes nothing and raises no
            // event.
            ParentContext = null;
            // ChildrenContexts is still null here, so HandleTopContextChanged skips propagation
            // through its null check; the top goes from null to this, so the setter does run.
            TopContext = this;
            BottomRelativeChainContext = this;
            ChildrenContexts = new IFWObservableCollection<ReferenceContext>();
        }
        
        protected void HandleTopContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            if (ChildrenContexts != null)
            {
                foreach (ReferenceContext tmpCh in ChildrenContexts)
                {
                    // Example: for root R with child A that has child B, registering A under R
                    // sets A's top to R, and A's handler then sets B's top to R; a child whose top
                    // already equals the value stops the recursion.
                    tmpCh.TopContext = TopContext;
                }
            }
        }

        protected void HandleBottomRelativeChainContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            //Not handled here
        }

        /// <summary>
        /// The child is added to the collection, gets this as parent and inherits this node's top,
        /// which spreads to its own descendants through the top setter.
        /// </summary>
        public void RegisterChildContext(ReferenceContext refChildContext)
        {
            ChildrenContexts.Add(refChildContext);
            refChildContext.ParentContext = this;
            refChildContext.TopContext = TopContext;

            // TopContext is this node's root, so the notification reaches whoever listens on the
            // shared root.
            if(TopContext != null) TopContext.RaiseReferencesChainModified();
        }

        public void UnregisterChildContext(ReferenceContext refChildContext)
        {
            ChildrenContexts.Remove(refChildContext);
            refChildContext.ParentContext = null;
            // Making the child its own top pushes it down to the child's descendants, so they stop
            // pointing to this tree's root.
            refChildContext.TopContext = refChildContext;

            // Only this tree's root is notified; the detached child's new tree gets no event.
            if (TopContext != null) TopContext.RaiseReferencesChainModified();
        }
        
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
