using SellaNex.SystemCore;
using SellaNex.Composer.ViewModel.TreeStructure;

namespace SellaNex.Composer.ViewModel.Selector
{
    /// <summary>
    /// Represents a node in the tree navigation structure
    /// 
    /// Children nodes are specified by ChildrenNodes,
    ///      the list of children the UI is aware of
    /// </summary>
    public class ActionPathNodeVM : TreePathNodeVM
    {
        /// <summary>
        /// Creates new Instance of ActionPathNodeVM.
        /// </summary>
        public ActionPathNodeVM(string strPathItemName, string strPathItemIcon, string strColumnTitle)
            : base(strPathItemName, strPathItemIcon, strColumnTitle)
        {
        }

        /// <summary>
        /// Adds nothing to the base disposal; children are cleared and released by
        /// TreePathNodeVM.Dispose.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
