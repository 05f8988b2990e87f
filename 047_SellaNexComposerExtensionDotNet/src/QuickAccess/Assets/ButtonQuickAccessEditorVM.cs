using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extension.DotNet.Sections;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Assets
{
    /// <summary>
    /// Adds a corner radius editor to the button section editors; the acceptance check is
    /// overridable, unlike the inherited editors.
    /// </summary>
    public class ButtonQuickAccessEditorVM : ButtonTriggerSectionEditorVM
    {
        #region RadiusEditor
        /// <summary>
        /// RadiusEditor changed notification
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> RadiusEditorChanged;

        /// <summary>
        /// The RadiusEditor property's current value.
        /// </summary>
        protected NamedValueViewVM m_refRadiusEditor;

        /// <summary>
        /// Gets or sets the RadiusEditor property's value.
        /// </summary>
        public NamedValueViewVM RadiusEditor
        {
            get { return m_refRadiusEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refRadiusEditor;

                // The change is accepted only when ValidateRadiusEditorChange returns true, so
                // overrides can veto a value or allow re-setting the same one.
                if (ValidateRadiusEditorChange(refOldValue, value))
                {
                    m_refRadiusEditor = value;

                    HandleRadiusEditorChanged(refOldValue, m_refRadiusEditor);
                    NotifyPropertyChanged("RadiusEditor");
                    RaiseRadiusEditorChanged(refOldValue, m_refRadiusEditor);
                }
            }
        }

        /// <summary>
        /// Called when RadiusEditor changed.
        /// </summary>
        protected void RaiseRadiusEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (RadiusEditorChanged != null)
                RadiusEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Validate a change in RadiusEditor.
        /// </summary>
        /// <param name="refOldValue">The current RadiusEditor value.</param>
        /// <param name="refRequestedValue">The requested new RadiusEditor value.</param>
        /// <returns>True to accept the new value, else False.</returns>
        protected virtual bool ValidateRadiusEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // The default accepts only a different reference, matching the plain inequality checks
            // of the inherited editors.
            return refOldValue != refRequestedValue;
        }


        /// <summary>
        /// Called when RadiusEditor changes.
        /// </summary>
        protected virtual void HandleRadiusEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion RadiusEditor

        protected override void UpdateEditors()
        {
            // Base first, so the text and colour editors are refreshed before the radius editor.
            base.UpdateEditors();

            if (PropertiesView != null)
            {
                // Looks up "Radius"; only done when a view exists, so a missing view keeps the old
                // radius editor.
                RadiusEditor = PropertiesView.GetPropertyEditor("Radius", null);
            }
        }
    }
}
