using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// Property panel section for a scratch card. It exposes the editors for the source image and
    /// the brush settings.
    /// </summary>
    public class ScratchCardSectionEditorVM : PropertiesSectionEditorVM
    {
        #region SourceEditor

        /// <summary> WritePropertyDescription
        /// Access to the field m_refSourceEditor (read/write).
        /// </summary>
        protected NamedValueViewVM m_refSourceEditor;

        public NamedValueViewVM SourceEditor
        {
            get { return m_refSourceEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refSourceEditor;
                // Only a change of reference triggers the hook, the property notification and the
                // SourceEditorChanged event, in that order.
                if (m_refSourceEditor != value)
                {
                    m_refSourceEditor = value;
                    HandleSourceEditorChanged(refOldValue, m_refSourceEditor);
                    NotifyPropertyChanged("SourceEditor");
                    RaiseSourceEditorChanged(refOldValue, m_refSourceEditor);
                }
            }
        }

        /// <summary>
        /// Defines the event used to notify when the property SourceEditor changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> SourceEditorChanged;

        /// <summary WriteEventDescription="EventManager_voidEvent">EventManager_voidEvent
        /// Raises the event SourceEditor.
        /// </summary>
        /// <param name="refOldValue">The original value of the property.</param>
        /// <param name="refNewValue">The new value of the property.</param>
        protected void RaiseSourceEditorChanged (NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) 
        {
            if (SourceEditorChanged != null)
            {
                SourceEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary> WriteMethodDescription_Void
        /// EventManager_VoidMethod
        /// </summary>
        /// <param name="refOldValue">Standard value as provided by RaiseSourceEditorChanged().</param>
        /// <param name="refNewValue">Standard value as provided by RaiseSourceEditorChanged().</param>
        protected virtual void HandleSourceEditorChanged (NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) 
        {
        }

        #endregion

        #region BrushSizeEditor

        /// <summary> WritePropertyDescription
        /// Access to the field m_refBrushSizeEditor (read/write).
        /// </summary>
        protected NamedValueViewVM m_refBrushSizeEditor;

        /// <summary>
        /// This property only notifies bindings and has no typed changed event.
        /// </summary>
        public NamedValueViewVM BrushSizeEditor
        {
            get { return m_refBrushSizeEditor; }
            set
            {
                if (m_refBrushSizeEditor != value)
                {
                    m_refBrushSizeEditor = value;
                    NotifyPropertyChanged("BrushSizeEditor");
                }
            }
        }

        #endregion

        #region BrushHarshnessEditor

        /// <summary> WritePropertyDescription
        /// Access to the field m_refBrushHarshnessEditor (read/write).
        /// </summary>
        protected NamedValueViewVM m_refBrushHarshnessEditor;

        public NamedValueViewVM BrushHarshnessEditor
        {
            get { return m_refBrushHarshnessEditor; }
            set
            {
                if (m_refBrushHarshnessEditor != value)
                {
                    m_refBrushHarshnessEditor = value;
                    NotifyPropertyChanged("BrushHarshnessEditor");
                }
            }
        }

        #endregion

        protected override void UpdateEditors()
        {
            base.UpdateEditors();
            // Without a PropertiesView, the editors keep their previous values.
            if (PropertiesView != null)
            {
                SourceEditor = PropertiesView.GetPropertyEditor("Source", null);
                BrushSizeEditor = PropertiesView.GetPropertyEditor("BrushSize", null);
                BrushHarshnessEditor = PropertiesView.GetPropertyEditor("BrushHarshness", null);
            }
        }
    }
}
