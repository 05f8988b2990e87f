using System;
using System.Collections.Generic;
using SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript
{
    /// <summary>
    /// Waits on one script promise by watching the wrapper interface for completion events carrying
    /// its id.
    /// </summary>
    public class IFWJavascriptPromiseWrapper : IFWAbstractExternalAsyncResultWrapper
    {
        private IFWJavaScripWrapperInterface _wrapperInterface;

        private string _promiseId;

        private List<IFWExternalAsyncResultHandler> _actions;
        private object _actionsLock = new object();
        private object _result;
        private string _error;
        private System.Threading.EventWaitHandle _waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
        private bool _isTerminated;

        public IFWJavascriptPromiseWrapper(IFWJavaScripWrapperInterface wrapperInterface, string promiseId)
        {
            _promiseId = promiseId;
            _wrapperInterface = wrapperInterface;
            _wrapperInterface.InvokeTerminated += new IFWJavaScriptAsyncEventHandler(OnInvokeTerminated);
        }

        /// <summary>
        /// Waits at most timeout milliseconds (Timeout.Infinite waits until the promise settles) and
        /// returns false if it has not settled by then.
        /// </summary>
        public override bool Wait(int timeout, out IFWExternalAsyncResult result)
        {
            result = new IFWExternalAsyncResult() { OrigineWrapper = this };

            // After settling the handle is disposed and nulled, so a settled promise must answer
            // from its stored fields.
            if (_isTerminated)
            {
                result.Value = _result;
                result.Error = _error;
                return true;
            }

            try
            {
                if (_waitHandle.WaitOne(timeout))
                {
                    result.Value = _result;
                    result.Error = _error;
                    return true;
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Fail to wait Javascript Promise.", ex, IFWLogPriority.High);
                result.Error = "Fail to wait Javascript Promise.";
                result.Exception = ex;
            }
            return false;
        }

        public override void Then(IFWExternalAsyncResultHandler action)
        {

            // A handler added after settling is called at once on the caller's thread. The lock
            // makes the completion either find the handler in the list or be seen here.
            bool isTerminated;
            lock (_actionsLock)
            {
                isTerminated = _isTerminated;
                if (!isTerminated)
                {
                    if (_actions == null)
                        _actions = new List<IFWExternalAsyncResultHandler>();
                    _actions.Add(action);
                }
            }
            if (isTerminated)
            {
                action(new IFWExternalAsyncResult() { OrigineWrapper = this, Value = _result, Error = _error });
            }
        }

        public override void CancelAction(IFWExternalAsyncResultHandler action)
        {
            lock (_actionsLock)
            {
                if (_actions != null)
                    _actions.Remove(action);
            }
        }

        void OnInvokeTerminated(object sender, IFWJavaScriptAsyncEventArgs args)
        {
            // Every promise of the interface receives every completion, so the id filters out the
            // others.
            if (args.InvokeId.Equals(_promiseId))
            {
                // The promise counts as settled from here, so a Then that comes later, even from
                // a handler below, calls its handler at once instead of adding it to the list.
                List<IFWExternalAsyncResultHandler> actions;
                lock (_actionsLock)
                {
                    _result = args.Result;
                    _error = args.Error;
                    _isTerminated = true;
                    actions = _actions;
                    _actions = null;
                }

                // Handlers run on the thread that raised the completion, outside the lock, before
                // threads already blocked in Wait are released (a later Wait answers at once).
                if (actions != null)
                {
                    foreach (IFWExternalAsyncResultHandler action in actions)
                    {
                        action(new IFWExternalAsyncResult() { OrigineWrapper = this, Value = args.Result, Error = args.Error });
                    }
                    actions.Clear();
                }

                // Must come before Dispose, which closes the handle.
                _waitHandle.Set();

                Dispose();
            }
        }

        private void Dispose()
        {
            _isTerminated = true;
            _waitHandle.Dispose();
            _waitHandle = null;
            // Removing a fresh delegate works because delegates on the same method and target
            // compare equal.
            _wrapperInterface.InvokeTerminated -= new IFWJavaScriptAsyncEventHandler(OnInvokeTerminated);
            _wrapperInterface = null;
        }
    }
}
