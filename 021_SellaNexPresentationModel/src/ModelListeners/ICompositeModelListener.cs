/*
 * Base of the listener chain in this document: observers of a composite receive its old and new
 * name, and learn when a property or attachment is added at an index or removed. Removal callbacks
 * carry only the removed model.
 */
using System;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Presentation.Model.ModelListeners
{
    public interface ICompositeModelListener
    {
        void NotifyNameChanged(String strOldValue, String strNewValue);
        void NotifyPropertyAdded(int nIndex, PropertyModel refPropertyModel);
        void NotifyPropertyRemoved(PropertyModel refPropertyModel);
        void NotifyAttachmentAdded(int nIndex, AttachmentModel refAttachmentModel);
        void NotifyAttachmentRemoved(AttachmentModel refAttachmentModel);
    }
}
