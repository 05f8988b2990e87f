/*
 * View model for a properties section that exposes the editor of the "Source" property as
 * SourceEditor. When the base class refreshes its editors, UpdateEditors looks that editor up in
 * PropertiesView and assigns it through the setter. On a real change the setter first calls the
 * HandleSourceEditorChanged hook, then raises PropertyChanged and finally SourceEditorChanged with
 * the old and new editors.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    public class FlashSectionEditorVM : PropertiesSectionEditorVM
    {
        #region Attributes

        protected NamedValueViewVM m_refSourceEditor;

        #endregion

        #region Events

        public event IFWPropertyChangedEventHandler<NamedValueViewVM> SourceEditorChanged;

        protected void RaiseSourceEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // Copying the delegate to a local before the null test means that a handler
            // unsubscribing between the test and the call cannot cause a null invocation.
            var refEvent = SourceEditorChanged;
            if (refEvent != null)
                refEvent(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
        }

        protected virtual void HandleSourceEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion

        #region Constructors

        public FlashSectionEditorVM()
        {
            // Registers the "Source" view name with the base class, matching the name later passed
            // to GetPropertyEditor.
            AddViewNameToRegister("Source");
        }

        #endregion

        #region Properties

        public NamedValueViewVM SourceEditor
        {
            get { return m_refSourceEditor; }
            set
            {
                var refOldValue = m_refSourceEditor;
                // Reference comparison: assigning the same editor again does nothing and raises no
                // notifications.
                if (m_refSourceEditor != value)
                {
                    m_refSourceEditor = value;
                    HandleSourceEditorChanged(refOldValue, m_refSourceEditor);

                    NotifyPropertyChanged("SourceEditor");
                    RaiseSourceEditorChanged(refOldValue, m_refSourceEditor);
                }
            }
        }

        #endregion

        #region Protected methods

        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // While PropertiesView is null, the current SourceEditor is left as it is.
            if (PropertiesView != null)
            {
                SourceEditor = PropertiesView.GetPropertyEditor("Source");
            }
        }

        
        #endregion
    }
}
