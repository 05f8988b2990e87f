/*
 * View model for a properties section that exposes the editor of the "Content" property as
 * ContentEditor. UpdateEditors runs the base refresh, then fetches that editor from PropertiesView
 * and assigns it through the setter. On a real change the setter calls the
 * HandleContentEditorChanged hook first, then PropertyChanged, then the ContentEditorChanged
 * event.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    public class HTML5GreyboxSectionEditorVM : PropertiesSectionEditorVM
    {
        #region Attributes

        protected NamedValueViewVM m_refContentEditor;

        #endregion

        #region Events

        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ContentEditorChanged;

        protected void RaiseContentEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // The handler list is read once into a local so that an unsubscribe between the check
            // and the call cannot leave a null delegate to invoke.
            var refEvent = ContentEditorChanged;
            if (refEvent != null)
                refEvent(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
        }

        protected virtual void HandleContentEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Registers no view name with the base class; the editor is still found by name in
        /// UpdateEditors.
        /// </summary>
        public HTML5GreyboxSectionEditorVM()
        {
           
        }
        
        #endregion

        #region Properties
        public NamedValueViewVM ContentEditor
        {
            get { return m_refContentEditor; }
            set
            {
                var refOldValue = m_refContentEditor;
                // Only a different reference counts as a change, so re-assigning the current
                // editor triggers neither the hook nor either notification.
                if (m_refContentEditor != value)
                {
                    m_refContentEditor = value;
                    HandleContentEditorChanged(refOldValue, m_refContentEditor);

                    NotifyPropertyChanged("ContentEditor");
                    RaiseContentEditorChanged(refOldValue, m_refContentEditor);
                }
            }
        }

        #endregion

        #region Protected methods

        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // With no PropertiesView the previous ContentEditor is kept.
            if (PropertiesView != null)
            {
                ContentEditor = PropertiesView.GetPropertyEditor("Content");
            }
        }

        #endregion
    }
}
