/*
 * Contract for an application asset: a descriptor URI, debug, loading and running flags, and a
 * read-only native window handle.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using System;

namespace SellaNex.Assets.Shapes.Contracts
{
    [IFWContractDefinition(Name = "Unity application")]
    [IFWComposer(IsBrowsable = true, DisplayedName = "Unity application")]
    [IFWViewModelInterface(Description = "Contract for Unity applications", Version = 1.0)]
    public interface IIFWUnityApplicationContract : IIFWContract
    {
        /// <summary>
        /// Only this member is marked as a view-model interface property; the flags and the window
        /// handle carry no such attribute.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        Uri ApplicationDescriptor { get; set; }

        bool IsInDebugMode { get; set; }

        bool IsLoading { get; set; }

        bool IsRunning { get; set; }

        IntPtr UnityWindowHandle { get; }
    }
}
