/*
 * Wraps an Action as a deferred action: the constructor stores the delegate with its owner, and
 * Execute invokes it; only subclasses can replace the stored delegate.
 */
using System;
using System.Windows.Threading;
using SellaNex.Collections;

namespace SellaNex.Base.Deferring
{
    public class IFWDeferredActionDelegate : IFWAbstractDeferredAction
    {
        #region Members

        public Action Action { get; protected set; }

        #endregion
        // Methods
        #region Constructor
        public IFWDeferredActionDelegate(object refOwner, Action actAction)
            : base(refOwner)
        {
            Action = actAction;
        } 
        #endregion
        #region Methods

        public override void Execute()
        {
            Action.Invoke();
        }
        #endregion
    }
}
