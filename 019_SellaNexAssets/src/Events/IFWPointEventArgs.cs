/*
 * Defines tree event arguments that carry a pair of screen coordinates. Unlike the fixed-key
 * arguments, these let the caller choose which tree event they belong to, so one class serves any
 * point-based event.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Events
{
    public class IFWPointEventArgs : IFWTreeEventArgs
    {
        [IFWViewModelInterfaceProperty]
        public double ScreenX
        {
            get;
            protected set;
        }

        [IFWViewModelInterfaceProperty]
        public double ScreenY
        {
            get;
            protected set;
        }

        public IFWPointEventArgs(IFWTreeEvent refEvent, IFWTreeViewModel objSource, double refX, double refY)
            : base(refEvent, objSource)
        {
            // The coordinates are stored unchanged; nothing here converts or checks their range.
            ScreenX = refX;
            ScreenY = refY;
        }
    }
}
