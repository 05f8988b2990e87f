/*
 * Provides an image-based toggle-button trigger control with its own default style. It also avoids
 * forcing the style to load during layout while no template is applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SellaNex.Assets.Activities.AssetViewControls;
using SellaNex.Assets.Activities.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Common;
using SellaNex.Controls.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Activities.AssetViewControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWImageToggleButtonTriggerViewVM))]
    public class IFWImageToggleButtonTriggerViewControl : IFWAbstractToggleButtonTriggerViewControl<IFWImageToggleButtonTriggerViewVM>
    {
        #region Construction
        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the theme style keyed by this type rather
        /// than the base class's style.
        /// </summary>
        static IFWImageToggleButtonTriggerViewControl()
        {
            Type refToggleButtonType = typeof(IFWImageToggleButtonTriggerViewControl);

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(refToggleButtonType, new FrameworkPropertyMetadata(refToggleButtonType));
        }
        #endregion Construction

        /// <summary>
        /// Without a template and with a finite constraint, the constraint itself is returned as
        /// the desired size, so 120 by 40 gives 120 by 40. An infinite side, such as inside a
        /// StackPanel, or an applied template sends measuring to the base.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size refSize = new Size();

            // Test to avoid load style when asset is not set.
            if (Template == null
                && !Double.IsNaN(constraint.Width)
                && !Double.IsNaN(constraint.Height)
                && !Double.IsInfinity(constraint.Width)
                && !Double.IsInfinity(constraint.Height))
            {
                refSize = constraint;
            }
            else
            {
                refSize = base.MeasureOverride(constraint);
            }

            return refSize;
        }
    }
}
