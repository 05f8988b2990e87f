/*
 * Picks up to the first four property editors other than the "Name" editor from the properties
 * view each time the editors are refreshed, and publishes them as FirstProperties with change
 * notification and a typed event. The list is rebuilt with ToList on every refresh, so the
 * reference check in ValidateFirstPropertiesChange passes and notifications fire each time, even
 * when the editors are the same.
 */
using System.Linq;

using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common;
using System.Collections.Generic;

namespace SellaNex.Composer.DotNet.Editors.QuickAccess
{
    public class DefaulExternalAssetQuicAccessEditorVM : PropertiesSectionEditorVM
    {
        #region Members

        /// <summary>
        /// Null until the first refresh that finds a properties view with editors.
        /// </summary>
        protected List<NamedValueViewVM> m_refFirstProperties = null;

        #endregion

        #region Properties

        public List<NamedValueViewVM> FirstProperties
        {
            get { return m_refFirstProperties; }
            protected set
            {
                var refOldValue = m_refFirstProperties;
                // - Validate & set new value
                if (ValidateFirstPropertiesChange(refOldValue, value))
                {
                    m_refFirstProperties = value;
                    HandleFirstPropertiesChanged(refOldValue, m_refFirstProperties);
                    // - Notify property changed (before events)
                    NotifyPropertyChanged("FirstProperties");
                    // - Raise events
                    RaiseFirstPropertiesChanged(refOldValue, m_refFirstProperties);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<List<NamedValueViewVM>> FirstPropertiesChanged;
        protected void RaiseFirstPropertiesChanged(List<NamedValueViewVM> refOldValue,
                                                   List<NamedValueViewVM> refNewValue)
        {
            if (FirstPropertiesChanged != null)
                FirstPropertiesChanged.Invoke(this,
                        new IFWPropertyChangedEventArgs<List<NamedValueViewVM>>(refOldValue, refNewValue));
        }
        /// <summary>
        /// The default rule accepts any new reference; subclasses may override it to veto a change.
        /// </summary>
        protected virtual bool ValidateFirstPropertiesChange(List<NamedValueViewVM> refOldValue,
                                                        List<NamedValueViewVM> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Empty hook, run after the field is stored and before notification.
        /// </summary>
        protected virtual void HandleFirstPropertiesChanged(List<NamedValueViewVM> refOldValue,
                                                             List<NamedValueViewVM> refNewValue)
        {

        }

        #endregion

        /// <summary>
        /// Runs the base refresh first, then reads PropertiesView. When the view or its editor list
        /// is null, FirstProperties keeps its previous list. Example: editors Name, A, B, C, D, E
        /// give A, B, C, D; with only Name and A it gives just A.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            if (PropertiesView != null && PropertiesView.Editors != null)
            {
                NamedValueViewVM nameEditor = PropertiesView.GetPropertyEditor("Name");

                FirstProperties = PropertiesView.Editors.Where(editor => editor != nameEditor).Take(4).ToList();
            }
        }
    }
}
