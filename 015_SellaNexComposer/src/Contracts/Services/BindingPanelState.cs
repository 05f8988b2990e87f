using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Workspace.Settings;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Class for the panel state.
    /// </summary>
    public class BindingPanelState
    {
        #region Properties

        /// <summary>
        /// Gets or set the panel zone.
        /// </summary>
        public PanelZone PanelZone { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BindingPanelState"/> class.
        /// </summary>
        public BindingPanelState()
        {
            // The base state has no zone until a subclass sets one.
            PanelZone = PanelZone.Undefined;
        }
    }

    /// <summary>
    /// Class for the closed state.
    /// </summary>
    public class ClosedBindingPanelState : BindingPanelState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClosedBindingPanelState"/> class.
        /// </summary>
        public ClosedBindingPanelState()
        {
        }
    }

    /// <summary>
    /// Class for the opened state.
    /// </summary>
    public class OpenedBindingPanelState : BindingPanelState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenedBindingPanelState"/> class.
        /// </summary>
        public OpenedBindingPanelState()
        {
            // An opened panel docks in the fourth column.
            PanelZone = PanelZone.FourthColumn;
        }
    }

    /// <summary>
    /// Class for the picking state.
    /// </summary>
    public class PickingBindingPanelState : BindingPanelState
    {
        #region Properties

        /// <summary>
        /// Gets or set the client triggering the picking.
        /// </summary>
        public BindingServiceClientVM Client { get; set; }

        /// <summary>
        /// Gets or set the target of the picking.
        /// </summary>
        public DesignNamedValueVM Target { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PickingBindingPanelState"/> class.
        /// </summary>
        public PickingBindingPanelState()
        {
            // While the panel is picking, it floats. Client and Target must be set by the caller,
            // because the constructor leaves them null.
            PanelZone = PanelZone.Floating;
        }
    }
}
