/*
 * Models one node in a tree of design reference nodes that wraps a typed reference context. Each
 * of its four properties follows the same pattern: when the value differs, the setter calls an
 * overridable hook, sends a property notification and raises a typed event with the old and new
 * values. The ParentNode hook keeps the parent side in step by removing this node from the old
 * parent's ChildrenNodes and adding it to the new one's. The other three hooks are empty here so
 * subclasses can react to changes. Dispose clears parent, context and locator, so the node leaves
 * its parent's children.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    public class DesignReferenceNodeVM<T> : IFWViewModel, IDesignReferenceNode where T : ReferenceContext
    {
        #region ServicesLocatorChanged

        protected IIFWServicesLocator m_refServicesLocator;

        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }

            set
            {
                IIFWServicesLocator refOldValue = m_refServicesLocator;

                // The getter returns the field, so this compares the stored value. An equal
                // assignment raises no hook, notification or event.
                if (ServicesLocator != value)
                {
                    m_refServicesLocator = value;
                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    NotifyPropertyChanged("ServicesLocator");
                    RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (ServicesLocatorChanged != null)
            {
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
            }
        }

        #endregion ServicesLocatorChanged

        #region ReferenceContextChanged

        /// <summary>
        /// T is constrained to ReferenceContext, so this holds a typed context that
        /// GetReferenceContext can still return as the base type.
        /// </summary>
        protected T m_refReferenceContext = null;

        public T ReferenceContext
        {
            get
            {
                return m_refReferenceContext;
            }

            set
            {
                T refOldValue = m_refReferenceContext;

                if (m_refReferenceContext != value)
                {
                    m_refReferenceContext = value;
                    HandleReferenceContextChanged(refOldValue, m_refReferenceContext);
                    NotifyPropertyChanged("ReferenceContext");
                    RaiseReferenceContextChanged(refOldValue, m_refReferenceContext);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<T> ReferenceContextChanged;

        protected void RaiseReferenceContextChanged(T refOldValue, T refNewValue)
        {
            if (ReferenceContextChanged != null)
            {
                ReferenceContextChanged(this, new IFWPropertyChangedEventArgs<T>(refOldValue, refNewValue));
            }
        }

        #endregion ReferenceContextChanged

        #region ParentNodeChanged

        protected IDesignReferenceNode m_refParentNode;

        public IDesignReferenceNode ParentNode
        {
            get
            {
                return m_refParentNode;
            }

            set
            {
                IDesignReferenceNode refOldValue = m_refParentNode;

                // Reassigning the current parent stops here, so the node is never added twice to
                // the same parent's ChildrenNodes.
                if (ParentNode != value)
                {
                    m_refParentNode = value;
                    HandleParentNodeChanged(refOldValue, m_refParentNode);
                    NotifyPropertyChanged("ParentNode");
                    RaiseParentNodeChanged(refOldValue, m_refParentNode);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IDesignReferenceNode> ParentNodeChanged;

        protected void RaiseParentNodeChanged(IDesignReferenceNode refOldValue, IDesignReferenceNode refNewValue)
        {
            if (ParentNodeChanged != null)
            {
                ParentNodeChanged(this, new IFWPropertyChangedEventArgs<IDesignReferenceNode>(refOldValue, refNewValue));
            }
        }

        #endregion ParentNodeChanged

        #region ChildrenNodesChanged

        /// <summary>
        /// Every node starts with an empty collection rather than null, so HandleParentNodeChanged
        /// can call Add and Remove on a parent's ChildrenNodes at once.
        /// </summary>
        protected IFWObservableCollection<IDesignReferenceNode> m_refChildrenNodes = new IFWObservableCollection<IDesignReferenceNode>();

        public IFWObservableCollection<IDesignReferenceNode> ChildrenNodes
        {
            get
            {
                return m_refChildrenNodes;
            }

            set
            {
                var refOldValue = m_refChildrenNodes;

                if (ChildrenNodes != value)
                {
                    // Replacing the collection does not change the ParentNode of any child in
                    // either the old or the new collection.
                    m_refChildrenNodes = value;
                    HandleChildrenNodesChanged(refOldValue, m_refChildrenNodes);
                    NotifyPropertyChanged("ChildrenNodes");
                    RaiseChildrenNodesChanged(refOldValue, m_refChildrenNodes);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IDesignReferenceNode>> ChildrenNodesChanged;

        protected void RaiseChildrenNodesChanged(IFWObservableCollection<IDesignReferenceNode> refOldValue, IFWObservableCollection<IDesignReferenceNode> refNewValue)
        {
            if (ChildrenNodesChanged != null)
            {
                ChildrenNodesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IDesignReferenceNode>>(refOldValue, refNewValue));
            }
        }

        #endregion ChildrenNodesChanged




        public DesignReferenceNodeVM(IIFWServicesLocator refServicesLocator, T refReferenceContext)
        {
            // The locator is set before the context so that an override of
            // HandleReferenceContextChanged can already use ServicesLocator.
            ServicesLocator = refServicesLocator;
            ReferenceContext = refReferenceContext;
        }

        #region HandlingMethods

        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
        }

        protected virtual void HandleReferenceContextChanged(T refOldValue, T refNewValue)
        {
        }

        protected virtual void HandleParentNodeChanged(IDesignReferenceNode refOldValue, IDesignReferenceNode refNewValue)
        {
            if (refOldValue != null)
            {
                // Example: moving a node from parent P1 to P2 first removes it from
                // P1.ChildrenNodes here, then adds it to P2.ChildrenNodes below, and only then
                // raises ParentNodeChanged with (P1, P2).
                refOldValue.ChildrenNodes.Remove(this);
            }

            if (refNewValue != null)
            {
                // This link runs one way only: adding a node straight to some ChildrenNodes
                // collection does not set that node's ParentNode.
                refNewValue.ChildrenNodes.Add(this);
            }
        }

        protected virtual void HandleChildrenNodesChanged(IFWObservableCollection<IDesignReferenceNode> refOldValue, IFWObservableCollection<IDesignReferenceNode> refNewValue)
        {
        }

        #endregion HandlingMethods

        /// <summary>
        /// Get the encapsulated ReferenceContext.
        /// </summary>
        /// <returns>An instance of ReferenceContext.</returns>
        public ReferenceContext GetReferenceContext()
        {
            // Returns the typed context as the base ReferenceContext type, so callers that do not
            // know T can read it.
            return ReferenceContext;
        }
        
        public override void Dispose()
        {
            base.Dispose();
            // Setting ParentNode to null runs HandleParentNodeChanged, which removes this node
            // from its parent's children after base.Dispose has run.
            ParentNode = null;
            // The remaining setters run their hooks and raise their change events as each value
            // goes to null.
            ReferenceContext = null;
            ServicesLocator = null;
        }
    }
}
