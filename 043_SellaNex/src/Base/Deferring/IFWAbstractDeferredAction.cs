using System.Windows;
using System.Windows.Threading;

namespace SellaNex.Base.Deferring
{
    /// <summary>
    /// Abstract configuration used to manage the IFWDeferredActionService
    /// </summary>
    public abstract class IFWAbstractDeferredAction
    {
        /// <summary>
        /// Gets the owner of the param : if his instance is disposed, discard the action
        /// </summary>
        public object Owner { get; protected set; }
        /// <summary>
        /// Gets or sets the dispatcher priority
        /// </summary>
        public DispatcherPriority Priority { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="refOwner">Ref to the owner of the action</param>
        public IFWAbstractDeferredAction(object refOwner)
        {
            // Owner is kept as a plain reference for the lifetime of the action.
            Owner = refOwner;
            // Actions run at Input priority unless the caller changes Priority after construction.
            Priority = DispatcherPriority.Input;
        }

        /// <summary>
        /// Do the job !
        /// </summary>
        public abstract void Execute();
    }
}
