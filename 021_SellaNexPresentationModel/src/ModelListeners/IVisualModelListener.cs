/*
 * Extends the composite listener with old-and-new string callbacks for changes to the visual and
 * the style.
 */
using System;

namespace SellaNex.Presentation.Model.ModelListeners
{
    public interface IVisualModelListener : ICompositeModelListener
    {
        void NotifyVisualChanged(String strOldValue, String strNewValue);
        void NotifyStyleChanged(String strOldValue, String strNewValue);
    }
}
