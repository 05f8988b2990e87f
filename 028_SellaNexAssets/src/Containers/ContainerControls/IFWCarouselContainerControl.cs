/*
 * Focused container control that keeps a template icon centered when the visual control inside the
 * visual host is rendered larger than it asked for. It hooks LayoutUpdated on that visual control
 * when template parts are bound and unhooks it on unbind. After each layout pass it offsets
 * m_refPARTIcon by half the surplus width or height.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerControls.Common;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Helpers;
using SellaNex.Maths;


namespace SellaNex.Assets.Containers.ContainerControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWCarouselContainerVM))]
    public class IFWCarouselContainerControl : IFWAbstractFocusedContainerControl<IFWCarouselContainerVM>
    {
        static IFWCarouselContainerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWCarouselContainerControl), new FrameworkPropertyMetadata(typeof(IFWCarouselContainerControl)));
        }

        private void OnPARTVisualHostLayoutUpdated(object sender, EventArgs e)
        {
            if (m_refPARTVisualHost != null)
            {
                FrameworkElement feVisualControl = m_refPARTVisualHost.GetVisualControl() as FrameworkElement;
                if (feVisualControl != null)
                {
                    double dWidthDelta, dHeightDelta;

                    // Width takes priority: a render width of 200 and a desired width of 150 give
                    // a surplus of 50 and a left margin of 25, and the height is then not
                    // examined. Height is used only when the width has no surplus. With neither,
                    // the margin resets to zero so an earlier offset does not remain.
                    if (feVisualControl.RenderSize.Width > feVisualControl.DesiredSize.Width)
                    {
                        dWidthDelta = feVisualControl.RenderSize.Width - feVisualControl.DesiredSize.Width;

                        if (m_refPARTIcon != null)
                        {
                            m_refPARTIcon.Margin = new Thickness(dWidthDelta / 2, 0d, 0d, 0d);
                        }
                    }
                    else if (feVisualControl.RenderSize.Height > feVisualControl.DesiredSize.Height)
                    {
                        dHeightDelta = feVisualControl.RenderSize.Height - feVisualControl.DesiredSize.Height;

                        if (m_refPARTIcon != null)
                        {
                            m_refPARTIcon.Margin = new Thickness(0d, dHeightDelta / 2, 0d, 0d);
                        }
                    }
                    else if (m_refPARTIcon != null)
                    {
                        m_refPARTIcon.Margin = new Thickness(0d);
                    }
                }
            }
        }

        protected override void BindToTemplateParts()
        {
            base.BindToTemplateParts();

            if (m_refPARTVisualHost != null)
            {
                FrameworkElement feVisualControl = m_refPARTVisualHost.GetVisualControl() as FrameworkElement;
                if (feVisualControl != null)
                {
                    // LayoutUpdated fires after each layout pass, so the icon margin follows
                    // resizes without any other trigger.
                    feVisualControl.LayoutUpdated += OnPARTVisualHostLayoutUpdated;
                }
            }
        }

        protected override void UnbindFromTemplateParts()
        {
            // The handler is removed before the base unbinding runs, which reverses the order used
            // in BindToTemplateParts.
            if (m_refPARTVisualHost != null)
            {
                FrameworkElement feVisualControl = m_refPARTVisualHost.GetVisualControl() as FrameworkElement;
                if (feVisualControl != null)
                {
                    feVisualControl.LayoutUpdated -= OnPARTVisualHostLayoutUpdated;
                }
            }

            base.UnbindFromTemplateParts();
        }
    }
}
