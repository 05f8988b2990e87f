// Stands in for the nVLC Declarations.Players namespace: the player contracts.
using System;
using Declarations.Events;
using Declarations.Media;

namespace Declarations.Players
{
    public interface IPlayer : IDisposable
    {
        void Open(IMedia media);
        void Play();
        void Pause();
        void Stop();
        IMedia CurrentMedia { get; }
        long Time { get; set; }
        float Position { get; set; }
        long Length { get; }
        int Volume { get; set; }
        bool Mute { get; set; }
        bool IsPlaying { get; }
        float PlaybackRate { get; set; }
        IMediaPlayerEvents Events { get; }
    }

    public interface IVideoPlayer : IPlayer
    {
        IntPtr WindowHandle { get; set; }
        IMemoryRenderer CustomRenderer { get; }
        IMemoryRendererEx CustomRendererEx { get; }
        System.Drawing.Size GetVideoSize(uint streamIndex);
        void TakeSnapShot(uint streamIndex, string path);
    }
}
