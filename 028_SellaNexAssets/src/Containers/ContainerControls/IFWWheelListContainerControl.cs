/*
 * Declares the WPF control that the IFWViewControlDefinition attribute pairs with
 * IFWWheelListContainerVM; all of its behaviour comes from the generic focused-container base
 * class.
 */
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers.ContainerControls.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Attributes;


namespace SellaNex.Assets.Containers.ContainerControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWWheelListContainerVM))]
    public class IFWWheelListContainerControl : IFWAbstractFocusedContainerControl<IFWWheelListContainerVM>
    {
        static IFWWheelListContainerControl()
        {
            // Overriding the default style key makes WPF look up a theme style keyed by this type
            // instead of the one used for the base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWWheelListContainerControl), new FrameworkPropertyMetadata(typeof(IFWWheelListContainerControl)));
        }
        public IFWWheelListContainerControl() : base()
        {

        }
    }
}
