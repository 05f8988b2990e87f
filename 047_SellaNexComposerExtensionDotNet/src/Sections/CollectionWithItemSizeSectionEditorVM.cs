using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// Property panel section for a collection. It exposes the inner PropertyEditor for item width
    /// and height. Its type differs from the NamedValueViewVM wrappers used by the other sections.
    /// </summary>
    public class CollectionWithItemSizeSectionEditorVM : PropertiesSectionEditorVM
    {

        #region ItemWidthEditor

        /// <summary> WritePropertyDescription
        /// Access to the field m_refItemWidthEditor (read/write).
        /// </summary>
        protected PropertyEditor m_refItemWidthEditor;

        public PropertyEditor ItemWidthEditor
        {
            get { return m_refItemWidthEditor; }
            set
            {
                PropertyEditor refOldValue = m_refItemWidthEditor;
                // Whether the value is accepted is decided by the virtual validate method. By
                // default it rejects only the same reference, and an override can veto other
                // changes too.
                if (ValidateItemWidthEditorChange(refOldValue, value))
                {
                    m_refItemWidthEditor = value;
                    HandleItemWidthEditorChanged(refOldValue, m_refItemWidthEditor);
                    NotifyPropertyChanged("ItemWidthEditor");
                    RaiseItemWidthEditorChanged(refOldValue, m_refItemWidthEditor);
                }
            }
        }

        /// <summary>
        /// Defines the event used to notify when the property ItemWidthEditor changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyEditor> ItemWidthEditorChanged;

        /// <summary WriteEventDescription="EventManager_voidEvent">EventManager_voidEvent
        /// Raises the event ItemWidthEditor.
        /// </summary>
        /// <param name="refOldValue">The original value of the property.</param>
        /// <param name="refNewValue">The new value of the property.</param>
        protected void RaiseItemWidthEditorChanged (PropertyEditor refOldValue, PropertyEditor refNewValue) 
        {
            if (ItemWidthEditorChanged != null)
            {
                ItemWidthEditorChanged(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }

        /// <summary> WriteMethodDescription_Bool
        /// EventManager_BoolMethod
        /// </summary>
        /// <param name="refOldValue">Standard value as provided by RaiseItemWidthEditorChanged().</param>
        /// <param name="refRequestedValue">Standard value as provided by RaiseItemWidthEditorChanged().</param>
        protected virtual bool ValidateItemWidthEditorChange (PropertyEditor refOldValue, PropertyEditor refRequestedValue) 
        {
            // Returning false causes the setter to skip the assignment, the hook and both
            // notifications.
            return refOldValue != refRequestedValue;
        }

        /// <summary> WriteMethodDescription_Void
        /// EventManager_VoidMethod
        /// </summary>
        /// <param name="refOldValue">Standard value as provided by RaiseItemWidthEditorChanged().</param>
        /// <param name="refNewValue">Standard value as provided by RaiseItemWidthEditorChanged().</param>
        protected virtual void HandleItemWidthEditorChanged (PropertyEditor refOldValue, PropertyEditor refNewValue) 
        {
        }

        #endregion

        #region ItemHeightEditor

        /// <summary> WritePropertyDescription
        /// Access to the field m_refItemHeightEditor (read/write).
        /// </summary>
        protected PropertyEditor m_refItemHeightEditor;

        public PropertyEditor ItemHeightEditor
        {
            get { return m_refItemHeightEditor; }
            set
            {
                PropertyEditor refOldValue = m_refItemHeightEditor;
                // This follows the same validate, assign, hook, notify and raise sequence as
                // ItemWidthEditor.
                if (ValidateItemHeightEditorChange(refOldValue, value))
                {
                    m_refItemHeightEditor = value;
                    HandleItemHeightEditorChanged(refOldValue, m_refItemHeightEditor);
                    NotifyPropertyChanged("ItemHeightEditor");
                    RaiseItemHeightEditorChanged(refOldValue, m_refItemHeightEditor);
                }
            }
        }

        /// <summary>
        /// Defines the event used to notify when the property ItemHeightEditor changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyEditor> ItemHeightEditorChanged;

        /// <summary WriteEventDescription="EventManager_voidEvent">EventManager_voidEvent
        /// Raises the event ItemHeightEditor.
        /// </summary>
        /// <param name="refOldValue">The original value of the property.</param>
        /// <param name="refNewValue">The new value of the property.</param>
        protected void RaiseItemHeightEditorChanged (PropertyEditor refOldValue, PropertyEditor refNewValue) 
        {
            if (ItemHeightEditorChanged != null)
            {
                ItemHeightEditorChanged(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }

        /// <summary> WriteMethodDescription_Bool
        /// EventManager_BoolMethod
        /// </summary>
        /// <param name="refOldValue">Standard value as provided by RaiseItemHeightEditorChanged().</param>
        /// <param name="refRequestedValue">Standard value as provided by RaiseItemHeightEditorChanged().</param>
        protected virtual bool ValidateItemHeightEditorChange (PropertyEditor refOldValue, PropertyEditor refRequestedValue) 
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary> WriteMethodDescription_Void
        /// EventManager_VoidMethod
        /// </summary>
        /// <param name="refOldValue">Standard value as provided by RaiseItemHeightEditorChanged().</param>
        /// <param name="refNewValue">Standard value as provided by RaiseItemHeightEditorChanged().</param>
        protected virtual void HandleItemHeightEditorChanged (PropertyEditor refOldValue, PropertyEditor refNewValue) 
        {
        }

        #endregion
        
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // Without a PropertiesView, both editors keep their current values.
            if (PropertiesView != null)
            {
                var itemWidthEditor = PropertiesView.GetPropertyEditor("ItemWidth", null);
                var itemHeightEditor = PropertiesView.GetPropertyEditor("ItemHeight", null);

                // If no width entry is found, the previous width editor stays in place and is not
                // reset to null.
                if (itemWidthEditor != null)
                {
                    // The "as" cast gives null when Editor is not a PropertyEditor. In that case
                    // the current editor is cleared, with notification, if it was not already
                    // null.
                    this.ItemWidthEditor = itemWidthEditor.Editor as PropertyEditor;
                }
                if (itemHeightEditor != null)
                {
                    this.ItemHeightEditor = itemHeightEditor.Editor as PropertyEditor;
                }
            }
        }
        
        /// <summary>
        /// Setting the properties to null goes through the setters, so the hooks and the changed
        /// events let subscribers detach before the base dispose runs.
        /// </summary>
        public override void Dispose()
        {
            this.ItemWidthEditor = null;
            this.ItemHeightEditor = null;

            base.Dispose();
        }
    }
}
