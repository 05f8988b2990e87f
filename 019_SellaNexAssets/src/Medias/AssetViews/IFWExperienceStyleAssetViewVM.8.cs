using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;

using Microsoft.Practices.Unity;

using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

using SellaNex.Common;

using SellaNex.Assets.ViewModel;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;

using SellaNex.Assets.Medias.AssetViews.AssetViewEvents;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Assets.Medias.Assets2D;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Visuals;

namespace SellaNex.Assets.Medias.AssetViews
{
    public partial class IFWExperienceStyleAssetViewVM : IFWAssetViewVM<IIFWExperienceStyleAssetContract>, IIFWControlsBarAssetView, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView
    {
        /// <summary>
        /// Static tree events shared by every instance; handlers match on these objects, so each
        /// must be created once and never replaced.
        /// </summary>
        public static IFWTreeEvent DrawingModeActivatedTreeEvent = new IFWTreeEvent("DrawingModeActivated");
        public static IFWTreeEvent DrawingModeDeactivatedTreeEvent = new IFWTreeEvent("DrawingModeDeactivated");

        #region ColorsChanged
        private void OnContainerVMDisplayButtonsCheckedColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            // The "as" cast yields null when the sender is not a pinnable scatter view container,
            // and the update then does nothing.
            UpdateColorsForBinding((sender as IFWPinnableScatterViewContainerVM));
        }

        /// <summary>
        /// Pressed colour changes refresh all four button colours, not just the pressed one, so the
        /// bound colours stay consistent with the container.
        /// </summary>
        private void OnContainerVMDisplayButtonsPressedColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateColorsForBinding((sender as IFWPinnableScatterViewContainerVM));
        }

        /// <summary>
        /// Moves the ContainerInterfaceChanged subscription from the old parent to the new one.
        /// Unhooking the old parent first stops a detached parent from still calling back into this
        /// view.
        /// </summary>
        protected override void HandleParentVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            base.HandleParentVisualChanged(refOldValue, refNewValue);

            if (refOldValue is IFWContainableVisualVM)
            {
                (refOldValue as IFWContainableVisualVM).ContainerInterfaceChanged -= OnContainerInterfaceChanged;
            }

            if (refNewValue is IFWContainableVisualVM)
            {
                (refNewValue as IFWContainableVisualVM).ContainerInterfaceChanged += OnContainerInterfaceChanged;
            }
        }

        /// <summary>
        /// Copies the container's four button colours into WPF colours for binding, one ARGB
        /// channel at a time. With a null container, the previous colours are kept.
        /// </summary>
        private void UpdateColorsForBinding(IFWPinnableScatterViewContainerVM refPinnableContainerVM = null)
        {
            if (refPinnableContainerVM != null)
            {
                ContainerButtonsBackgroundColor = System.Windows.Media.Color.FromArgb(
                    refPinnableContainerVM.DisplayButtonsFillColor.A, 
                    refPinnableContainerVM.DisplayButtonsFillColor.R,
                    refPinnableContainerVM.DisplayButtonsFillColor.G,
                    refPinnableContainerVM.DisplayButtonsFillColor.B);

                ContainerButtonsBorderColor = System.Windows.Media.Color.FromArgb(
                    refPinnableContainerVM.DisplayButtonsOutlineColor.A,
                    refPinnableContainerVM.DisplayButtonsOutlineColor.R,
                    refPinnableContainerVM.DisplayButtonsOutlineColor.G,
                    refPinnableContainerVM.DisplayButtonsOutlineColor.B);

                ContainerButtonsPressedColor = System.Windows.Media.Color.FromArgb(
                    refPinnableContainerVM.DisplayButtonsPressedColor.A,
                    refPinnableContainerVM.DisplayButtonsPressedColor.R,
                    refPinnableContainerVM.DisplayButtonsPressedColor.G,
                    refPinnableContainerVM.DisplayButtonsPressedColor.B);

                ContainerButtonsCheckedColor = System.Windows.Media.Color.FromArgb(
                    refPinnableContainerVM.DisplayButtonsCheckedColor.A,
                    refPinnableContainerVM.DisplayButtonsCheckedColor.R,
                    refPinnableContainerVM.DisplayButtonsCheckedColor.G,
                    refPinnableContainerVM.DisplayButtonsCheckedColor.B);
            }
        }
        #endregion

        #region ConfigurationModel
        /// <summary>
        /// Pushes the styled icons into the annotation configuration and the four stroke tools. It
        /// must run again after any icon property changes, because the targets hold copies set
        /// here.
        /// </summary>
        private void UpdateDrawingToolsIcons()
        {
            (AnnotationConfiguration as IFWAnnotationConfiguration).DrawingToolsIcon = DrawingToolsIcon;
            (AnnotationConfiguration as IFWAnnotationConfiguration).DrawingToolsIconActivated = DrawingToolsIconActivated;

            // Stroke icons are stored as strings, so each icon value is converted with ToString
            // here.
            m_refPenStroke.StrokeIcon = AnnotationPenIcon.ToString();
            m_refPenStroke.SelectedStrokeIcon = AnnotationPenIconSelected.ToString();
            m_refHighlighterStroke.StrokeIcon = AnnotationHighlighterIcon.ToString();
            m_refHighlighterStroke.SelectedStrokeIcon = AnnotationHighlighterIconSelected.ToString();
            m_refBrushLightStroke.StrokeIcon = AnnotationBrushLightIcon.ToString();
            m_refBrushLightStroke.SelectedStrokeIcon = AnnotationBrushLightIconSelected.ToString();
            m_refBrushLargeStroke.StrokeIcon = AnnotationBrushLargeIcon.ToString();
            m_refBrushLargeStroke.SelectedStrokeIcon = AnnotationBrushLargeIconSelected.ToString();
            (AnnotationConfiguration as IFWAnnotationConfiguration).EraserIcon = AnnotationEraserIcon;
            (AnnotationConfiguration as IFWAnnotationConfiguration).EraserIconSelected = AnnotationEraserIconSelected;       
            (AnnotationConfiguration as IFWAnnotationConfiguration).WipeIcon = AnnotationWipeIcon;
            (AnnotationConfiguration as IFWAnnotationConfiguration).TakeSnapshotIcon = AnnotationTakeSnapshotIcon;
        }
        #endregion
    }
}
