/*
 * Event arguments for camera focus and unfocus requests, each bound to a static event of
 * IFWRootController3D and using the requested view as the event source.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Controller3D
{
    public class RequestedFocusCameraEventArgs : IFWTreeEventArgs
    {
        public IIFWFocusableViewVM FocusableView { get; protected set; }
        public bool ResetCameraFocusChain { get; protected set; }

        /// <summary>
        /// The view is cast with as, so a view that is not an IFWTreeViewModel gives a null source
        /// while FocusableView still holds it; ResetCameraFocusChain defaults to true.
        /// </summary>
        public RequestedFocusCameraEventArgs(IIFWFocusableViewVM refFocusableView, bool bResetCameraFocusChain = true)
            : base(IFWRootController3D.s_refFocusCameraEvent, refFocusableView as IFWTreeViewModel)
        {
            this.FocusableView = refFocusableView;
            this.ResetCameraFocusChain = bResetCameraFocusChain;
        }
    }

    public class RequestedUnfocusCameraEventArgs : IFWTreeEventArgs
    {
        public IIFWFocusableViewVM FocusableView { get; protected set; }

        /// <summary>
        /// Unlike the focus request, this carries no reset flag.
        /// </summary>
        public RequestedUnfocusCameraEventArgs(IIFWFocusableViewVM refFocusableView)
            : base(IFWRootController3D.s_refUnfocusCameraEvent, refFocusableView as IFWTreeViewModel)
        {
            this.FocusableView = refFocusableView;
        }
    }
}
