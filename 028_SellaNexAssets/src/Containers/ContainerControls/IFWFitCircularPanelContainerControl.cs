/*
 * Circular panel container control declared for IFWFitCircularPanelContainerVM. All clipping and
 * content layout come from CircularContainer; this class only registers its own type as default
 * style key, so a style matching this type is applied.
 */
using System.Windows;

using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Common;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Collections.CollectionViewControls.Controls;
using SellaNex.Assets.Controls;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.Assets.Containers.ContainerFamilies;

namespace SellaNex.Assets.Containers.ContainerControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWFitCircularPanelContainerVM))]
    public class IFWFitCircularPanelContainerControl : CircularContainer
    {
        static IFWFitCircularPanelContainerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWFitCircularPanelContainerControl), new FrameworkPropertyMetadata(typeof(IFWFitCircularPanelContainerControl)));
        }
    }
}
