using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Activities.Contracts
{
    /// <summary>
    /// Export to usb contract
    /// </summary>
    [IFWComposer(DisplayedName = "USB export", IsBrowsable = false, Description = "Contract for the export to USB activity")]
    [IFWContractDefinition(Name = "USBExport")]
    [IFWViewModelInterface(Description = "Contract for the export to USB activity")]
    public interface IIFWExportToUSBActivityContract : IIFWExportActivityContract
    {
        /// <summary>
        /// Indicates that at least one file is present but that no key is currently connected
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        bool NotEmptyAndNoKey { get; }

        /// <summary>
        /// Indicates if an error occurs with the USB
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        IFWUsbErrorType ErrorType { get; }

        /// <summary>
        /// Indicates if the USB key is overloaded
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        bool IsOverloaded { get; }

        /// <summary>
        /// Get the exceeded size
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        IFWFileSize ExceedSize { get; }

        /// <summary>
        /// Indicates if a USB key is connected
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        bool IsUsbPlugged { get; }

        /// <summary>
        /// Gets the USB key free space
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        IFWFileSize FreeSpace { get; }

        /// <summary>
        /// Get or sets the export folder name
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        string ExportFolderName { get; set; }
    }
}
