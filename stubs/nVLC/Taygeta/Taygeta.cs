// Stands in for the Taygeta renderers shipped with nVLC: Taygeta.Controls (a WPF element showing
// the frames of a player through Direct3D) and Taygeta.Core (the Direct3D 9 surface renderer).
// Direct3D is not reachable here: the Direct3D renderer refuses to start, so callers that probe it
// take their software renderer.
using System;
using System.Windows.Controls;
using Declarations.Players;

namespace Taygeta.Controls
{
    /// <summary>
    /// An element that shows the frames of a video player.
    /// </summary>
    public interface IVideoImageRenderer : IDisposable
    {
        void Initialize(IVideoPlayer player, Action<Exception> exceptionHandler);
        void Uninitialize();
        void Freeze();
    }

    /// <summary>
    /// Image element fed by a player through Direct3D; with no Direct3D here it shows nothing.
    /// </summary>
    public class VideoImageSource : Image, IVideoImageRenderer
    {
        private IVideoPlayer m_refPlayer;

        public void Initialize(IVideoPlayer player, Action<Exception> exceptionHandler)
        {
            m_refPlayer = player;
            if (player != null)
                player.CustomRendererEx.SetExceptionHandler(exceptionHandler);
        }

        public void Uninitialize()
        {
            m_refPlayer = null;
        }

        public void Freeze()
        {
        }

        public void Dispose()
        {
            Uninitialize();
        }
    }
}

namespace Taygeta.Core
{
    public enum PixelFormat
    {
        NotSupported,
        RGB24,
        RGB32,
        RGBA,
        YUY2,
        UYVY,
        NV12,
        I420
    }

    /// <summary>
    /// Direct3D 9 surface renderer. Direct3D is not reachable here: creating a surface fails.
    /// </summary>
    public class D3D9Renderer : IDisposable
    {
        public D3D9Renderer(IntPtr hwnd)
        {
        }

        public void CreateVideoSurface(int width, int height, PixelFormat format)
        {
            throw new NotSupportedException("Direct3D 9 is not available.");
        }

        public void Dispose()
        {
        }
    }
}
