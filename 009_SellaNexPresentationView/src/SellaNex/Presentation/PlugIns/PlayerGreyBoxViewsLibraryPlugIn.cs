using SellaNex.Assets.Common;
using SellaNex.Assets.PlugIns;
using SellaNex.Data;
using System.Collections.Concurrent;
using SellaNex.Assets.Timers;
using SellaNex.Assets.Services;
using SellaNex.Streams.Platform;
using SellaNex.Streams.Platform.IO;
using SellaNex.Streams.Platform.Video;
using SellaNex.Streams.Platform.Audio;
using System.Windows;
using SellaNex.Presentation.View;
using SellaNex.Media.Engine;
using SellaNex.CorePlay.ViewModel;
using SellaNex.Streams;

namespace SellaNex.Presentation.PlugIns
{
    /// <summary>
    /// Plug-in with empty author, description and name; it defines nothing else.
    /// </summary>
    class PlayerGreyBoxViewsLibraryPlugIn : IFWGreyBoxViewsLibraryPlugIn
    {
        public override string Author
        {
            get { return ""; }
        }
        public override string Description
        {
            get { return ""; }
        }
        public override string Name
        {
            get { return ""; }
        }
    }
}
