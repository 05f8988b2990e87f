/*
 * Builds the saturation/value square for a hue colour as an Rgb24 bitmap, and maps between points
 * and colours in that square. Each row blends from a grey on the left to hColor on the right, and
 * both ends darken by the same factor as the row moves down. GetColor applies the same formula at
 * one point. GetPosition goes the other way through HSV, putting saturation on X and value,
 * inverted, on Y.
 */
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;

namespace SellaNex.Composer.Controls.Utilities
{
    /// <summary>
    /// ColorMap étant le plan teinté d'une couleur définie.
    /// Cette classe fournit l'image par rapport à une teinte de référence et 
    /// la couleur résidente dans les coordonnées spécifiées
    /// </summary>
    internal class ColorMapData
    {
        #region Constructeurs

        public ColorMapData()
        {

        }

        #endregion

        #region Méthodes

        public Image GetColorMap(Color hColor, int width, int height)
        {
            PixelFormat pf = PixelFormats.Rgb24;

            // Each pixel is 3 bytes, so the stride is width × 3 and the buffer has no row padding.
            int rawStride = (width * pf.BitsPerPixel) / 8;
            byte[] rawImage = new byte[rawStride * height];

            int j = -1;
            int i = -1;

            Color sideDownColor = Color.FromRgb(0, 0, 0);
            Color sideUpColor = Color.FromRgb(0, 0, 0);

            // index advances one pixel at a time, and each multiple of rawStride starts a new row
            // i with its two row-end colours.
            for (int index = 0; index < rawImage.Length; index += 3)
            {
                // Si la rangée est complétement remplie allons à une autre rangée et réinitialisons la position d'encodage
                if (index % rawStride == 0)
                {
                    i++;
                    j = -1;

                    // Row i uses i/height, so the top row runs from white to hColor and the last
                    // row reaches only (height−1)/height, never quite black. Example: height 100
                    // and row 50 give a left end of 255 − 127.5, truncated to 127.
                    double heightPosition = i / (double)height;

                    sideDownColor.R = (byte)(255 + heightPosition * -255);
                    sideDownColor.G = (byte)(255 + heightPosition * -255);
                    sideDownColor.B = (byte)(255 + heightPosition * -255);

                    sideUpColor.R = (byte)(hColor.R + heightPosition * -hColor.R);
                    sideUpColor.G = (byte)(hColor.G + heightPosition * -hColor.G);
                    sideUpColor.B = (byte)(hColor.B + heightPosition * -hColor.B);
                }

                // encodement du pixel courant
                j++;

                // Column j uses j/width, so the rightmost pixel stops just short of sideUpColor.
                double widthPosition = j / (double)width;

                // Example with hColor red, row 0 and width 200: pixel 100 has G = 255 + 0.5 × (0 −
                // 255) = 127.5, which truncates to 127.
                rawImage[index] = (byte)(sideDownColor.R + widthPosition * (sideUpColor.R - sideDownColor.R));
                rawImage[index + 1] = (byte)(sideDownColor.G + widthPosition * (sideUpColor.G - sideDownColor.G));
                rawImage[index + 2] = (byte)(sideDownColor.B + widthPosition * (sideUpColor.B - sideDownColor.B));
            }

            BitmapSource bitmapSource = BitmapSource.Create(width, height, 96, 96, pf, null, rawImage, rawStride);

            // Stretch is Fill, so the fixed-size bitmap scales to whatever size the image is
            // displayed at.
            Image img = new Image() { Stretch = System.Windows.Media.Stretch.Fill };
            img.Source = bitmapSource;
            
            return img;
        }

        public Color GetColor(Color hColor, Point position, int width, int height)
        {
            Color sideDownColor = Color.FromRgb(0, 0, 0);
            Color sideUpColor = Color.FromRgb(0, 0, 0);
            Color selectedColor = Color.FromRgb(0, 0, 0);

            // The formula matches GetColorMap, so (0,0) gives white and Y equal to height gives
            // black.
            double heightPosition = (double)position.Y / height;

            sideDownColor.R = (byte)(255 + heightPosition * -255);
            sideDownColor.G = (byte)(255 + heightPosition * -255);
            sideDownColor.B = (byte)(255 + heightPosition * -255);

            sideUpColor.R = (byte)(hColor.R + heightPosition * -hColor.R);
            sideUpColor.G = (byte)(hColor.G + heightPosition * -hColor.G);
            sideUpColor.B = (byte)(hColor.B + heightPosition * -hColor.B);

            double widthPosition = (double)position.X / width;

            selectedColor.R = (byte)(sideDownColor.R + widthPosition * (sideUpColor.R - sideDownColor.R));
            selectedColor.G = (byte)(sideDownColor.G + widthPosition * (sideUpColor.G - sideDownColor.G));
            selectedColor.B = (byte)(sideDownColor.B + widthPosition * (sideUpColor.B - sideDownColor.B));

            return selectedColor;
        }

        /// <summary>
        /// hColor receives H2Rgb of the selected colour's hue. Y is inverted so that value 1 sits
        /// at the top. Example: width 200, height 100, S 0.25 and V 0.8 give (50, 20).
        /// </summary>
        public Point GetPosition(out Color hColor, int width, int height, Color selectedColor)
        {
            Point p = new Point();
            HSV hsv = RgbToHsvConvertHelper.Rgb2Hsv(selectedColor);

            hColor = RgbToHsvConvertHelper.H2Rgb(hsv.H);
            p.X = hsv.S * width;
            p.Y = height - (hsv.V * height);

            return p;
        }

        #endregion
    }
}
