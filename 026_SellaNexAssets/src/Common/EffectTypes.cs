/*
 * Numbered kinds of visual effect, with None = 0 as the default value.
 */
namespace SellaNex.Assets.Common
{
    public enum EffectTypes
    {
        None = 0,
        Blur = 1,
        ColorKeyAlpha = 2,
        GrowablePoissonDisk = 3,
        Monochrome = 4,
        ZoomBlur = 5,
    }
}
