/*
 * View-model side of camera focus, linked to its control through ViewControl. It reports whether
 * it is focused and whether it lies on the focus path, and raises tree events when focus or
 * unfocus is requested.
 */
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Controller3D
{
    public interface IIFWFocusableViewVM
    {
        IIFWFocusableViewControl3D ViewControl { get; }
        bool AllowCameraFocus { get; }
        bool IsCameraFocused { get; }
        bool IsOnCameraFocusPath { get; }

        event IFWTreeEventHandler FocusCameraRequested;
        event IFWTreeEventHandler UnfocusCameraRequested;

        /// <summary>
        /// The flag says whether the existing focus chain is reset before this view takes the
        /// focus.
        /// </summary>
        void FocusCamera(bool bResetFocusChain);
        void UnfocusCamera();
        void SetIsCameraFocused(bool bIsFocused);
        void SetIsOnCameraFocusPath(bool bIsOnFocusPath);
    }
}
