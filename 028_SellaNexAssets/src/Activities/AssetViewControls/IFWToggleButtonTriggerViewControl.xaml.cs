/*
 * Declares the toggle-button trigger control for IFWToggleButtonTriggerViewVM, whose only
 * behaviour of its own is a default style key set to its own type.
 */
using System;
using System.Windows;

using SellaNex.Assets.Activities.AssetViewControls;
using SellaNex.Assets.Activities.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Activities.AssetViewControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWToggleButtonTriggerViewVM))]
    public class IFWToggleButtonTriggerViewControl : IFWAbstractToggleButtonTriggerViewControl<IFWToggleButtonTriggerViewVM>
    {
        #region Construction
        /// <summary>
        /// Registering this type as the default style key makes WPF apply the theme style defined
        /// for it rather than the one for the base class.
        /// </summary>
        static IFWToggleButtonTriggerViewControl()
        {
            Type refToggleButtonType = typeof(IFWToggleButtonTriggerViewControl);

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(refToggleButtonType, new FrameworkPropertyMetadata(refToggleButtonType));
        }
        #endregion Construction
    }
}
