using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;

namespace SellaNex.Assets.Activities.Contracts
{
    [IFWComposer(DisplayedName = "Toggle Trigger", IsBrowsable = true, Description = "Toggle Trigger contract")]
    [IFWContractDefinition(Name = "Toggle Trigger")]
    [IFWViewModelInterface(Description = "IIFWToggleTriggerContract", Version = 1.0)]
    public interface IIFWToggleTriggerContract : IIFWActivityContract
    {
        /// <summary>
        /// Read-only here. Enable and Disable are the way callers change it.
        /// </summary>
        bool Enabled { get; }
        /// <summary>
        /// Read-only here. Check and Uncheck change it, and IsCheckedChanged reports the new value.
        /// </summary>
        bool IsChecked { get; }

        /// <summary>
        /// Occurs when the toggle trigger is pushed.
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        event IFWTreeEventHandler Checked;

        /// <summary>
        /// Occurs when the toggle trigger is released.
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        event IFWTreeEventHandler Unchecked;

        /// <summary>
        /// Raised when IsChecked changes, in addition to Checked or Unchecked. It has no tree
        /// routing attribute, so it is not tunnelled like those two.
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        event IFWPropertyChangedEventHandler<bool> IsCheckedChanged;

        /// <summary>
        /// Triggers the Checked event
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Triggers the Check event")]
        void Check();

        /// <summary>
        /// Triggers the Unchecked event
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Triggers the Unchecked event")]
        void Uncheck();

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
