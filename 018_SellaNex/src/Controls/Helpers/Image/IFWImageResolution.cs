/*
 * Names the image resolution levels. Their values rise from VeryLow at 128 to VeryHigh at 4096,
 * with Custom at 1 and Original at int.MaxValue.
 */
namespace SellaNex.Controls.Helpers.Image
{
    public enum IFWImageResolution
    {
        Custom = 1,
        VeryLow = 128,
        Low = 512,
        Medium = 1024,
        High = 2048,
        VeryHigh = 4096,
        Original = int.MaxValue
    }
}
