/*
 * Chooses whether a scrollable 3D view rotates the collection itself or the camera.
 */
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public enum IFWScrollable3DRotationTypes
    {
        eRotateCollection,
        eRotateCamera
    }
}
