// Stands in for the nVLC Declarations.Media namespace: a media item (a location with options)
// and a media item read from a file.
using System;
using Declarations.Events;

namespace Declarations.Media
{
    public interface IMedia : IDisposable
    {
        string Input { get; set; }
        MediaState State { get; }
        IMediaEvents Events { get; }
        void AddOptions(params string[] options);
        void Parse(bool async);
    }

    public interface IMediaFromFile : IMedia
    {
        /// <summary>
        /// Duration in milliseconds, 0 while unknown.
        /// </summary>
        long Duration { get; }
    }
}
