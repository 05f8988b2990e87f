using System;

namespace SellaNex.Assets.Applications.DomainComponents
{
    /// <summary>
    /// A frame captured from a running Unity application: its width and height in pixels and its
    /// RGB bytes, three per pixel.
    /// </summary>
    public class CaptureReceivedEventArgs : EventArgs
    {
        public CaptureReceivedEventArgs(int nWidth, int nHeight, byte[] arrData)
        {
            Width = nWidth;
            Height = nHeight;
            Data = arrData;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public byte[] Data { get; private set; }
    }
}
