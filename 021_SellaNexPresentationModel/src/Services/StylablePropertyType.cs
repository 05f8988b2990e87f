namespace SellaNex.Presentation.Model.Services
{
    /// <summary>
    /// Kinds used to filter stylable properties.
    /// </summary>
    public enum StylablePropertyType
    {
        /// <summary>
        /// Display, control, tool and drawing tool properties are styled apart.
        /// </summary>
        Display,
        Control,
        Tool,
        DrawingTool,
        // Names the callers give their own style toggles and the style window's tool-button tab
        BACKGROUND,
        LABEL,
        TITLE,
        Image,
        Flash,
        Movable,
        Custom,
        SpaceView,
        AppMenuProperty,
        SlidersBarsProperty
    }
}
