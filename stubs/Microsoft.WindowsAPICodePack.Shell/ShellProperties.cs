// Stands in for Microsoft.WindowsAPICodePack.Shell.PropertySystem.ShellProperties of the Windows
// API Code Pack: the property store of a shell item. This stand-in reads the image properties
// (System.Image.HorizontalSize, System.Image.VerticalSize, System.Photo.Orientation) from the
// file itself; other properties have no value.
using System;
using System.Drawing;
using System.Linq;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellProperties
    {
        private const int ExifOrientationTag = 0x0112;

        private readonly string m_strPath;
        private bool m_bImageRead;
        private uint? m_nWidth;
        private uint? m_nHeight;
        private ushort? m_nOrientation;

        internal ShellProperties(string path)
        {
            m_strPath = path;
        }

        public IShellProperty GetProperty(string canonicalName)
        {
            object value = null;
            switch (canonicalName)
            {
                case "System.Image.HorizontalSize":
                    ReadImage();
                    value = m_nWidth;
                    break;
                case "System.Image.VerticalSize":
                    ReadImage();
                    value = m_nHeight;
                    break;
                case "System.Photo.Orientation":
                    ReadImage();
                    value = m_nOrientation;
                    break;
            }
            return new ShellProperty(canonicalName, value);
        }

        private void ReadImage()
        {
            if (m_bImageRead)
            {
                return;
            }
            m_bImageRead = true;

            try
            {
                // GDI+ opens the whole file to read its size and orientation, where the Code Pack
                // reads these values from the Windows property store.
                using (Image image = Image.FromFile(m_strPath))
                {
                    m_nWidth = (uint)image.Width;
                    m_nHeight = (uint)image.Height;
                    if (image.PropertyIdList.Contains(ExifOrientationTag))
                    {
                        byte[] bytes = image.GetPropertyItem(ExifOrientationTag).Value;
                        if (bytes != null && bytes.Length >= 2)
                        {
                            m_nOrientation = BitConverter.ToUInt16(bytes, 0);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Not an image: the image properties have no value.
            }
        }
    }
}
