using SellaNex.Commands;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// AssetWithSource section editor view model
    /// </summary>
    public class AssetWithSourceSectionEditorVM : SellaNex.Composer.Common.PropertiesSectionEditorVM
    {

        /// <summary>
        /// Content named value editor
        /// </summary>
        public SellaNex.Composer.Common.NamedValueViewVM SourceEditor
        {
            get
            {
                return m_refSourceEditor;
            }
            set
            {
                SellaNex.Composer.Common.NamedValueViewVM refOldValue = m_refSourceEditor;
                // Reference comparison: reassigning the same editor raises no notifications.
                if (m_refSourceEditor != value)
                {
                    m_refSourceEditor = value;
                    HandleSourceEditorChanged(refOldValue, m_refSourceEditor);
                    NotifyPropertyChanged("SourceEditor");
                    RaiseSourceEditorChanged(refOldValue, m_refSourceEditor);
                }
            }
        }

        // Backing field declaration
        protected SellaNex.Composer.Common.NamedValueViewVM m_refSourceEditor;

        /// <summary>
        /// Event raised when the <see cref="AssetWithSourceSectionEditorVM.SourceEditor"/> property is changed
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> SourceEditorChanged;

        /// <summary>
        /// Raise the <see cref="AssetWithSourceSectionEditorVM.SourceEditorChanged"/> event
        /// </summary>
        protected void RaiseSourceEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
        {
            // The local copy guards against a handler being removed between the check and the
            // call.
            var evt = SourceEditorChanged;
            if (null != evt)
            {
                evt(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Response to the SourceEditor change event
        /// </summary>
        protected virtual void HandleSourceEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetWithSourceSectionEditorVM"/> class
        /// </summary>
        public AssetWithSourceSectionEditorVM()
            : base()
        {
            // Registers "Source" with the base class, presumably so the properties view supplies
            // the editor that UpdateEditors looks up under the same name.
            AddViewNameToRegister("Source", "");
        }

        /// <summary>
        /// PropertiesView editors have changed, need to update view model
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // When no properties view is present, the previous source editor is kept rather than
            // cleared.
            if (null != PropertiesView)
            {
                // The name must match the one registered in the constructor.
                SourceEditor = PropertiesView.GetPropertyEditor("Source", null);
            }
        }
    }
}
