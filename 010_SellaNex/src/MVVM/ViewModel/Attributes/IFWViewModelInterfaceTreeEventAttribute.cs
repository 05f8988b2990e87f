using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.MVVM.ViewModel.Attributes
{
    /// <summary>
    /// View Model Interface Tree Event Attribute, this allows to declare
    /// an event as a valid tree event with an optional routing mode.
    /// The event must be a valid view model tree event type and hierarchical event.
    /// </summary>
    [AttributeUsage(AttributeTargets.Event)]
    public class IFWViewModelInterfaceTreeEventAttribute : Attribute
    {
        #region Public properties

        /// <summary>
        /// Define how the event is propagated between sender and target views.
        /// </summary>
        public IFWRoutingMode RoutingMode { get; set; }
        #endregion Public properties

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWViewModelInterfaceTreeEventAttribute()
        {
            // Without an explicit RoutingMode, the event bubbles from sender toward target views.
            RoutingMode = IFWRoutingMode.Bubbling;
        }
        #endregion Constructors
    }
}
