/*
 * Serves as the base for reference summaries and holds the factory that builds them from a
 * ReferenceContext. BuildReferenceSummary turns the context into an upward or downward chain of
 * reference nodes and picks a summary subclass by the type of the chain's first node. It returns
 * that summary only if the subclass's IsReferenceChainValid accepts the chain. A summary disposes
 * the chain passed to its constructor in Dispose, and when no summary is built the factory
 * disposes the chain itself. IsValidForReferenceSummaryCreation is a separate check on the
 * context's top context.
 */
using System;
using System.Linq;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Composer.Common.Referencing.ReferenceNodes;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    public class DesignReferenceSummaryVM : DesignSummaryVM
    {
        #region Private fields

        /// <summary>
        /// Subclasses read their nodes from this chain in their constructors. It is set to null on
        /// Dispose.
        /// </summary>
        protected DesignReferencesChainVM m_refReferencesChain;

        #endregion

        #region Constructor & Destructor

        public DesignReferenceSummaryVM(IIFWServicesLocator refServicesLocator, DesignReferencesChainVM refReferencesChain)
            : base(refServicesLocator)
        {
            m_refReferencesChain = refReferencesChain;
        }

        /// <summary>
        /// Dispose managed objects / unregister event handlers
        /// </summary>
        public override void Dispose()
        {
            // The summary owns its chain, so it is disposed here. After a successful build,
            // BuildReferenceSummary hands the chain over and does not dispose it itself.
            m_refReferencesChain.Dispose();
            m_refReferencesChain = null;

            // Base call should be done during implementation !
            base.Dispose();
        }

        #endregion

        #region Public Static Functions

        /// <summary>
        /// Works from refReferenceContext.TopContext, not from the context passed in. Returns true
        /// when the top context is one of nine context types and has at least one child, and a
        /// first child that is a ConverterReferenceContext must itself have children. A
        /// DataSourceReferenceContext whose only child is a converter with no children gives false.
        /// Give that converter one child and the result is true. A null argument, a null
        /// TopContext, a top context with no children or one of any other type gives false.
        /// </summary>
        public static bool IsValidForReferenceSummaryCreation(ReferenceContext refReferenceContext)
        {
            if (refReferenceContext != null && refReferenceContext.TopContext != null)
            {
                ReferenceContext refTopReferenceContext = refReferenceContext.TopContext;
                // Computed once and reused by every branch of the condition below.
                bool bHasChildren = refTopReferenceContext.ChildrenContexts.Count() > 0;

                // All nine branches apply the same child test and differ only in the type check.
                // Supporting another context type means adding one more branch of this form.
                if ((refTopReferenceContext is CompositePropertyReferenceContext &&
                        (bHasChildren && (!(refTopReferenceContext.ChildrenContexts.First() is ConverterReferenceContext) || ((ConverterReferenceContext)refTopReferenceContext.ChildrenContexts.First()).ChildrenContexts.Count() > 0))) ||
                     (refTopReferenceContext is DataSourceReferenceContext &&
                        (bHasChildren && (!(refTopReferenceContext.ChildrenContexts.First() is ConverterReferenceContext) || ((ConverterReferenceContext)refTopReferenceContext.ChildrenContexts.First()).ChildrenContexts.Count() > 0))) ||
                     (refTopReferenceContext is ActionTargetReferenceContext &&
                        (bHasChildren && (!(refTopReferenceContext.ChildrenContexts.First() is ConverterReferenceContext) || ((ConverterReferenceContext)refTopReferenceContext.ChildrenContexts.First()).ChildrenContexts.Count() > 0))) ||
                     (refTopReferenceContext is InvokeServiceActionArgumentReferenceContext &&
                        (bHasChildren && (!(refTopReferenceContext.ChildrenContexts.First() is ConverterReferenceContext) || ((ConverterReferenceContext)refTopReferenceContext.ChildrenContexts.First()).ChildrenContexts.Count() > 0))) ||
                     (refTopReferenceContext is ActionDelayReferenceContext &&
                        (bHasChildren && (!(refTopReferenceContext.ChildrenContexts.First() is ConverterReferenceContext) || ((ConverterReferenceContext)refTopReferenceContext.ChildrenContexts.First()).ChildrenContexts.Count() > 0))) ||
                     (refTopReferenceContext is NavigateTargetReferenceContext &&
                        (bHasChildren && (!(refTopReferenceContext.ChildrenContexts.First() is ConverterReferenceContext) || ((ConverterReferenceContext)refTopReferenceContext.ChildrenContexts.First()).ChildrenContexts.Count() > 0))) ||
                     (refTopReferenceContext is TemplatePropertyReferenceContext &&
                        (bHasChildren && (!(refTopReferenceContext.ChildrenContexts.First() is ConverterReferenceContext) || ((ConverterReferenceContext)refTopReferenceContext.ChildrenContexts.First()).ChildrenContexts.Count() > 0))) ||
                     (refTopReferenceContext is TriggerConditionArgumentReferenceContext &&
                        (bHasChildren && (!(refTopReferenceContext.ChildrenContexts.First() is ConverterReferenceContext) || ((ConverterReferenceContext)refTopReferenceContext.ChildrenContexts.First()).ChildrenContexts.Count() > 0))) ||
                     (refTopReferenceContext is TriggerDurationArgumentReferenceContext &&
                        (bHasChildren && (!(refTopReferenceContext.ChildrenContexts.First() is ConverterReferenceContext) || ((ConverterReferenceContext)refTopReferenceContext.ChildrenContexts.First()).ChildrenContexts.Count() > 0)))
                     )
                    return true;
            }

            return false;
        }

        /// <summary>
        /// When bUpward is true the chain is a DesignUpwardReferencesChainVM; otherwise, including
        /// the default, it is a DesignDownwardReferencesChainVM. Returns null when the chain is
        /// empty, when its first node matches none of the seven node types, or when the matching
        /// summary's IsReferenceChainValid rejects the chain.
        /// </summary>
        public static DesignReferenceSummaryVM BuildReferenceSummary(IIFWServicesLocator refServicesLocator, ReferenceContext refReferenceContext, bool bUpward = false)
        {
            DesignReferencesChainVM refReferencesChain = null;
            if (bUpward)
                refReferencesChain = new DesignUpwardReferencesChainVM(refServicesLocator, refReferenceContext);
            else
                refReferencesChain = new DesignDownwardReferencesChainVM(refServicesLocator, refReferenceContext);

            // Only the first node selects the summary type. The subclass validators then check the
            // rest of the chain, for example requiring exactly two nodes for data source and
            // action target summaries.
            if (refReferencesChain.ContextNodes.Count() > 0)
            {
                IDesignReferenceNode refReferenceNode = refReferencesChain.ContextNodes.First();
                // The branches are tested in order, and is also matches derived types. A node type
                // that derives from a type listed earlier is therefore handled by that earlier
                // branch.
                if (refReferenceNode is DesignCompositePropertyReferenceNodeVM)
                {
                    if (DesignCompositePropertyReferenceSummaryVM.IsReferenceChainValid(refReferencesChain))
                        return new DesignCompositePropertyReferenceSummaryVM(refServicesLocator, refReferencesChain);
                }
                else if (refReferenceNode is DesignDataSourceReferenceNodeVM)
                {
                    if (DesignDataSourceReferenceSummaryVM.IsReferenceChainValid(refReferencesChain))
                        return new DesignDataSourceReferenceSummaryVM(refServicesLocator, refReferencesChain);
                }
                else if (refReferenceNode is DesignActionTargetReferenceNodeVM)
                {
                    if (DesignActionTargetReferenceSummaryVM.IsReferenceChainValid(refReferencesChain))
                        return new DesignActionTargetReferenceSummaryVM(refServicesLocator, refReferencesChain);
                }
                else if (refReferenceNode is DesignActionArgumentReferenceNodeVM)
                {
                    if (DesignActionArgumentReferenceSummaryVM.IsReferenceChainValid(refReferencesChain))
                        return new DesignActionArgumentReferenceSummaryVM(refServicesLocator, refReferencesChain);
                }
                else if (refReferenceNode is DesignNavigateTargetReferenceNodeVM)
                {
                    if (DesignNavigateTargetReferenceSummaryVM.IsReferenceChainValid(refReferencesChain))
                        return new DesignNavigateTargetReferenceSummaryVM(refServicesLocator, refReferencesChain);
                }
                else if (refReferenceNode is DesignTriggerConditionArgumentReferenceNodeVM)
                {
                    if (DesignTriggerConditionArgumentReferenceSummaryVM.IsReferenceChainValid(refReferencesChain))
                        return new DesignTriggerConditionArgumentReferenceSummaryVM(refServicesLocator, refReferencesChain);
                }
                else if (refReferenceNode is DesignTriggerArgumentReferenceNodeVM)
                {
                    if (DesignTriggerArgumentReferenceSummaryVM.IsReferenceChainValid(refReferencesChain))
                        return new DesignTriggerArgumentReferenceSummaryVM(refServicesLocator, refReferencesChain);
                }
            }

            // This is reached only when no summary took ownership of the chain, so the factory
            // disposes it here before returning null.
            if (refReferencesChain != null)
            {
                refReferencesChain.Dispose();
                refReferencesChain = null;
            }

            return null;
        }

        #endregion
    }
}
