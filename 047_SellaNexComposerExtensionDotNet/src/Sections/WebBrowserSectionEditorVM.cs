/*
 * Exposes the editor for a web browser section's "HomePage" property, fetched from the inherited
 * PropertiesView on each UpdateEditors call. Changing the editor reference first calls a virtual
 * handler. It then raises the property-changed notification and finally the typed
 * HomePageEditorChanged event with old and new values.
 */
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    public class WebBrowserSectionEditorVM : PropertiesSectionEditorVM
    {
        #region HomePageEditor : NamedValueViewVM

        protected NamedValueViewVM m_refHomePageEditor;
        public NamedValueViewVM HomePageEditor
        {
            get { return m_refHomePageEditor; }
            set
            {
                NamedValueViewVM refOldValue = this.m_refHomePageEditor;
                if (this.m_refHomePageEditor != value)
                {
                    this.m_refHomePageEditor = value;
                    this.HandleHomePageEditorChanged(refOldValue, this.m_refHomePageEditor);
                    this.NotifyPropertyChanged("HomePageEditor");
                    RaiseHomePageEditorChanged(refOldValue, this.m_refHomePageEditor);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs once per instance and passes "HomePage" to the base registration, the same name
        /// that UpdateEditors later looks up.
        /// </summary>
        public WebBrowserSectionEditorVM()
        {
            AddViewNameToRegister("HomePage", "");
        }

        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // With no PropertiesView, HomePageEditor keeps its current value.
            if (PropertiesView != null)
            {
                HomePageEditor = PropertiesView.GetPropertyEditor("HomePage");
            }
        }


        #region Events
        #region HomePageEditorChanged

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> HomePageEditorChanged;
        /// <summary>
        /// Skips the call when nobody has subscribed; otherwise it passes this section plus the old
        /// and new editors.
        /// </summary>
        protected void RaiseHomePageEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (this.HomePageEditorChanged != null)
            {
                this.HomePageEditorChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleHomePageEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {

        }
        #endregion
        #endregion
    }
}
