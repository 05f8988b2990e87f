/*
 * Declares a callback signature that receives a BitmapImage together with an IFWImageResolution
 * value.
 */
using System.Windows.Media.Imaging;

namespace SellaNex.Controls.Helpers.Image
{
    public delegate void RequestBitmapFinalizer(BitmapImage bitmap, IFWImageResolution resolution);
}
