/*
 * Callbacks for changes to a presentation: loading-indicator style, width, height and platform
 * arrive as old and new values, while spaces and resources are reported as they are added or
 * removed.
 */
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Presentation.Model.ModelListeners
{
    public interface IPresentationModelListener : IVisualModelListener
    {
        void NotifyLoadingIndicatorStyleChanged(string strOldValue, string strNewValue);
        void NotifyWidthChanged(double dOldValue, double dNewValue);
        void NotifyHeightChanged(double dOldValue, double dNewValue);
        /// <summary>
        /// Add callbacks carry the insertion index; the matching remove callbacks pass only the
        /// removed model.
        /// </summary>
        void NotifySpaceAdded(int nIndex, SpaceModel refSpaceModel);
        void NotifySpaceRemoved(SpaceModel refSpaceModel);
        void NotifyResourceAdded(int nIndex, ResourceModel refResourceModel);
        void NotifyResourceRemoved(ResourceModel refResourceModel);
        void NotifyPlatformChanged(Platform dOldValue, Platform dNewValue);
    }
}
