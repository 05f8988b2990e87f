/*
 * Activity contract for input. Its one method starts listening to events emitted by the input
 * service.
 */
using System;
using System.ComponentModel;

using SellaNex.Attributes;
using SellaNex.Assets.Inputs.Commands;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Inputs.Contracts
{
    /// <summary>
    /// Hidden from the composer, yet exposed through the view model interface as version 1.0.
    /// </summary>
    [IFWContractDefinition(Name = "Input activity")]
    [IFWComposer(DisplayedName = "Input activity", IsBrowsable = false, Description = "Input activity contract")]
    [IFWViewModelInterface(Version = 1.0, Description = "IIFWInputActivityContract")]
    public interface IIFWInputActivityContract : IIFWActivityContract
    {
        #region Methods

        /// <summary>
        /// Starts to listen events emitted by the input service.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Initializes the Input")]
        void InitializeInputService();

        #endregion
    }
}
