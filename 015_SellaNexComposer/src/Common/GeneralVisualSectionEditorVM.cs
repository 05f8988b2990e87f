/*
 * Backs a general visual properties section: it holds an icon and five editors, for name,
 * visibility, container, style and hit-test visibility, taken from the properties view. The
 * constructor registers those five view names. UpdateEditors, after the base refresh, fetches an
 * editor for each of the same names, so a name added to one list has to be added to the other.
 * Only Icon and NamePropertyEditor have a change hook and a typed change event; the other four
 * editors raise only property-change notifications.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Utilities;
using System;
namespace SellaNex.Composer.Common
{
    public class GeneralVisualSectionEditorVM : PropertiesSectionEditorVM
    {
        #region Icon
        /// <summary>
        /// Empty string rather than null, so the first UpdateEditors with no icon set on the
        /// provider still registers as a change.
        /// </summary>
        protected string m_refIcon = "";

        public string Icon
        {
            get { return m_refIcon; }
            set
            {
                var refOldValue = m_refIcon;

                // The hook, the notification and the IconChanged event fire only when the
                // validator accepts, in that order, so the hook sees the stored value first.
                if (ValidateIconChange(refOldValue,value))
                {
                    m_refIcon = value;
                    HandleIconChanged(refOldValue, m_refIcon);
                    NotifyPropertyChanged("Icon");
                    RaiseIconChanged(refOldValue, m_refIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> IconChanged;

        protected void RaiseIconChanged(string refOldValue, string refNewValue)
        {
            if (IconChanged != null)
                IconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Default rule: accept any different string; an override can block changes.
        /// </summary>
        protected virtual bool ValidateIconChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion

        #region NamePropertyEditor
        protected NamedValueViewVM m_refNamePropertyEditor;

        public NamedValueViewVM NamePropertyEditor
        {
            get { return m_refNamePropertyEditor; }
            set
            {
                var refOldValue = m_refNamePropertyEditor;

                // A plain reference check with no virtual validator, unlike the other four editors
                // in this class, so a subclass cannot veto a new name editor.
                if (m_refNamePropertyEditor != value)
                {
                    m_refNamePropertyEditor = value;

                    HandleNamePropertyEditorChanged(refOldValue, m_refNamePropertyEditor);
                    NotifyPropertyChanged("NamePropertyEditor");
                    RaiseNamePropertyEditorChanged(refOldValue, m_refNamePropertyEditor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueViewVM> NamePropertyEditorChanged;

        protected void RaiseNamePropertyEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (NamePropertyEditorChanged != null)
                NamePropertyEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
        }
        #endregion

        #region VisibilityPropertyEditor
        protected NamedValueViewVM m_refVisibilityPropertyEditor;

        public NamedValueViewVM VisibilityPropertyEditor
        {
            get { return m_refVisibilityPropertyEditor; }
            set
            {
                var refOldValue = m_refVisibilityPropertyEditor;

                // Only a property notification follows, with no hook or typed event, so the
                // validator is the only override point that sees the old value.
                if (ValidateVisibilityPropertyEditorChange(refOldValue, value))
                {
                    m_refVisibilityPropertyEditor = value;
                    NotifyPropertyChanged("VisibilityPropertyEditor");
                }
            }
        }

        /// <summary>
        /// Default rule: accept any instance other than the current one. Example: if
        /// GetPropertyEditor returns the same object on a second UpdateEditors, nothing is
        /// notified.
        /// </summary>
        protected virtual bool ValidateVisibilityPropertyEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion

        #region ContainerPropertyEditor
        protected NamedValueViewVM m_refContainerPropertyEditor;

        public NamedValueViewVM ContainerPropertyEditor
        {
            get { return m_refContainerPropertyEditor; }
            set
            {
                var refOldValue = m_refContainerPropertyEditor;

                if (ValidateContainerPropertyEditorChange(refOldValue, value))
                {
                    m_refContainerPropertyEditor = value;
                    NotifyPropertyChanged("ContainerPropertyEditor");
                }
            }
        }

        protected virtual bool ValidateContainerPropertyEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion

        #region VisualPropertyEditor
        protected NamedValueViewVM m_refVisualPropertyEditor;

        public NamedValueViewVM VisualPropertyEditor
        {
            get { return m_refVisualPropertyEditor; }
            set
            {
                var refOldValue = m_refVisualPropertyEditor;

                if (ValidateVisualPropertyEditorChange(refOldValue, value))
                {
                    m_refVisualPropertyEditor = value;
                    NotifyPropertyChanged("VisualPropertyEditor");
                }
            }
        }

        protected virtual bool ValidateVisualPropertyEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion

        #region IsHitTestVisibleEditor
        protected NamedValueViewVM m_refIsHitTestVisibleEditor;

        public NamedValueViewVM IsHitTestVisibleEditor
        {
            get { return m_refIsHitTestVisibleEditor; }
            set
            {
                var refOldValue = m_refIsHitTestVisibleEditor;

                if (ValidateIsHitTestVisibleEditorChange(refOldValue, value))
                {
                    m_refIsHitTestVisibleEditor = value;
                    NotifyPropertyChanged("IsHitTestVisibleEditor");
                }
            }
        }

        protected virtual bool ValidateIsHitTestVisibleEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion

        #region Constructors
        public GeneralVisualSectionEditorVM()
        {
            // Each name is registered with an empty string as second argument; these five names
            // are the keys later passed to GetPropertyEditor in UpdateEditors.
            AddViewNameToRegister("Name", "");
            AddViewNameToRegister("IsVisible", "");
            AddViewNameToRegister("Container", "");
            AddViewNameToRegister("Style", "");
            AddViewNameToRegister("IsHitTestVisible", "");
        }
        #endregion        

        #region Handlers
        protected virtual void HandleIconChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleNamePropertyEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Runs the base refresh first, then reads the icon and the five editors. Each assignment
        /// passes through its validator, so an editor that is still the same instance raises no
        /// notification.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // Null when the provider has no icon set; going from the initial empty string to null
            // counts as a change.
            Icon = (PropertiesProvider.IconsSet != null ? PropertiesProvider.IconsSet.BigIcon : null);
            NamePropertyEditor = PropertiesView.GetPropertyEditor("Name");
            VisibilityPropertyEditor = PropertiesView.GetPropertyEditor("IsVisible");
            ContainerPropertyEditor = PropertiesView.GetPropertyEditor("Container");
            // The visual editor is looked up under the view name Style, not Visual.
            VisualPropertyEditor = PropertiesView.GetPropertyEditor("Style");
            IsHitTestVisibleEditor = PropertiesView.GetPropertyEditor("IsHitTestVisible");
        }
        #endregion

        #region IDisposable Membres
        /// <summary>
        /// Clears each editor through its setter, so bindings get a notification for every editor
        /// that was not already null, all before base.Dispose runs.
        /// </summary>
        public override void Dispose()
        {
            NamePropertyEditor = null;
            VisibilityPropertyEditor = null;
            ContainerPropertyEditor = null;
            VisualPropertyEditor = null;
            IsHitTestVisibleEditor = null;

            base.Dispose();
        }
        #endregion
    }
}
