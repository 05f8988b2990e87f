/*
 * Context handed to a focusable 3D view. It holds the 2D host, the 3D viewport, the interaction
 * mode, and lower and upper interaction masks that can each be switched on or off.
 */
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace SellaNex.Assets.Controller3D
{
    public interface IIFWFocusContext3D
    {
        FrameworkElement Host2D { get; }
        Viewport3D Viewport3D { get; }
        IFWSpace3DInteractionModes InteractionMode { get; }
        bool IsLowerInteractionMaskActive { get; set; }
        bool IsUpperInteractionMaskActive { get; set; }
        FrameworkElement LowerInteractionMask { get; }
        FrameworkElement UpperInteractionMask { get; }
        /// <summary>
        /// The flag chooses between an animated camera move and an immediate one.
        /// </summary>
        void TrackCamera(Camera3D refCamera, bool bTrackWithAnimation);
    }
}
