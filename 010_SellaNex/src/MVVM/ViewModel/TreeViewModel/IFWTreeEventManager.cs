/*
 * Delivers tree events to handlers kept on IFWTreeViewModel nodes, reading their
 * _mapEventToDelegates and _mapEventNameToDelegates maps directly. On each node both walks run the
 * handler stored for the event object before the one stored for its name, and they stop going
 * further once a handler clears IsPropagating. Source is set to the node being left, while
 * OriginalSource stays fixed.
 */
using System.Linq;

namespace SellaNex.MVVM.ViewModel.TreeViewModel
{
    internal static class IFWTreeEventManager
    {
        /// <summary>
        /// Bubbling and direct events climb the parents, cascading events walk the subtree, events
        /// whose routing is not specified reach the source's own handlers only.
        /// </summary>
        internal static void TriggerTreeEvent(IFWTreeEventArgs refEventArgs)
        {
            switch (refEventArgs.TreeEvent.RoutingMode)
            {
                case IFWRoutingMode.Bubbling:
                case IFWRoutingMode.Direct:
                    TriggerBubblingTreeEvent(refEventArgs, refEventArgs.OriginalSource);
                    break;
                case IFWRoutingMode.Cascading:
                    TriggerCascadingTreeEvent(refEventArgs, refEventArgs.OriginalSource);
                    break;
                case IFWRoutingMode.Unspecified:
                    // Clearing IsPropagating before the walk makes the bubbling walk stop after
                    // the source's own handlers.
                    refEventArgs.IsPropagating = false;
                    TriggerBubblingTreeEvent(refEventArgs, refEventArgs.OriginalSource);
                    break;
                // Any other mode value delivers nothing.
                default:
                    break;
            }
        }

        private static void TriggerBubblingTreeEvent(IFWTreeEventArgs refEventArgs, IFWTreeViewModel refTargetItem)
        {
            if (refTargetItem != null
                && refTargetItem._mapEventToDelegates != null
                && refTargetItem._mapEventToDelegates.ContainsKey(refEventArgs.TreeEvent))
            {
                // DynamicInvoke passes the node and the arguments, so each stored delegate must
                // accept those two parameters; an exception from a handler comes out wrapped in
                // TargetInvocationException.
                refTargetItem._mapEventToDelegates[refEventArgs.TreeEvent].DynamicInvoke(new object[] { refTargetItem, refEventArgs });
            }

            if (refTargetItem != null
                && refTargetItem._mapEventNameToDelegates != null
                && refTargetItem._mapEventNameToDelegates.ContainsKey(refEventArgs.TreeEvent.Name))
            {
                refTargetItem._mapEventNameToDelegates[refEventArgs.TreeEvent.Name].DynamicInvoke(new object[] { refTargetItem, refEventArgs });
            }

            // Checked after both handlers, so a handler that clears IsPropagating still lets this
            // node's other handler run but stops the climb to the parent.
            if (refTargetItem != null
                && refEventArgs.IsPropagating)
            {
                refEventArgs.Source = refTargetItem;
                TriggerBubblingTreeEvent(refEventArgs, refTargetItem.Parent);
            }
        }

        private static void TriggerCascadingTreeEvent(IFWTreeEventArgs refEventArgs, IFWTreeViewModel refTargetItem)
        {
            if (refTargetItem != null)
            {
                // IsPropagating is reset at every node, so a handler that stops propagation prunes
                // only its own subtree. Example: if a root has children A and B and a handler on A
                // clears the flag, A's children are skipped but B still gets the event.
                refEventArgs.IsPropagating = true;

                if (refTargetItem._mapEventToDelegates != null
                    && refTargetItem._mapEventToDelegates.ContainsKey(refEventArgs.TreeEvent))
                {
                    var deleRow = refTargetItem._mapEventToDelegates[refEventArgs.TreeEvent];
                    deleRow.DynamicInvoke(new object[] { refTargetItem, refEventArgs });
                }

                if (refTargetItem._mapEventNameToDelegates != null
                    && refTargetItem._mapEventNameToDelegates.ContainsKey(refEventArgs.TreeEvent.Name))
                {
                    var deleRow = refTargetItem._mapEventNameToDelegates[refEventArgs.TreeEvent.Name];
                    deleRow.DynamicInvoke(new object[] { refTargetItem, refEventArgs });
                }

                if (refEventArgs.IsPropagating)
                {
                    refEventArgs.Source = refTargetItem;

                    // Copies the children first, so that handlers changing Children during the
                    // walk do not disturb the loop.
                    var arrChildren = refTargetItem.Children.ToArray();
                    for (int i = 0; i < arrChildren.Length; ++i)
                    {
                        // Set again before each child, because going down into the previous child
                        // moved Source to deeper nodes.
                        refEventArgs.Source = refTargetItem;
                        TriggerCascadingTreeEvent(refEventArgs, arrChildren[i]);
                    }
                }
            }
        }
    }
}
