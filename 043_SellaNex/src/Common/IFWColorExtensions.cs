/*
 * Converts an IFWColor to a WPF Color by copying its alpha, red, green and blue channels into a
 * new Color value.
 */
using System.Windows.Media;

namespace SellaNex.Common
{
    /// <summary>
    /// Provides extensions to IFWColor
    /// </summary>
    public static class IFWColorExtensions
    {
        #region methods
        public static Color ToColor(this IFWColor value)
        {
            return new Color
            {
                A = value.A,
                R = value.R,
                G = value.G,
                B = value.B
            };
        }

        #endregion methods
    }
}
