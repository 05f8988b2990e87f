/*
 * Focused container control for the asset flow view model. It leaves IsFocused alone when
 * selection changes, and it makes its visual parent re-arrange whenever the view model's opacity
 * changes. The opacity subscription moves from the old view model to the new one around the base
 * attach logic.
 */
using System.Windows;
using System.Windows.Controls;

using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerControls.Common;

using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Containers.AssetGrid;

namespace SellaNex.Assets.Containers.ContainerControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWAssetFlowContainerVM))]
    public class IFWAssetFlowContainerControl : IFWAbstractFocusedContainerControl<IFWAssetFlowContainerVM>
    {
        static IFWAssetFlowContainerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWAssetFlowContainerControl), new FrameworkPropertyMetadata(typeof(IFWAssetFlowContainerControl)));
        }
        /// <summary>
        /// Empty override, so selection and synchronization changes, which all go through
        /// UpdateFocus, never write IsFocused. Tap, drag-and-drop and command handling from the
        /// base stay active.
        /// </summary>
        protected override void UpdateFocus()
        {
        }

        protected override void OnContainerInterfaceChanged(IFWAssetFlowContainerVM oldContainerInterface, IFWAssetFlowContainerVM newContainerInterface)
        {
            if (oldContainerInterface != null)
            {
                oldContainerInterface.OpacityChanged -= OnContainerInterfaceOpacityChanged;
            }

            base.OnContainerInterfaceChanged(oldContainerInterface, newContainerInterface);

            if (newContainerInterface != null)
            {
                newContainerInterface.OpacityChanged += OnContainerInterfaceOpacityChanged;
            }
        }

        protected virtual void OnContainerInterfaceOpacityChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Only the immediate visual parent is invalidated; when there is none, or it is not a
            // FrameworkElement, nothing happens.
            FrameworkElement parent = IFWVisualHelper.GetParentObject(this) as FrameworkElement;
            if (parent != null)
            {
                parent.InvalidateArrange();
            }
        }
    }
}
