/*
 * Abstract handle over an external result that may still be pending. Subclasses implement a
 * blocking Wait, callback registration with Then, and removal of a callback with CancelAction. The
 * static AfterAll joins several such handles into one task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SellaNex.Assets.ExternalAssets.Protocols
{
    public abstract class IFWAbstractExternalAsyncResultWrapper
    {
        public abstract bool Wait(int timeout, out IFWExternalAsyncResult result);

        public abstract void Then(IFWExternalAsyncResultHandler action);

        public abstract void CancelAction(IFWExternalAsyncResultHandler action);


        public static Task<List<IFWExternalAsyncResult>> AfterAll(IEnumerable<IFWAbstractExternalAsyncResultWrapper> wrappers, Action<List<IFWExternalAsyncResult>> action)
        {
            List<Task<IFWExternalAsyncResult>> tasks = new List<Task<IFWExternalAsyncResult>>();
            Task<IFWExternalAsyncResult> task;
            foreach (IFWAbstractExternalAsyncResultWrapper wrapper in wrappers)
            {
                // Each wrapper gets its own pool task that blocks with an infinite timeout.
                // Passing the wrapper as the state argument ties each task to its own wrapper,
                // however the loop variable is captured.
                task = Task<IFWExternalAsyncResult>.Factory.StartNew((o) =>
                {
                    IFWExternalAsyncResult result;
                    ((IFWAbstractExternalAsyncResultWrapper)o).Wait(System.Threading.Timeout.Infinite, out result);
                    return result;
                }, wrapper);
                tasks.Add(task);
            }


            // The continuation runs once every task has finished and keeps the results in wrapper
            // order. It hands the list to action, then returns the same list as the task's result.
            return Task<List<IFWExternalAsyncResult>>.Factory.ContinueWhenAll(tasks.ToArray(), (results) =>
            {
                List<IFWExternalAsyncResult> ret = new List<IFWExternalAsyncResult>();
                foreach (Task<IFWExternalAsyncResult> res in results)
                {
                    if (res.IsCompleted)
                        ret.Add(res.Result);
                }

                action(ret);
                return ret;
            });
        }
    }
}
