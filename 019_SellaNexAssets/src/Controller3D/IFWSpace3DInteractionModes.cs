/*
 * Selects how a 3D space is driven: by touch or by gestures.
 */
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace SellaNex.Assets.Controller3D
{
    public enum IFWSpace3DInteractionModes
    {
        eTouch,
        eGestures
    }
}
