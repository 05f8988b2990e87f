using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Contracts
{
    /// <summary>
    /// A data contract for a media file that can also be queued for export through IIFWExportable.
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWMediaContract", Version = 1)]
    public interface IIFWMediaContract : IIFWDataContract, IIFWExportable
    {
        /// <summary>
        /// Kept for older callers. FileExistingStatus carries the same information with more than
        /// two states.
        /// </summary>
        [System.Obsolete("The property is obsolete, you must use 'FileExistingStatus' property instead")]
        bool FileExists { get; set; }

        IFWFileExistingStatus FileExistingStatus { get; set; }

        /// <summary>
        /// <para>true if the media is displayed in a view or in a container</para>
        /// <para>false if the media is not displayed in a view or in a container</para>
        /// </summary>
        bool IsDisplayed { get; set; }

        /// <summary>
        /// Indicates if the file size computing of the current media is currently running or not.
        /// <para>True : the computing is running</para>
        /// <para>False : otherwise</para>        
        /// </summary>
        bool IsFileSizeComputing { get; }

        /// <summary>
        /// Raised when FileExistingStatus changes, for example once an existence check completes.
        /// </summary>
        event IFWPropertyChangedEventHandler<IFWFileExistingStatus> FileExistingStatusChanged;

        /// <summary>
        /// Raised when a file size computation starts or ends, so views can show progress.
        /// </summary>
        event IFWPropertyChangedEventHandler<bool> IsFileSizeComputingChanged;
    }
}
