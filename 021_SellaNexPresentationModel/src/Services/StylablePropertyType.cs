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
        DrawingTool
    }
}
