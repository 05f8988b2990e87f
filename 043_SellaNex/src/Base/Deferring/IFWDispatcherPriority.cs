/*
 * Names the dispatcher priorities the application uses for different kinds of deferred work, and
 * steps a priority down one level.
 */
using System.Windows.Threading;

namespace SellaNex.Base.Deferring
{
    public class IFWDispatcherPriority
    {
        public const DispatcherPriority NORMAL_PRIORITY = DispatcherPriority.Normal;
        public const DispatcherPriority MEDIA_DISPLAY_PRIORITY = DispatcherPriority.Input;
        public const DispatcherPriority ANIMATION_PRIORITY = DispatcherPriority.Loaded;
        public const DispatcherPriority COLLECTION_LOADING_PRIORITY = DispatcherPriority.Input;
        public const DispatcherPriority VISUAL_RENDERING_PRIORITY = DispatcherPriority.ContextIdle;
        public const DispatcherPriority DISPOSE_PRIORITY = DispatcherPriority.ApplicationIdle;

        /// <summary>
        /// Maps Send to Normal, Normal to DataBind, DataBind to Render, Render to Loaded and Loaded
        /// to Input. Any other value becomes Background, including Input itself and values already
        /// below Background such as ApplicationIdle. Example: Normal gives DataBind, and calling
        /// again gives Render.
        /// </summary>
        public static DispatcherPriority DecreasePriority( DispatcherPriority priority )
        {
            switch ( priority )
            {
                case DispatcherPriority.Send:
                    return DispatcherPriority.Normal;
                case DispatcherPriority.Normal:
                    return DispatcherPriority.DataBind;
                case DispatcherPriority.DataBind:
                    return DispatcherPriority.Render;
                case DispatcherPriority.Render:
                    return DispatcherPriority.Loaded;
                case DispatcherPriority.Loaded:
                    return DispatcherPriority.Input;
                default:
                    return DispatcherPriority.Background;
            }
        }
    }
}
