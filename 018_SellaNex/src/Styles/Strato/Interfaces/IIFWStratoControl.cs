/*
 * Sets the appearance properties of a Strato control. They are visibility flags for the shadow,
 * border and two volume layers, a corner radius, the widget, border and pressed-veil colors, and
 * the shadow's opacity, blur radius, depth, direction and color.
 */
using System.Windows.Media;

namespace SellaNex.Styles.Strato.Interfaces
{
    public interface IIFWStratoControl
    {
        #region Properties
        bool IsShadowVisible { get; set; }
        bool IsBorderVisible { get; set; }
        bool IsVolume1Visible { get; set; }
        bool IsVolume2Visible { get; set; }

        double CornerRadius { get; set; }

        Color WidgetColor { get; set; }
        Color BorderColor { get; set; }
        Color PressedVeilColor { get; set; }

        double ShadowOpacity { get; set; }
        double ShadowBlurRadius { get; set; }
        double ShadowDepth { get; set; }
        double ShadowDirection { get; set; }
        Color ShadowColor { get; set; }
        #endregion
    }
}
