/*
 * Asset grid control built on the without-focus container base and declared for
 * IFWAssetGridContainerVM. It only registers its own type as default style key, so its look comes
 * from the matching default style.
 */
using System.Windows;

using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Containers.AssetGrid;
using SellaNex.Assets.Containers.ContainerControls.Common;

namespace SellaNex.Assets.Containers.ContainerControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWAssetGridContainerVM))]
    public class IFWAssetGridContainerControl : IFWAbstractWithoutFocusContainerControl<IFWAssetGridContainerVM>
    {
        static IFWAssetGridContainerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWAssetGridContainerControl), new FrameworkPropertyMetadata(typeof(IFWAssetGridContainerControl)));
        }
    }
}
