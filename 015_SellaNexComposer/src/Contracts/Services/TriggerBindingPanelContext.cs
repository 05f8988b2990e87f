using SellaNex.Composer.Common;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Adds the owning trigger to the composite context. Nothing is subscribed, so the inherited
    /// empty Dispose is enough.
    /// </summary>
    public class TriggerBindingPanelContext : BindingPanelContext
    {
        #region Properties

        /// <summary>
        /// Gets the designer trigger that owns this context.
        /// </summary>
        public DesignTriggerVM Trigger
        {
            get;
            protected set;
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="TriggerBindingPanelContext"/> class.
        /// </summary>
        /// <param name="refComposite">The composite that owns this context.</param>
        /// <param name="refTrigger">The designer trigger that owns this context.</param>
        public TriggerBindingPanelContext( DesignLocalCompositeVM refComposite, DesignTriggerVM refTrigger ) : base( refComposite )
        {
            this.Trigger = refTrigger;
        }

        #endregion
    }
}
