// Stands in for the nVLC Declarations namespace: logger contract, factory contract, media states,
// frame formats and the memory renderers that hand decoded frames to the application.
using System;
using System.Drawing;

namespace Declarations
{
    public interface ILogger
    {
        void Debug(string debug);
        void Info(string info);
        void Warning(string warn);
        void Error(string error);
    }

    public interface IMediaPlayerFactory : IDisposable
    {
        T CreatePlayer<T>() where T : Players.IPlayer;
        T CreateMedia<T>(string input, params string[] options) where T : Media.IMedia;
    }

    public enum MediaState
    {
        NothingSpecial,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Ended,
        Error
    }

    public enum ChromaType
    {
        RV15,
        RV16,
        RV24,
        RV32,
        RGBA,
        YUY2,
        UYVY,
        I420,
        NV12,
        J420
    }

    /// <summary>
    /// Frame size and pixel layout asked of the decoder.
    /// </summary>
    public class BitmapFormat
    {
        public BitmapFormat(int width, int height, ChromaType chroma)
        {
            Width = width;
            Height = height;
            Chroma = chroma;
            BitsPerPixel = GetBitsPerPixel(chroma);
            Pitch = Width * BitsPerPixel / 8;
            ImageSize = Pitch * Height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public ChromaType Chroma { get; private set; }
        public int BitsPerPixel { get; private set; }
        public int Pitch { get; private set; }
        public int ImageSize { get; private set; }

        private static int GetBitsPerPixel(ChromaType chroma)
        {
            switch (chroma)
            {
                case ChromaType.RV15:
                case ChromaType.RV16:
                case ChromaType.YUY2:
                case ChromaType.UYVY:
                    return 16;
                case ChromaType.RV24:
                    return 24;
                case ChromaType.I420:
                case ChromaType.NV12:
                case ChromaType.J420:
                    return 12;
                default:
                    return 32;
            }
        }
    }

    /// <summary>
    /// A decoded frame, one plane per colour component.
    /// </summary>
    public class PlanarFrame
    {
        public PlanarFrame(IntPtr[] planes, int[] lenghts)
        {
            Planes = planes;
            Lenghts = lenghts;
        }

        public IntPtr[] Planes { get; private set; }
        public int[] Lenghts { get; private set; }
    }

    /// <summary>
    /// Sample aspect ratio of the decoded video.
    /// </summary>
    public struct AspectRatio
    {
        public AspectRatio(int numerator, int denumerator)
            : this()
        {
            Numerator = numerator;
            Denumerator = denumerator;
        }

        public int Numerator { get; private set; }
        public int Denumerator { get; private set; }

        public double Ratio
        {
            get { return Denumerator == 0 ? 0.0 : (double)Numerator / Denumerator; }
        }
    }

    public delegate void NewFrameEventHandler(Bitmap frame);

    public delegate void NewFrameDataEventHandler(PlanarFrame frame);

    /// <summary>
    /// Hands each decoded frame to the application as a bitmap of the format set.
    /// </summary>
    public interface IMemoryRenderer
    {
        void SetCallback(NewFrameEventHandler callback);
        void SetFormat(BitmapFormat format);
        void SetExceptionHandler(Action<Exception> handler);
        Bitmap CurrentFrame { get; }
        int ActualFrameRate { get; }
    }

    /// <summary>
    /// Hands each decoded frame to the application as raw planes, in a format the application picks
    /// from the one the decoder proposes.
    /// </summary>
    public interface IMemoryRendererEx
    {
        void SetFormatSetupCallback(Func<BitmapFormat, BitmapFormat> setupCallback);
        void SetCallback(NewFrameDataEventHandler callback);
        void SetExceptionHandler(Action<Exception> handler);
        AspectRatio SAR { get; }
        int ActualFrameRate { get; }
    }
}
