/*
 * Names two color picker modes; each carries a Description attribute holding its display label.
 */
using System.ComponentModel;

namespace SellaNex.Composer.Controls
{
    public enum ColorPickerStates
    {
        [Description("Red / Green / Blue")]
        RedGreenBlue = 0,
        [Description("Hue / Saturation / Brightness")]
        HueSaturationValue = 1
    }
}
