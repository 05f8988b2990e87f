/*
 * Turns a linked ReferenceContext hierarchy into a flat, ordered collection of node view-models.
 * The base class holds the services locator and the observable node collection, maps each context
 * to a node type in CreateReferenceNode, and disposes all nodes in Dispose. The upward variant
 * walks from a context through its parents, prepending nodes so the topmost ancestor ends up
 * first; the downward variant walks from a context through the first child at each level,
 * appending nodes. Both set ParentNode so that each node points to the node just before it in the
 * collection. The base constructor assigns the locator before either derived builder runs, so
 * every node is created with it.
 */
using System;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Referencing.ReferenceNodes;
using SellaNex.Presentation.Model.Model.ReferenceContext;

namespace SellaNex.Composer.Common.Referencing
{
    public partial class DesignReferencesChainVM : IFWViewModel
    {
        protected IIFWServicesLocator m_refServicesLocator;
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set
            {
                IIFWServicesLocator refOldValue = m_refServicesLocator;

                if (ServicesLocator != value)
                {
                    m_refServicesLocator = value;
                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    this.NotifyPropertyChanged("ServicesLocator");
                    this.RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (ServicesLocatorChanged != null)
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Starts as an empty collection, so the builders can call FirstOrDefault or LastOrDefault
        /// and insert without a null check on first use.
        /// </summary>
        protected IFWObservableCollection<IDesignReferenceNode> m_refContextNodes = new IFWObservableCollection<IDesignReferenceNode>();
        public IFWObservableCollection<IDesignReferenceNode> ContextNodes
        {
            get { return m_refContextNodes; }
            set
            {
                IFWObservableCollection<IDesignReferenceNode> refOldValue = m_refContextNodes;

                // Replacing the collection only swaps the reference; nodes in the old collection
                // are not disposed here, and Dispose reaches only the nodes in whichever
                // collection is current.
                if (ContextNodes != value)
                {
                    m_refContextNodes = value;
                    HandleContextNodesChanged(refOldValue, m_refContextNodes);
                    this.NotifyPropertyChanged("ContextNodes");
                    this.RaiseContextNodesChanged(refOldValue, m_refContextNodes);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IDesignReferenceNode>> ContextNodesChanged;

        protected void RaiseContextNodesChanged(IFWObservableCollection<IDesignReferenceNode> refOldValue, IFWObservableCollection<IDesignReferenceNode> refNewValue)
        {
            if (ContextNodesChanged != null)
                ContextNodesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IDesignReferenceNode>>(refOldValue, refNewValue));
        }

        public DesignReferencesChainVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }

        /// <summary>
        /// The base hook does nothing, so this class does not hand a new locator to nodes already
        /// built, which keep the one they were created with.
        /// </summary>
        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {            
        }

        /// <summary>
        /// Creates the node view-model matching the kind of the context; derived contexts are
        /// tested before their base, and any other context gets the generic node.
        /// </summary>
        protected IDesignReferenceNode CreateReferenceNode(ReferenceContext refReferenceContext)
        {
            // Branches are tried top to bottom and the first matching is-test wins, so a new
            // context type must go above any branch for a type it derives from, or it gets that
            // type's node.
            if (refReferenceContext is NavigateTargetReferenceContext)
                return new DesignNavigateTargetReferenceNodeVM(ServicesLocator, (NavigateTargetReferenceContext)refReferenceContext);
            if (refReferenceContext is ActionArgumentReferenceContext)
                return new DesignActionArgumentReferenceNodeVM(ServicesLocator, (ActionArgumentReferenceContext)refReferenceContext);
            if (refReferenceContext is ActionTargetReferenceContext)
                return new DesignActionTargetReferenceNodeVM(ServicesLocator, (ActionTargetReferenceContext)refReferenceContext);
            if (refReferenceContext is TriggerConditionArgumentReferenceContext)
                return new DesignTriggerConditionArgumentReferenceNodeVM(ServicesLocator, (TriggerConditionArgumentReferenceContext)refReferenceContext);
            if (refReferenceContext is TriggerArgumentReferenceContext)
                return new DesignTriggerArgumentReferenceNodeVM(ServicesLocator, (TriggerArgumentReferenceContext)refReferenceContext);
            if (refReferenceContext is TriggerPropertyReferenceContext)
                return new DesignTriggerPropertyReferenceNodeVM(ServicesLocator, (TriggerPropertyReferenceContext)refReferenceContext);
            if (refReferenceContext is CMSResourceReferenceContext)
                return new DesignCmsResourceReferenceNodeVM(ServicesLocator, (CMSResourceReferenceContext)refReferenceContext);
            if (refReferenceContext is CompositePropertyReferenceContext)
                return new DesignCompositePropertyReferenceNodeVM(ServicesLocator, (CompositePropertyReferenceContext)refReferenceContext);
            if (refReferenceContext is CompositeReferenceContext)
                return new DesignCompositeReferenceNodeVM(ServicesLocator, (CompositeReferenceContext)refReferenceContext);
            if (refReferenceContext is ContextPropertyReferenceContext)
                return new DesignContextPropertyReferenceNodeVM(ServicesLocator, (ContextPropertyReferenceContext)refReferenceContext);
            if (refReferenceContext is ConverterReferenceContext)
                return new DesignConverterReferenceNodeVM(ServicesLocator, (ConverterReferenceContext)refReferenceContext);
            if (refReferenceContext is DataSourceReferenceContext)
                return new DesignDataSourceReferenceNodeVM(ServicesLocator, (DataSourceReferenceContext)refReferenceContext);
            if (refReferenceContext is TemplatePropertyReferenceContext)
                return new DesignTemplatePropertyReferenceNodeVM(ServicesLocator, (TemplatePropertyReferenceContext)refReferenceContext);
            // Fallback node typed on ReferenceContext itself, so any context, including a kind not
            // listed above, still yields a node.
            return new DesignReferenceNodeVM<ReferenceContext>(ServicesLocator, refReferenceContext);
        }

        protected virtual void HandleContextNodesChanged(IFWObservableCollection<IDesignReferenceNode> refOldValue, IFWObservableCollection<IDesignReferenceNode> refNewValue)
        {
        }

        public override void Dispose()
        {
            // Every node is disposed before the collection is cleared, and both happen before
            // base.Dispose.
            foreach (IDesignReferenceNode refNode in this.ContextNodes)
            {
                refNode.Dispose();
            }
            this.ContextNodes.Clear();

            base.Dispose();
        }
    }

    public class DesignUpwardReferencesChainVM : DesignReferencesChainVM
    {
        public DesignUpwardReferencesChainVM(IIFWServicesLocator refServicesLocator, ReferenceContext refReferenceContext)
            : base(refServicesLocator)
        {
            this.BuildUpwardDesignNodes(refReferenceContext);
        }

        /// <summary>
        /// Recurses once per ancestor, so the call depth equals the number of contexts from the
        /// starting one up to the root.
        /// </summary>
        private void BuildUpwardDesignNodes(ReferenceContext refReferenceContext)
        {
            IDesignReferenceNode refNode = this.CreateReferenceNode(refReferenceContext);
            // Read before the insert: the current head is the node built in the previous call, for
            // the child context, and it becomes this node's child.
            IDesignReferenceNode refFirstDesignReferenceNode = ContextNodes.FirstOrDefault();

            // Prepending at index 0 reverses the walk order: starting at C with parent B with
            // parent A gives [C], then [B, C] with C.ParentNode = B, then [A, B, C] with
            // B.ParentNode = A.
            ContextNodes.Insert(0, refNode);
            if (refFirstDesignReferenceNode != null)
            {
                refFirstDesignReferenceNode.ParentNode = refNode;
            }

            // Recursion stops at a context with no ParentContext; its node stays at index 0, and
            // this method does not set a ParentNode on it.
            if (refReferenceContext.ParentContext != null)
            {
                this.BuildUpwardDesignNodes(refReferenceContext.ParentContext);
            }
        }
    }

    public class DesignDownwardReferencesChainVM : DesignReferencesChainVM
    {
        public DesignDownwardReferencesChainVM(IIFWServicesLocator refServicesLocator, ReferenceContext refReferenceContext)
            : base(refServicesLocator)
        {
            this.BuildDownwardDesignNodes(refReferenceContext);
        }

        private void BuildDownwardDesignNodes(ReferenceContext refReferenceContext)
        {
            IDesignReferenceNode refNode = this.CreateReferenceNode(refReferenceContext);
            // Read before the add: the current tail is the node of the previous, parent-side
            // context and becomes this node's parent.
            IDesignReferenceNode refLastDesignReferenceNode = ContextNodes.LastOrDefault();

            ContextNodes.Add(refNode);
            if (refLastDesignReferenceNode != null)
            {
                refNode.ParentNode = refLastDesignReferenceNode;
            }

            // Only the first child is followed: for A with children [B, X] and B with the single
            // child C, the collection becomes [A, B, C] and X gets no node. Recursion ends at a
            // context with no children.
            if (refReferenceContext.ChildrenContexts.Count() != 0)
            {
                this.BuildDownwardDesignNodes(refReferenceContext.ChildrenContexts.First());
            }
        }

        /// <summary>
        /// Adds nothing to the base teardown, which disposes and clears the nodes.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
