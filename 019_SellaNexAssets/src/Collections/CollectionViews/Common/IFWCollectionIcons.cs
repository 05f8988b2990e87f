/*
 * Defines the large and small artwork for each collection view kind as shared static icons, so any
 * code can pick up the same images by name. Every entry is an IFWIcon whose Small and Large
 * members are pack URIs into the Resources/Icons folder of another assembly.
 */
using SellaNex.Common;
using System;

namespace SellaNex.Assets.Collections.CollectionViews.Common
{
    /// <summary>
    /// Each public static field holds one IFWIcon instance, created once when the class is first
    /// used and then returned to every reader. Code that changes a member of one of these objects
    /// changes it for all of them.
    /// </summary>
    public static class IFWCollectionIcons
    {
        #region Icons
        /// <summary>
        /// The file names follow one pattern: the view kind, then the pixel size, then "idle". Here
        /// Small points to the 32 image and Large to the 96 image. The same pattern holds for
        /// AssetFlow, AssetGrid, Pinboard, Timeline, Slideshow and Flipchart.
        /// </summary>
        public static IFWIcon Carousel = new IFWIcon { Small = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_carousel_32_idle.png", UriKind.RelativeOrAbsolute), Large = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_carousel_96_idle.png", UriKind.RelativeOrAbsolute) };

        public static IFWIcon AssetFlow = new IFWIcon { Small = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_assetflow_32_idle.png", UriKind.RelativeOrAbsolute), Large = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_assetflow_96_idle.png", UriKind.RelativeOrAbsolute) };

        public static IFWIcon AssetGrid = new IFWIcon { Small = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_assetgrid_32_idle.png", UriKind.RelativeOrAbsolute), Large = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_assetgrid_96_idle.png", UriKind.RelativeOrAbsolute) };

        public static IFWIcon Pinboard = new IFWIcon { Small = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_pinboard_32_idle.png", UriKind.RelativeOrAbsolute), Large = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_pinboard_96_idle.png", UriKind.RelativeOrAbsolute) };

        public static IFWIcon Timeline = new IFWIcon { Small = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_timeline_32_idle.png", UriKind.RelativeOrAbsolute), Large = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_timeline_96_idle.png", UriKind.RelativeOrAbsolute) };

        public static IFWIcon Slideshow = new IFWIcon { Small = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_slideshow_32_idle.png", UriKind.RelativeOrAbsolute), Large = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_slideshow_96_idle.png", UriKind.RelativeOrAbsolute) };

        public static IFWIcon Flipchart = new IFWIcon { Small = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_flipchart_32_idle.png", UriKind.RelativeOrAbsolute), Large = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_flipchart_96_idle.png", UriKind.RelativeOrAbsolute) };

        /// <summary>
        /// For WheelList, and for Group below, Large points to a 55 image, not a 96 one. Code that
        /// assumes every Large icon has the same size gets a smaller bitmap for these two kinds.
        /// </summary>
        public static IFWIcon WheelList = new IFWIcon { Small = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_wheellist_32_idle.png", UriKind.RelativeOrAbsolute), Large = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_wheellist_55_idle.png", UriKind.RelativeOrAbsolute) };

        public static IFWIcon Group = new IFWIcon { Small = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_group_32_idle.png", UriKind.RelativeOrAbsolute), Large = new Uri("pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_collection_group_55_idle.png", UriKind.RelativeOrAbsolute) };
        #endregion
    }

}
