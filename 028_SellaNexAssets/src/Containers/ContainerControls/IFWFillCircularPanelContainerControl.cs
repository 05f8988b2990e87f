using System;
using System.Linq;
using System.Windows;

using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Common;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Collections.CollectionViewControls.Controls;
using SellaNex.Assets.Controls;
using SellaNex.Helpers;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Maths;

namespace SellaNex.Assets.Containers.ContainerControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWFillCircularPanelContainerVM))]
    public class IFWFillCircularPanelContainerControl : CircularContainer
    {
        static IFWFillCircularPanelContainerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWFillCircularPanelContainerControl), new FrameworkPropertyMetadata(typeof(IFWFillCircularPanelContainerControl)));
        }

        /// <summary>
        /// The clip is an arc from the inner radius. Unclipped, it spans 0 to ActualAngularSize.
        /// Clipped, it starts at ClipStartAngle and is capped at the smaller of the two sizes. For
        /// example, sizes 90 and 120 give a 90 span. The last argument, 10, is passed as given.
        /// </summary>
        public override void UpdateClip()
        {
            if (m_PARTIntermidiateContainer != null)
            {
                if (IsClipped == false)
                {
                    m_PARTIntermidiateContainer.Clip = IFWArc.BuildGeometry(ActualWidth, ActualHeight, this.InnerRadius, 0.0, ActualAngularSize, 10);
                }
                else
                {
                    m_PARTIntermidiateContainer.Clip = IFWArc.BuildGeometry(ActualWidth, ActualHeight, this.InnerRadius, ClipStartAngle, Math.Min(ActualAngularSize, ClipAngularSize), 10);
                }
            }
        }

        protected override void UpdateContentPositionning()
        {
            if (m_PARTContentHolder == null || ContainerInterface == null) return;

            Size borderBoxSize = this.GetOuterBoundingBox();

            #region compute scale -> transform0

            Size childSize = m_PARTContentHolder.DesiredSize;

            // Patch to change the size of the panel while respecting the composition
            IFWGenericCircularPanelContainerVM refVM = ContainerInterface as IFWGenericCircularPanelContainerVM;
            if (refVM != null)
            {
                // A positive width and height on the view model replace the measured content size.
                // Both must be positive, or neither is used.
                if (IFWMathHelper.IsPositiveNumeric(refVM.Width) && IFWMathHelper.IsPositiveNumeric(refVM.Height))
                {
                    childSize.Width = refVM.Width;
                    childSize.Height = refVM.Height;
                }
            }


            // An unmeasured, empty content is skipped, so the earlier sizes and transforms stay as
            // they were.
            if (childSize.Width == 0d && childSize.Height == 0d) return;

            // ratio by wich multiply content size to fit content width and height among border size
            Size ratio = IFWVisualHelper.ComputeUniformToFillRatio(childSize, borderBoxSize);

            // new size of content to fit within border 
            Size newContentSize = new Size((childSize.Width * ratio.Width), (childSize.Height * ratio.Height));

            // when content size contains NaN, child size is null => set it to NaN
            if (IFWMathHelper.IsPositiveNumeric(newContentSize.Height) == false)
            {
                // NaN here means automatic sizing in WPF, so a non-positive or invalid computed
                // size turns into auto size instead of an explicit one.
                newContentSize.Height = Double.NaN;
            }
            if (IFWMathHelper.IsPositiveNumeric(newContentSize.Width) == false)
            {
                newContentSize.Width = Double.NaN;
            }

            // apply size to content
            m_PARTContentHolder.Height = newContentSize.Height;
            m_PARTContentHolder.Width = newContentSize.Width;

            #endregion compute scale -> transform0

            #region compute translate -> transform1 et 2

            // Half the smaller side is the outer radius. For 400 by 300, it is 150.
            double dBaseValueHeight = Math.Min(this.ActualHeight, this.ActualWidth) * 0.5;

            // The rotation angle is applied always towards the middle of the container control (towards 180°)
            m_contentRotation.Angle = -this.ActualAngularSize * 0.5;
            // In the display element is of size "1",
            //Second transform: translate make display element appear on the edge of the figure around the great circle of the figure described by the container control "dim - selection element size"
            m_contentTranslation.Y = -dBaseValueHeight + (borderBoxSize.Width * 0.5);

            #endregion compute translate -> transform1 et 2
        }
    }
}
