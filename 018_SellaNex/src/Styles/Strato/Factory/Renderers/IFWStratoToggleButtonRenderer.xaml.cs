/*
 * Renders a Strato toggle button configuration offscreen into frozen bitmaps. A single instance of
 * this control, parented to a static Canvas, is reused for every render. RenderState locks it,
 * assigns the configuration as DataContext (which reruns UpdateArrow when the configuration
 * changes), and applies the pressed state, checked state and Front or Back plane. It then sizes
 * the control inside a 7-unit padding, forces layout and draws the canvas into a
 * RenderTargetBitmap. Render asks for all eight combinations of Normal/Pressed, unchecked/checked
 * and Front/Back, and packs them into an IFWStratoToggleButtonPreset; a slot is null when the
 * combination is skipped or fails.
 */
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.Styles.Strato.Factory.Configurations;
using SellaNex.Styles.Strato.Factory.Presets;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SellaNex.Styles.Strato.Factory.Renderers
{
    /// <summary>
    /// Interaction logic for IFWStratoToggleButtonRenderer.xaml
    /// </summary>
    public partial class IFWStratoToggleButtonRenderer : UserControl
    {
        #region Constructors
        /// <summary>
        /// Builds the shared offscreen renderer once. The renderer is added to the canvas so that
        /// drawing the canvas draws it, and both objects are kept for every later RenderState call.
        /// </summary>
        static IFWStratoToggleButtonRenderer()
        {
            // Initialize static vars
            s_refCanvas = new Canvas(); s_refRenderer = new IFWStratoToggleButtonRenderer();
            s_refCanvas.Children.Add(s_refRenderer);
        }

        /// <summary>
        /// Hooking DataContextChanged keeps the arrow's dock side, margin and rotation matched to
        /// whichever configuration is assigned.
        /// </summary>
        public IFWStratoToggleButtonRenderer()
        {
            InitializeComponent();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }
        #endregion

        #region Methods
        protected void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateArrow();
        }

        /// <summary>
        /// Only "Normal" and "Pressed" change anything, and both reset LayoutRoot opacity to 1. Any
        /// other name leaves the previous render's veil setting in place. Hidden keeps the veil's
        /// layout space, unlike Collapsed.
        /// </summary>
        protected void SetStateProperties(string strStateName)
        {
            if (strStateName == "Normal")
            {
                VoilePressed.Visibility = Visibility.Hidden; LayoutRoot.Opacity = 1f;
            }
            else if (strStateName == "Pressed")
            {
                VoilePressed.Visibility = Visibility.Visible; LayoutRoot.Opacity = 1f;
            }
        }

        /// <summary>
        /// The checked veil and the checked arrow show only when checked, and the unchecked arrow
        /// only when unchecked. Exactly one arrow element is therefore set visible; the others are
        /// collapsed out of layout.
        /// </summary>
        protected void SetCheckProperties(bool bIsChecked)
        {
            VoileChecked.Visibility = (bIsChecked) ? Visibility.Visible : Visibility.Collapsed;
            ArrowChecked.Visibility = (bIsChecked) ? Visibility.Visible : Visibility.Collapsed;
            ArrowUnchecked.Visibility = (!bIsChecked) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Does nothing unless the DataContext is an IFWStratoToggleButtonConfiguration. For each
        /// Dock side, grdArrow is docked there and given a -5 margin on that side only, pulling it
        /// 5 units outward. It is then rotated clockwise: 0 degrees for Left, 90 for Top, 180 for
        /// Right and 270 for Bottom.
        /// </summary>
        protected void UpdateArrow()
        {
            IFWStratoToggleButtonConfiguration refConfiguration = this.DataContext as IFWStratoToggleButtonConfiguration;

            if (refConfiguration != null)
            {
                if (refConfiguration.ArrowDirection == Dock.Left)
                {
                    DockPanel.SetDock(grdArrow, Dock.Left);
                    grdArrow.Margin = new Thickness(-5f, 0f, 0f, 0f);
                    grdArrow.RenderTransform = new RotateTransform(0f);
                }
                else if (refConfiguration.ArrowDirection == Dock.Right)
                {
                    DockPanel.SetDock(grdArrow, Dock.Right);
                    grdArrow.Margin = new Thickness(0f, 0f, -5f, 0f);
                    grdArrow.RenderTransform = new RotateTransform(180f);
                }
                else if (refConfiguration.ArrowDirection == Dock.Top)
                {
                    DockPanel.SetDock(grdArrow, Dock.Top);
                    grdArrow.Margin = new Thickness(0f, -5f, 0f, 0f);
                    grdArrow.RenderTransform = new RotateTransform(90f);
                }
                else if (refConfiguration.ArrowDirection == Dock.Bottom)
                {
                    DockPanel.SetDock(grdArrow, Dock.Bottom);
                    grdArrow.Margin = new Thickness(0f, 0f, 0f, -5f);
                    grdArrow.RenderTransform = new RotateTransform(270f);
                }
            }
        }

        #region Rendering
        /// <summary>
        /// Fills the preset in this order: unchecked Front Normal, then unchecked Front Pressed,
        /// then unchecked Back Normal, then unchecked Back Pressed, then the same four checked.
        /// Each call locks separately, and any slot may be null.
        /// </summary>
        public static IFWStratoToggleButtonPreset Render(IFWStratoToggleButtonConfiguration refConfiguration)
        {
            IFWStratoToggleButtonPreset refPreset = new IFWStratoToggleButtonPreset(refConfiguration, IFWStratoToggleButtonRenderer.RenderState(refConfiguration, "Normal", false, "Front"),
                                                                                                      IFWStratoToggleButtonRenderer.RenderState(refConfiguration, "Pressed", false, "Front"),
                                                                                                      IFWStratoToggleButtonRenderer.RenderState(refConfiguration, "Normal", false, "Back"),
                                                                                                      IFWStratoToggleButtonRenderer.RenderState(refConfiguration, "Pressed", false, "Back"),
                                                                                                      IFWStratoToggleButtonRenderer.RenderState(refConfiguration, "Normal", true, "Front"),
                                                                                                      IFWStratoToggleButtonRenderer.RenderState(refConfiguration, "Pressed", true, "Front"),
                                                                                                      IFWStratoToggleButtonRenderer.RenderState(refConfiguration, "Normal", true, "Back"),
                                                                                                      IFWStratoToggleButtonRenderer.RenderState(refConfiguration, "Pressed", true, "Back"));

            return refPreset;
        }

        /// <summary>
        /// Returns null for combinations that IsSignificantStateBitmap rejects, and after logging
        /// any exception.
        /// </summary>
        protected static BitmapSource RenderState(IFWStratoToggleButtonConfiguration refConfiguration, string strStateName, bool bIsChecked, string strPlaneName)
        {
            if (!IFWStratoToggleButtonRenderer.IsSignificantStateBitmap(refConfiguration, strStateName, bIsChecked, strPlaneName))
                return null;

            // Serializes use of the single shared renderer and canvas. Every step below mutates
            // them, so two renders interleaving would mix one configuration's settings into the
            // other's bitmap.
            lock (IFWStratoToggleButtonRenderer.s_refRenderer)
            {
                // Declared outside the try so the catch can log the image size reached. The values
                // are still 0 if the failure comes before they are computed.
                Size refRenderSize = new Size();
                int nImageWidth = 0;
                int nImageHeight = 0;

                try
                {
                    // Assigning the configuration raises DataContextChanged only when it differs
                    // from the last one. That updates the arrow placement before the state and
                    // check flags are set.
                    IFWStratoToggleButtonRenderer.s_refRenderer.DataContext = refConfiguration;
                    IFWStratoToggleButtonRenderer.s_refRenderer.SetStateProperties(strStateName);
                    IFWStratoToggleButtonRenderer.s_refRenderer.SetCheckProperties(bIsChecked);

                    // Front and Back each show their plane and hide the other. Any other plane
                    // name keeps whatever the previous render left.
                    if (strPlaneName == "Front")
                    {
                        IFWStratoToggleButtonRenderer.s_refRenderer.Front.Visibility = Visibility.Visible;
                        IFWStratoToggleButtonRenderer.s_refRenderer.Back.Visibility = Visibility.Hidden;
                    }
                    else if (strPlaneName == "Back")
                    {
                        IFWStratoToggleButtonRenderer.s_refRenderer.Front.Visibility = Visibility.Hidden;
                        IFWStratoToggleButtonRenderer.s_refRenderer.Back.Visibility = Visibility.Visible;
                    }

                    Size refOriginalSize = new Size(refConfiguration.Width, refConfiguration.Height);
                    Size refUniformRatio = IFWVisualHelper.ComputeUniformRatio(refOriginalSize, new Size(500f, 500f));

                    // Scales down only when the helper's width ratio is below 1, applying the
                    // width and height ratios separately; otherwise the configured size is kept.
                    // For example, ratios of 0.5 and 0.5 render a 1000 by 400 configuration at 500
                    // by 200.
                    if (refUniformRatio.Width < 1f)
                        refRenderSize = new Size(refConfiguration.Width * refUniformRatio.Width, refConfiguration.Height * refUniformRatio.Height);
                    else
                        refRenderSize = refOriginalSize;

                    // Clamping keeps zero or negative configured sizes at 1 unit, so the bitmap is
                    // never empty.
                    refRenderSize.Width = Math.Max(refRenderSize.Width, 1f);
                    refRenderSize.Height = Math.Max(refRenderSize.Height, 1f);

                    // Truncates and adds 14, giving a 7-unit band on each side that matches the
                    // Canvas offsets below. For example, 120.6 by 40 yields a 134 by 54 image.
                    nImageWidth = (int)refRenderSize.Width + 14;
                    nImageHeight = (int)refRenderSize.Height + 14;

                    // Widget color
                    IFWStratoToggleButtonRenderer.s_refRenderer.Couleur.RadiusX = refConfiguration.CornerRadius;
                    IFWStratoToggleButtonRenderer.s_refRenderer.Couleur.RadiusY = refConfiguration.CornerRadius;
                    IFWStratoToggleButtonRenderer.s_refRenderer.Couleur.Fill = new SolidColorBrush(refConfiguration.WidgetColor);

                    // Front and back views background
                    IFWStratoToggleButtonRenderer.s_refRenderer.Volume2.RadiusX = refConfiguration.CornerRadius;
                    IFWStratoToggleButtonRenderer.s_refRenderer.Volume2.RadiusY = refConfiguration.CornerRadius;
                    IFWStratoToggleButtonRenderer.s_refRenderer.Volume2.Visibility = (refConfiguration.IsVolume2Visible) ? Visibility.Visible : Visibility.Collapsed;
                    // Volume1's radius is 0.5 below CornerRadius and Cerclage's is 0.5 above it. A
                    // radius of 4 therefore gives 3.5 for Volume1, 4 for the other layers and 4.5
                    // for the border.
                    IFWStratoToggleButtonRenderer.s_refRenderer.Volume1.RadiusX = refConfiguration.CornerRadius - 0.5f;
                    IFWStratoToggleButtonRenderer.s_refRenderer.Volume1.RadiusY = refConfiguration.CornerRadius - 0.5f;
                    IFWStratoToggleButtonRenderer.s_refRenderer.Volume1.Visibility = (refConfiguration.IsVolume1Visible) ? Visibility.Visible : Visibility.Collapsed;

                    // Border color
                    IFWStratoToggleButtonRenderer.s_refRenderer.Cerclage.CornerRadius = new CornerRadius(refConfiguration.CornerRadius + 0.5f);
                    IFWStratoToggleButtonRenderer.s_refRenderer.Cerclage.Visibility = (refConfiguration.IsBorderVisible) ? Visibility.Visible : Visibility.Collapsed;
                    IFWStratoToggleButtonRenderer.s_refRenderer.Cerclage.BorderBrush = new SolidColorBrush(refConfiguration.BorderColor);

                    // Checked veil
                    IFWStratoToggleButtonRenderer.s_refRenderer.VoileChecked.RadiusX = refConfiguration.CornerRadius;
                    IFWStratoToggleButtonRenderer.s_refRenderer.VoileChecked.RadiusY = refConfiguration.CornerRadius;
                    IFWStratoToggleButtonRenderer.s_refRenderer.VoileChecked.Fill = new SolidColorBrush(refConfiguration.CheckedVeilColor);

                    // Pressed veil
                    IFWStratoToggleButtonRenderer.s_refRenderer.VoilePressed.RadiusX = refConfiguration.CornerRadius;
                    IFWStratoToggleButtonRenderer.s_refRenderer.VoilePressed.RadiusY = refConfiguration.CornerRadius;
                    IFWStratoToggleButtonRenderer.s_refRenderer.VoilePressed.Fill = new SolidColorBrush(refConfiguration.PressedVeilColor);

                    // Arrow
                    IFWStratoToggleButtonRenderer.s_refRenderer.grdArrow.Visibility = (refConfiguration.IsArrowVisible) ? Visibility.Visible : Visibility.Collapsed;

                    RenderTargetBitmap refRenderBitmap = null;
                    // At 96 DPI one layout unit is one pixel, so the bitmap is exactly nImageWidth
                    // by nImageHeight pixels. Pbgra32 keeps an alpha channel, so the padding stays
                    // transparent.
                    if (IFWMathHelper.IsValidNumeric(nImageWidth) && IFWMathHelper.IsValidNumeric(nImageHeight))
                        refRenderBitmap = new RenderTargetBitmap(nImageWidth, nImageHeight, 96f, 96f, PixelFormats.Pbgra32);

                    IFWStratoToggleButtonRenderer.s_refCanvas.Width = nImageWidth;
                    IFWStratoToggleButtonRenderer.s_refCanvas.Height = nImageHeight;

                    // Places the renderer at 7,7 inside a canvas the size of the image, filling
                    // the area inside the padding.
                    Canvas.SetLeft(IFWStratoToggleButtonRenderer.s_refRenderer, 7f);
                    Canvas.SetTop(IFWStratoToggleButtonRenderer.s_refRenderer, 7f);
                    IFWStratoToggleButtonRenderer.s_refRenderer.Width = refRenderSize.Width;
                    IFWStratoToggleButtonRenderer.s_refRenderer.Height = refRenderSize.Height;
                    // The canvas has no window or parent, so layout never runs on its own.
                    // Measure, Arrange and UpdateLayout force it, so the render reflects the sizes
                    // and visibilities just set.
                    IFWStratoToggleButtonRenderer.s_refCanvas.Measure(new Size(nImageWidth, nImageHeight));
                    IFWStratoToggleButtonRenderer.s_refCanvas.Arrange(new Rect(0f, 0f, nImageWidth, nImageHeight));
                    IFWStratoToggleButtonRenderer.s_refCanvas.UpdateLayout();

                    refRenderBitmap.Render(IFWStratoToggleButtonRenderer.s_refCanvas);
                    // Freezing makes the bitmap immutable, so it can be kept in the preset and
                    // read from other threads.
                    refRenderBitmap.Freeze();

                    return refRenderBitmap;
                }
                catch (Exception e)
                {
                    // Logs the image size, state, plane and message. Returning null empties only
                    // this slot instead of aborting the whole Render call.
                    IFWLoggerHelper.WriteErrorEntry(null, "IFWStratoToggleButtonRenderer::RenderState:\nnImageWidth: " + nImageWidth + ", nImageHeight: " + nImageHeight + "\nstrStateName: " + strStateName + ", strPlaneName: " + strPlaneName + "\n" + e.Message);

                    return null;
                }
            }
        }

        /// <summary>
        /// With the arrow visible, every combination is rendered. Otherwise Back-plane and Pressed
        /// combinations are rendered, and the rest only when checked. Of Render's eight requests,
        /// only unchecked Normal Front is then skipped, leaving seven.
        /// </summary>
        private static bool IsSignificantStateBitmap(IFWStratoToggleButtonConfiguration refConfiguration, string strStateName, bool bIsChecked, string strPlaneName)
        {
            if (refConfiguration.IsArrowVisible)
                return true;

            if (strPlaneName == "Back" || strStateName == "Pressed")
                return true;

            return bIsChecked;
        }
        #endregion

        #endregion

        #region Static Vars
        /// <summary>
        /// Shared host and renderer, created in the static constructor and guarded by RenderState's
        /// lock. The canvas is resized on each render to the padded image size.
        /// </summary>
        protected static Canvas s_refCanvas;
        protected static IFWStratoToggleButtonRenderer s_refRenderer;
        #endregion
    }
}
