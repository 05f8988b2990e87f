// Stands in for Microsoft.DeepZoomTools.ImageCreator of the Deep Zoom tools: turns one image into
// a Deep Zoom image, i.e. "<name>.dzi" and the folder "<name>_files" holding one folder per level
// (0 = 1x1 pixel, the last one = full size, each level half the size of the next) of JPEG tiles
// named "<column>_<row>.jpg", drawn with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.DeepZoomTools
{
    public class ImageCreator
    {
        /// <summary>
        /// Tile size and overlap are fixed here, and Create always writes JPEG tiles, while the
        /// real ImageCreator lets callers set them through its TileSize, TileOverlap and TileFormat
        /// properties.
        /// </summary>
        private const int c_nTileSize = 256;
        private const int c_nTileOverlap = 1;
        private static readonly XNamespace s_refDeepZoomNamespace = "http://schemas.microsoft.com/deepzoom/2008";

        /// <summary>
        /// Writes the Deep Zoom image of the source image at the destination (.dzi) path.
        /// </summary>
        public void Create(string strSourceImage, string strDestination)
        {
            string strDestinationPath = Path.GetFullPath(strDestination);
            string strFilesFolder = Path.Combine(Path.GetDirectoryName(strDestinationPath),
                                                 Path.GetFileNameWithoutExtension(strDestinationPath) + "_files");

            int nWidth, nHeight;
            Bitmap refLevelBitmap;
            using (Image refSource = Image.FromFile(strSourceImage))
            {
                nWidth = refSource.Width;
                nHeight = refSource.Height;
                refLevelBitmap = Resize(refSource, nWidth, nHeight);
            }

            int nMaxLevel = (int)Math.Ceiling(Math.Log(Math.Max(nWidth, nHeight), 2));
            try
            {
                // From the full size down, each level drawn from the one above it
                for (int nLevel = nMaxLevel; nLevel >= 0; nLevel--)
                {
                    double dScale = Math.Pow(0.5, nMaxLevel - nLevel);
                    int nLevelWidth = Math.Max(1, (int)Math.Ceiling(nWidth * dScale));
                    int nLevelHeight = Math.Max(1, (int)Math.Ceiling(nHeight * dScale));

                    if (refLevelBitmap.Width != nLevelWidth || refLevelBitmap.Height != nLevelHeight)
                    {
                        Bitmap refSmaller = Resize(refLevelBitmap, nLevelWidth, nLevelHeight);
                        refLevelBitmap.Dispose();
                        refLevelBitmap = refSmaller;
                    }

                    WriteTiles(refLevelBitmap, Path.Combine(strFilesFolder, nLevel.ToString()));
                }
            }
            finally
            {
                refLevelBitmap.Dispose();
            }

            new XDocument(
                new XElement(s_refDeepZoomNamespace + "Image",
                    new XAttribute("TileSize", c_nTileSize),
                    new XAttribute("Overlap", c_nTileOverlap),
                    new XAttribute("Format", "jpg"),
                    new XElement(s_refDeepZoomNamespace + "Size",
                        new XAttribute("Width", nWidth),
                        new XAttribute("Height", nHeight))))
                .Save(strDestinationPath);
        }

        private static Bitmap Resize(Image refSource, int nWidth, int nHeight)
        {
            Bitmap refBitmap = new Bitmap(nWidth, nHeight, PixelFormat.Format24bppRgb);
            using (Graphics refGraphics = Graphics.FromImage(refBitmap))
            {
                refGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                refGraphics.DrawImage(refSource, new Rectangle(0, 0, nWidth, nHeight));
            }
            return refBitmap;
        }

        // Tiles overlap their neighbours by c_nTileOverlap pixels on each inner side
        private static void WriteTiles(Bitmap refLevelBitmap, string strLevelFolder)
        {
            Directory.CreateDirectory(strLevelFolder);

            int nColumns = (refLevelBitmap.Width + c_nTileSize - 1) / c_nTileSize;
            int nRows = (refLevelBitmap.Height + c_nTileSize - 1) / c_nTileSize;
            for (int nColumn = 0; nColumn < nColumns; nColumn++)
            {
                for (int nRow = 0; nRow < nRows; nRow++)
                {
                    int nX = nColumn * c_nTileSize - (nColumn == 0 ? 0 : c_nTileOverlap);
                    int nY = nRow * c_nTileSize - (nRow == 0 ? 0 : c_nTileOverlap);
                    int nTileWidth = Math.Min(c_nTileSize + (nColumn == 0 ? 1 : 2) * c_nTileOverlap, refLevelBitmap.Width - nX);
                    int nTileHeight = Math.Min(c_nTileSize + (nRow == 0 ? 1 : 2) * c_nTileOverlap, refLevelBitmap.Height - nY);

                    using (Bitmap refTile = new Bitmap(nTileWidth, nTileHeight, PixelFormat.Format24bppRgb))
                    {
                        using (Graphics refGraphics = Graphics.FromImage(refTile))
                        {
                            refGraphics.DrawImage(refLevelBitmap, new Rectangle(0, 0, nTileWidth, nTileHeight),
                                                  new Rectangle(nX, nY, nTileWidth, nTileHeight), GraphicsUnit.Pixel);
                        }
                        refTile.Save(Path.Combine(strLevelFolder, nColumn + "_" + nRow + ".jpg"), ImageFormat.Jpeg);
                    }
                }
            }
        }
    }
}
