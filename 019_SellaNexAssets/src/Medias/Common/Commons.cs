using SellaNex.Common;
using System;

namespace SellaNex.Assets.Medias.Common
{
    #region Icons
    /// <summary>
    /// Icon definition repository.
    /// </summary>
    public static class IFWMediaIcons
    {
        /// <summary>
        /// Default asset icon
        /// </summary>
        public static IFWIcon Default = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_undefined_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_undefined_96_idle.png", UriKind.RelativeOrAbsolute),
        };
        /// <summary>
        /// Image icon
        /// </summary>
        public static IFWIcon Image = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_image_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_image_96_idle.png", UriKind.RelativeOrAbsolute),
        };
        /// <summary>
        /// Video icon
        /// </summary>
        public static IFWIcon Video = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_video_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_video_96_idle.png", UriKind.RelativeOrAbsolute),
        };
        /// <summary>
        /// Document icon
        /// </summary>
        public static IFWIcon Document = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_document_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_document_96_idle.png", UriKind.RelativeOrAbsolute),
        };
        /// <summary>
        /// Object3D icon
        /// </summary>
        public static IFWIcon Object3D = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_3d_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_3d_96_idle.png", UriKind.RelativeOrAbsolute),
        };
        /// <summary>
        /// Text icon
        /// </summary>
        public static IFWIcon Text = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_text_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_text_96_idle.png", UriKind.RelativeOrAbsolute),
        };
        /// <summary>
        /// Audio icon
        /// </summary>
        public static IFWIcon Audio = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_audio_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_audio_96_idle.png", UriKind.RelativeOrAbsolute),
        };
        /// <summary>
        /// LinearGauge icon
        /// </summary>
        public static IFWIcon LinearGauge = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_linear_gauge_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_linear_gauge_96_idle.png", UriKind.RelativeOrAbsolute),
        };      
        /// <summary>
        /// Particle Emitter icon
        /// </summary>
        public static IFWIcon Particle = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_undefined_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_undefined_96_idle.png", UriKind.RelativeOrAbsolute),
        };
    }
    #endregion Icons
    #region Media Parameters Dfault Values
    /// <summary>
    /// Media Parameters Default Values repository
    /// </summary>
    public static class IFWMediaParametersDefaultValues
    {
        /// <summary>
        /// Default time span.
        /// </summary>
        public static TimeSpan DEFAULT_TIMESPAN = TimeSpan.Zero;
        /// <summary>
        /// Default Font color
        /// </summary>
        public static IFWColor DEFAULT_FONT_COLOR = new IFWColor("#FFFFFFFF");
    }
    #endregion Media Parameters Dfault Values
}
