/*
 * Checks that upward and downward reference chains build one node per context, root first, with a
 * node kind chosen by the context's type. Each child node links back to its parent's node.
 */
using SellaNex.Composer.Common.Referencing;
using SellaNex.Composer.Common.Referencing.ReferenceNodes;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using Xunit;

namespace Program.Tests
{
    public class DesignReferencesChainTests
    {
        [Fact]
        public void Chains_MakeTheNodeKindOfEachContext_RootFirst()
        {
            var refRoot = new TemplatePropertyReferenceContext(null, "Text");
            // The link is set in both directions, a parent on the child and the child in the
            // root's list, so each chain can walk its own way.
            var refChild = new ReferenceContext { ParentContext = refRoot };
            refRoot.ChildrenContexts.Add(refChild);

            // Starting from the child, the chain walks up and still lists the root first.
            var refUpward = new DesignUpwardReferencesChainVM(null, refChild);
            Assert.Equal(2, refUpward.ContextNodes.Count);
            Assert.IsType<DesignTemplatePropertyReferenceNodeVM>(refUpward.ContextNodes[0]);
            Assert.IsType<DesignReferenceNodeVM<ReferenceContext>>(refUpward.ContextNodes[1]);
            // The child's node refers back to the root's node by its ParentNode.
            Assert.Same(refUpward.ContextNodes[0], refUpward.ContextNodes[1].ParentNode);

            // Starting from the root, the chain walks down through ChildrenContexts and gives the
            // same two nodes in the same order.
            var refDownward = new DesignDownwardReferencesChainVM(null, refRoot);
            Assert.Equal(2, refDownward.ContextNodes.Count);
            Assert.IsType<DesignTemplatePropertyReferenceNodeVM>(refDownward.ContextNodes[0]);
            Assert.Same(refDownward.ContextNodes[0], refDownward.ContextNodes[1].ParentNode);
        }
    }
}
