using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// Property panel section for a YouTube video. It exposes the editor for the video URL.
    /// </summary>
    public class YoutubeSectionEditorVM : PropertiesSectionEditorVM
    {
        public YoutubeSectionEditorVM()
        {
            // The name registered here has to match the key used in UpdateEditors, otherwise the
            // lookup there will not find the same name.
            AddViewNameToRegister( "YouTube URL", "" );
        }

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

        protected override void UpdateEditors()
        {
            base.UpdateEditors();
            if (PropertiesView != null)
            {
                // This is the same string that the constructor registers.
                this.SourceEditor = base.PropertiesView.GetPropertyEditor( "YouTube URL", null );
            }
        }
    }
}
