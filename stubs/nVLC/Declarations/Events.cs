// Stands in for the nVLC Declarations.Events namespace: the events of players and media, and their
// arguments.
using System;

namespace Declarations.Events
{
    public interface IMediaPlayerEvents
    {
        event EventHandler MediaEnded;
        event EventHandler PlayerEncounteredError;
        event EventHandler<MediaPlayerTimeChanged> TimeChanged;
        event EventHandler<MediaPlayerPositionChanged> PlayerPositionChanged;
        event EventHandler PlayerPaused;
        event EventHandler PlayerPlaying;
        event EventHandler PlayerStopped;
        event EventHandler<MediaBuffering> PlayerBuffering;
        event EventHandler NothingSpecial;
        event EventHandler<MediaPlayerSnapshotTaken> PlayerSnapshotTaken;
    }

    public interface IMediaEvents
    {
        event EventHandler<MediaStateChange> StateChanged;
        event EventHandler<MediaDurationChange> DurationChanged;
        event EventHandler<MediaParseChange> ParsedChanged;
    }

    public sealed class MediaPlayerTimeChanged : EventArgs
    {
        public MediaPlayerTimeChanged(long newTime)
        {
            NewTime = newTime;
        }

        public long NewTime { get; private set; }
    }

    public sealed class MediaPlayerPositionChanged : EventArgs
    {
        public MediaPlayerPositionChanged(float newPosition)
        {
            NewPosition = newPosition;
        }

        public float NewPosition { get; private set; }
    }

    public sealed class MediaBuffering : EventArgs
    {
        public MediaBuffering(float cachePercent)
        {
            CachePercent = cachePercent;
        }

        public float CachePercent { get; private set; }
    }

    public sealed class MediaParseChange : EventArgs
    {
        public MediaParseChange(bool parsed)
        {
            Parsed = parsed;
        }

        public bool Parsed { get; private set; }
    }

    public sealed class MediaDurationChange : EventArgs
    {
        public MediaDurationChange(long newDuration)
        {
            NewDuration = newDuration;
        }

        public long NewDuration { get; private set; }
    }

    public sealed class MediaStateChange : EventArgs
    {
        public MediaStateChange(MediaState newState)
        {
            NewState = newState;
        }

        public MediaState NewState { get; private set; }
    }

    public sealed class MediaPlayerSnapshotTaken : EventArgs
    {
        public MediaPlayerSnapshotTaken(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
