using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;

namespace SellaNex.Assets.Activities.Contracts
{
    /// <summary>
    /// Auto confirm timeout contract
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWAutoConfirmActivity", Version = 1.0)]
    [IFWContractDefinitionAttribute(Name = "AutoConfirmActivity contract")]
    public interface IIFWAutoConfirmActivity : IIFWActivityContract
    {
        /// <summary>
        /// Timeout in ms
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        int AutoConfirmTimeOut { get; set; }

        /// <summary>
        /// Remaining time in ms
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        int RemainingTime { get; }

       /// <summary>
        /// Occurs when the activity is cancelled
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        event IFWTreeEventHandler Cancelled;

        /// <summary>
        /// Occurs when the activity is validated
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        event IFWTreeEventHandler Validated;

        /// <summary>
        /// Occurs when the timeout elapsed
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        event IFWTreeEventHandler TimeoutElapsed;

        /// <summary>
        /// Cancels timeout
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Cancel timeout")]
        void Cancel();

        /// <summary>
        /// Validates the timout
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Validate timeout")]
        void Validate();
    }
}
