/*
 * Extension methods for stepping an image resolution one level down, and for testing a resolution
 * against a width and height.
 */
namespace SellaNex.Controls.Helpers.Image
{
    public static class IFWImageResolutionExtensions
    {
        public static IFWImageResolution GetLowerResolution(this IFWImageResolution resolution)
        {
            var eLowerResolution = IFWImageResolution.VeryLow;

            // VeryLow throws. Any value not listed in the switch, such as Original or Custom,
            // falls through and returns VeryLow.
            switch (resolution)
            {
                case IFWImageResolution.VeryLow:
                    throw new System.InvalidOperationException("Can't get lower resolution!");
                case IFWImageResolution.Low:
                    eLowerResolution = IFWImageResolution.VeryLow;
                    break;
                case IFWImageResolution.Medium:
                    eLowerResolution = IFWImageResolution.Low;
                    break;
                case IFWImageResolution.High:
                    eLowerResolution = IFWImageResolution.Medium;
                    break;
                case IFWImageResolution.VeryHigh:
                    eLowerResolution = IFWImageResolution.High;
                    break;
            }
                return eLowerResolution;
        }

        /// <summary>
        /// Checks if the required resolution is worse than the given size.
        /// </summary>
        /// <param name="resolution">Required resolution.</param>
        ///   <param name="width">Width on [0;1].</param>
        ///   <param name="height">Height on [0;1].</param>
        public static bool IsLowerThanSize(this IFWImageResolution resolution, double width, double height)
        {
            if (resolution == IFWImageResolution.Original)
            {
                return false;
            }

            // The product width*height is compared with the resolution's integer value squared.
            // For example, with a value of 100, a 200 by 60 size gives 12000, which is at least
            // 10000, so the method returns true.
            var dblAspectRatio = width*height;
            long lngResolution = (int) resolution;
            var dblResolutionSquared = lngResolution*lngResolution;
            if (dblAspectRatio < dblResolutionSquared)
            {
                return false;
            }
            return true;
        }
    }
}
