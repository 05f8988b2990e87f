using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;


namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Collections
{
    /// <summary>
    /// Quick-access editor for collections that adds editors for item width and height, each
    /// notifying the panel when its instance is replaced.
    /// </summary>
    public class CollectionWithItemSizeQuickAccessEditorVM : PropertiesSectionEditorVM
    {
        #region Observed Properties
        #region ItemWidthEditor

        /// <summary>
        /// Gets and sets the ItemWidthEditor property.
        /// </summary>
        public NamedValueViewVM ItemWidthEditor
        {
            get { return m_refItemWidthEditor; }
            set
            {
                // The old value is captured first so the hook, the notification and the typed
                // event all report the same old and new pair.
                NamedValueViewVM refOldValue = m_refItemWidthEditor;
                // A virtual check decides the change; by default it rejects the same instance, so
                // rebinding to an unchanged editor is silent.
                if (ValidateItemWidthEditorChange(refOldValue, value))
                {
                    m_refItemWidthEditor = value;
                    // The hook runs before any listener is notified, letting a subclass update
                    // dependent state first.
                    HandleItemWidthEditorChanged(refOldValue, m_refItemWidthEditor);
                    NotifyPropertyChanged("ItemWidthEditor");
                    // The typed event is raised after the generic property notification, so both
                    // see the stored value.
                    RaiseItemWidthEditorChanged(refOldValue, m_refItemWidthEditor);
                }
            }
        }
        protected NamedValueViewVM m_refItemWidthEditor;
        /// <summary>
        /// ItemWidthEditor property changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ItemWidthEditorChanged;
        /// <summary>
        /// Raises the ItemWidthEditor changed event
        /// </summary>
        /// <remarks>Usefull for inherited classes which need to raise this event</remarks>
        /// <param name="refOldValue">value of ItemWidthEditor before the change</param>
        /// <param name="refNewValue">value of ItemWidthEditor after the change</param>
        protected void RaiseItemWidthEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // Raising is skipped when there are no subscribers, because invoking a null event
            // would throw.
            if (ItemWidthEditorChanged != null)
            {
                ItemWidthEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Asks for the change of ItemWidthEditor
        /// </summary>
        /// <param name="refOldValue">current value</param>
        /// <param name="refRequestedValue">value requested for assignment</param>
        /// <returns>true by default, false if the new value is the same as the current one</returns>
        protected virtual bool ValidateItemWidthEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // Identity rather than equality: a new instance with the same content still triggers
            // notifications.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }
        /// <summary>
        /// Handles the changed of ItemWidthEditor
        /// </summary>
        /// <param name="refOldValue">ItemWidthEditor value before the change</param>
        /// <param name="refNewValue">ItemWidthEditor value after the change</param>
        protected virtual void HandleItemWidthEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        { }
        #endregion
        #region ItemHeightEditor

        /// <summary>
        /// Gets and sets the ItemHeightEditor property.
        /// </summary>
        public NamedValueViewVM ItemHeightEditor
        {
            get { return m_refItemHeightEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refItemHeightEditor;
                // Same sequence as the width editor: validate, store, hook, generic notification,
                // typed event.
                if (ValidateItemHeightEditorChange(refOldValue, value))
                {
                    m_refItemHeightEditor = value;
                    HandleItemHeightEditorChanged(refOldValue, m_refItemHeightEditor);
                    NotifyPropertyChanged("ItemHeightEditor");
                    RaiseItemHeightEditorChanged(refOldValue, m_refItemHeightEditor);
                }
            }
        }
        protected NamedValueViewVM m_refItemHeightEditor;
        /// <summary>
        /// ItemHeightEditor property changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ItemHeightEditorChanged;
        /// <summary>
        /// Raises the ItemHeightEditor changed event
        /// </summary>
        /// <remarks>Usefull for inherited classes which need to raise this event</remarks>
        /// <param name="refOldValue">value of ItemHeightEditor before the change</param>
        /// <param name="refNewValue">value of ItemHeightEditor after the change</param>
        protected void RaiseItemHeightEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (ItemHeightEditorChanged != null)
            {
                ItemHeightEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Asks for the change of ItemHeightEditor
        /// </summary>
        /// <param name="refOldValue">current value</param>
        /// <param name="refRequestedValue">value requested for assignment</param>
        /// <returns>true by default, false if the new value is the same as the current one</returns>
        protected virtual bool ValidateItemHeightEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // Overriding this can veto a change; returning true for the same instance would make
            // every refresh send notifications again.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }
        /// <summary>
        /// Handles the changed of ItemHeightEditor
        /// </summary>
        /// <param name="refOldValue">ItemHeightEditor value before the change</param>
        /// <param name="refNewValue">ItemHeightEditor value after the change</param>
        protected virtual void HandleItemHeightEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        { }
        #endregion
        #endregion

        /// <summary>
        /// Base editors are bound before the size editors, so a subclass that extends this method
        /// sees all inherited editors already refreshed.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // Without a properties view the size editors keep their previous instances.
            if (PropertiesView != null)
            {
                // A lookup that returns null still goes through the setter and clears the editor
                // if one was set before.
                ItemWidthEditor = PropertiesView.GetPropertyEditor("ItemWidth", null);
                ItemHeightEditor = PropertiesView.GetPropertyEditor("ItemHeight", null);
            }
        }
    }

    /// <summary>
    /// Adds an editor for the focused item index on top of the item size editors.
    /// </summary>
    public class FocusedCollectionQuickAccessEditorVM : CollectionWithItemSizeQuickAccessEditorVM
    {
        #region Observed Properties
        #region FocusedIndexEditor

        /// <summary>
        /// Gets and sets the FocusedIndexEditor property.
        /// </summary>
        public NamedValueViewVM FocusedIndexEditor
        {
            get { return m_refFocusedIndexEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refFocusedIndexEditor;
                // The virtual check by default blocks reassignment of the same instance, so
                // repeated refreshes stay silent.
                if (ValidateFocusedIndexEditorChange(refOldValue, value))
                {
                    m_refFocusedIndexEditor = value;
                    // The hook precedes both notifications so subclass state is consistent when
                    // listeners react.
                    HandleFocusedIndexEditorChanged(refOldValue, m_refFocusedIndexEditor);
                    NotifyPropertyChanged("FocusedIndexEditor");
                    RaiseFocusedIndexEditorChanged(refOldValue, m_refFocusedIndexEditor);
                }
            }
        }
        protected NamedValueViewVM m_refFocusedIndexEditor;
        /// <summary>
        /// FocusedIndexEditor property changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> FocusedIndexEditorChanged;
        /// <summary>
        /// Raises the FocusedIndexEditor changed event
        /// </summary>
        /// <remarks>Usefull for inherited classes which need to raise this event</remarks>
        /// <param name="refOldValue">value of FocusedIndexEditor before the change</param>
        /// <param name="refNewValue">value of FocusedIndexEditor after the change</param>
        protected void RaiseFocusedIndexEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // With no subscribers the event is null and is not invoked.
            if (FocusedIndexEditorChanged != null)
            {
                FocusedIndexEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Asks for the change of FocusedIndexEditor
        /// </summary>
        /// <param name="refOldValue">current value</param>
        /// <param name="refRequestedValue">value requested for assignment</param>
        /// <returns>true by default, false if the new value is the same as the current one</returns>
        protected virtual bool ValidateFocusedIndexEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }
        /// <summary>
        /// Handles the changed of FocusedIndexEditor
        /// </summary>
        /// <param name="refOldValue">FocusedIndexEditor value before the change</param>
        /// <param name="refNewValue">FocusedIndexEditor value after the change</param>
        protected virtual void HandleFocusedIndexEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        { }
        #endregion
        #endregion

        /// <summary>
        /// Calls the base first, which refreshes the inherited editors, then binds the focused
        /// index editor.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            if (PropertiesView != null)
            {
                // The focused index editor is bound to the property named "SelectedIndex", not to
                // one named after the editor.
                FocusedIndexEditor = PropertiesView.GetPropertyEditor("SelectedIndex", null);
            }
        }
    }
}
