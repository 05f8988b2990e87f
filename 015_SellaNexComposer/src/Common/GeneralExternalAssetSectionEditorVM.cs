/*
 * Extends the property section editor with an icon string and a view of the Name property editor.
 * UpdateEditors runs from the base class's Initialize and on each provider structure change. It
 * copies the provider's big icon into Icon and looks up the "Name" editor from PropertiesView.
 * Both setters follow the base pattern: check, hook, notify, then raise a typed change event with
 * old and new values.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
    public class GeneralExternalAssetSectionEditorVM : PropertiesSectionEditorVM
    {
        #region Properties

        protected string m_refIcon = "";
        public string Icon
        {
            get { return m_refIcon; }
            set
            {
                var oldValue = m_refIcon;
                // Only ValidateIconChange decides whether the setter goes on, so an override can
                // veto a value. With the default, assigning the same string again does nothing and
                // raises nothing.
                if (ValidateIconChange(oldValue, value))
                {
                    m_refIcon = value;
                    HandleIconChanged(oldValue, m_refIcon);
                    NotifyPropertyChanged("Icon");
                    RaiseIconChanged(oldValue, m_refIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> IconChanged;

        protected void RaiseIconChanged(string refOldValue, string refNewValue)
        {
            if (IconChanged != null)
            {
                IconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIconChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected NamedValueViewVM m_refNamePropertyView;
        public NamedValueViewVM NamePropertyView
        {
            get { return m_refNamePropertyView; }
            set
            {
                var oldValue = m_refNamePropertyView;
                if (m_refNamePropertyView != value)
                {
                    m_refNamePropertyView = value;
                    HandleNamePropertyViewChanged(oldValue, m_refNamePropertyView);
                    NotifyPropertyChanged("NamePropertyView");
                    RaiseNamePropertyViewChanged(oldValue, m_refNamePropertyView);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueViewVM> NamePropertyViewChanged;

        protected void RaiseNamePropertyViewChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (NamePropertyViewChanged != null)
            {
                NamePropertyViewChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        #endregion //Properties

        #region Constructors

        public GeneralExternalAssetSectionEditorVM()
        {
            // An empty family name means a matching Name editor gets section registration whatever
            // its definition's family.
            AddViewNameToRegister("Name", "");
        }

        #endregion //Constructors

        #region Methods

        # region Private Methods

        protected virtual void HandleIconChanged(string refOldValue, string refNewValue)
        {
            // does nothing in the base class
        }

        protected virtual void HandleNamePropertyViewChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // does nothing in the base class
        }

        #endregion //Private Methods

        /// <summary>
        /// Expects PropertiesProvider and PropertiesView to be set, as Initialize does before
        /// calling it.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // Without an icon set, Icon keeps its previous value rather than being cleared.
            if (PropertiesProvider.IconsSet != null)
            {
                Icon = PropertiesProvider.IconsSet.BigIcon;
            }

            // Reassigning the same editor is ignored by the setter, so repeated structure changes
            // raise NamePropertyViewChanged only when the looked-up editor differs.
            NamePropertyView = this.PropertiesView.GetPropertyEditor("Name", null);
        }

        #region IDisposable Members

        public override void Dispose()
        {
            // Cleared before base.Dispose so the change hook and NamePropertyViewChanged run while
            // the base state is still in place.
            NamePropertyView = null;
            base.Dispose();
        }

        #endregion

        #endregion //Methods
    }
}
