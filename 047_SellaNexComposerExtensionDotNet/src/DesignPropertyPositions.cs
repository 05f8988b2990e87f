/*
 * Each member's underlying value counts from 0 in declaration order, so inserting, removing or
 * reordering a member shifts the position of every member after it.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    // Positions of the sub-categories and properties the design view models declare in their property
    // structures: each value is the position shown in the properties panel, in the order the views list them.

    public enum DesignDefaultTextViewSubCategory { Text }

    /// <summary>
    /// Text is 0 and VerticalAlignment is 9. A property inserted after Bold would move Italic from
    /// 5 to 6.
    /// </summary>
    public enum DesignDefaultTextViewVMProperties { Text, Font, FontSize, FontColor, Bold, Italic, Underline, LineWrap, Alignment, VerticalAlignment }

    public enum DesignDefaultImageViewSubCategory { DrawingTools }

    public enum DesignDefaultImageViewVMProperties { ShowDrawingTools, AvailableColors, AvailableStrokes, ShowDrawingGrid, ShowDrawingLabel, DrawingLabel, EraseAllLabel, AnnotationVeilColor }

    public enum DesignDefaultObject3DViewVMSubCategory { Default3DModel }

    public enum DesignDefaultObject3DViewVMProperties { EnableCameras, XRotation, YRotation, ZRotation, Zoom, EnableLights, ShowCurtainShadows }

    public enum DesignDefaultRectangleViewVMProperties { BackgroundColor, BorderThickness, BorderColor, CornerRadius, Flat, IsShadowVisible }

    public enum DesignDefaultEllipseViewVMProperties { BackgroundColor, BorderThickness, BorderColor, Flat, IsShadowVisible }

    public enum DesignDefaultFlashViewVM_Subcategory { Flash }

    /// <summary>
    /// This top-level Flash enum is a distinct type from the member
    /// DesignDefaultFlashViewVM_Subcategory.Flash, even though the names match.
    /// </summary>
    public enum Flash { UseCustomRenderSize, RenderWidth, RenderHeight, IsTransparent, Autoplay, PlayLoop }

    /// <summary>
    /// The categories are listed first. Each nested enum named after a Category member gives the
    /// property positions inside that category.
    /// </summary>
    public static class ToggleButtonGeneratedProperty
    {
        public enum Category { ButtonState, Background, Text }

        public enum ButtonState { Enabled, IsChecked }

        public enum Background { BackgroundColor, OutlineColor, PressedVeilColor, CheckedVeilColor, Radius, Flat, Shadow }

        /// <summary>
        /// Text is both the enum and its first member, so Text.Text is position 0 and TextMargin is
        /// 10.
        /// </summary>
        public enum Text { Text, Font, FontSize, FontColor, Bold, Italic, Underline, LineWrap, TextHorizontalAlignment, TextVerticalAlignment, TextMargin }
    }

    /// <summary>
    /// ShowBorder is position 0 and ShowCurtainShadows is position 1 in the Document group.
    /// </summary>
    public static class AbstractDocumentGeneratedProperty
    {
        public enum Document { ShowBorder, ShowCurtainShadows }
    }
}
