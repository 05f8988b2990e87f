/*
 * Declares the trigger activity contract. Trigger is documented to raise Triggered, which the
 * tree-event attribute routes in cascading mode. Enable and Disable switch the button on or off,
 * and EnabledChanged reports that state.
 */
using SellaNex.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;

namespace SellaNex.Assets.Activities.Contracts
{
    /// <summary>
    /// The composer attribute makes the trigger browsable under its displayed name, and the
    /// contract definition registers it under the name Trigger.
    /// </summary>
    [IFWComposer(DisplayedName = "Trigger", IsBrowsable = true, Description = "Trigger contract")]
    [IFWContractDefinition(Name = "Trigger")]
    [IFWViewModelInterface(Description = "IIFWTriggerContract", Version = 1.0)]
    public interface IIFWTriggerContract : IIFWActivityContract
    {
        /// <summary>
        /// Unlike the other members, Enabled and EnabledChanged carry no view-model interface
        /// attribute.
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// Carries the new bool value of Enabled; when it is raised is left to the implementing
        /// class.
        /// </summary>
        event IFWPropertyChangedEventHandler<bool> EnabledChanged;

        /// <summary>
        /// Occurs when the trigger is triggered.
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        event IFWTreeEventHandler Triggered;

        /// <summary>
        /// Triggers the trigger event
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Triggers the trigger event")]
        void Trigger();

        /// <summary>
        /// Enable the button.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Enable the button.")]
        void Enable();

        /// <summary>
        /// Disable the button.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Disable the button.")]
        void Disable();
    }
}
