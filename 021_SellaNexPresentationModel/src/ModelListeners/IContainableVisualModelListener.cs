/*
 * Extends the visual listener with old-and-new string callbacks for changes to the container and
 * the container style.
 */
using System;

namespace SellaNex.Presentation.Model.ModelListeners
{
    public interface IContainableVisualModelListener : IVisualModelListener
    {
        void NotifyContainerChanged(String strOldValue, String strNewValue);
        void NotifyContainerStyleChanged(string strOldValue, string strNewValue);
    }
}
