/*
 * Exposes five property editors of a circular panel's properties section as separate bindable
 * properties. Each one is found by property name in PropertiesView. Every editor follows one
 * pattern: a protected field, a virtual Validate hook that decides whether a set takes effect, a
 * virtual Handle hook, a NotifyPropertyChanged call and a typed changed event carrying old and new
 * values. UpdateEditors refreshes all five from the current view after the base update. Dispose
 * clears them before disposing the base.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// Inherits PropertiesView, NotifyPropertyChanged, UpdateEditors and Dispose from
    /// PropertiesSectionEditorVM.
    /// </summary>
    public class CircularPanelCollectionSectionEditorVM : PropertiesSectionEditorVM
    {
        /// <summary>
        /// Backing field for ItemAngleEditor; derived classes that write it directly bypass the
        /// hooks, the notification and the event.
        /// </summary>
        protected PropertyEditor m_refItemAngleEditor;
        public event IFWPropertyChangedEventHandler<PropertyEditor> ItemAngleEditorChanged;
        /// <summary>
        /// Raised only when a handler is attached, with this view model as sender.
        /// </summary>
        protected void RaiseItemAngleEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            if (ItemAngleEditorChanged != null)
                ItemAngleEditorChanged(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
        }
        /// <summary>
        /// By default a set is accepted only when the requested editor differs from the current one
        /// by !=, so assigning the same editor again raises nothing. Overrides can return false to
        /// reject a change outright.
        /// </summary>
        protected virtual bool ValidateItemAngleEditorChange(PropertyEditor refOldValue,
                                                             PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Runs after the field holds the new editor but before bindings and event subscribers hear
        /// of it, so overrides can prepare dependent state first.
        /// </summary>
        protected virtual void HandleItemAngleEditorChanged(PropertyEditor refOldValue,
                                                            PropertyEditor refNewValue)
        {
        }

        public PropertyEditor ItemAngleEditor
        {
            get { return m_refItemAngleEditor; }
            set
            {
                // The old value is captured before validation so it can be passed to the hook, the
                // notification path and the event.
                PropertyEditor refOldValue = m_refItemAngleEditor;
                if (ValidateItemAngleEditorChange(refOldValue, value))
                {
                    m_refItemAngleEditor = value;
                    HandleItemAngleEditorChanged(refOldValue, m_refItemAngleEditor);
                    NotifyPropertyChanged("ItemAngleEditor");
                    // The typed event fires last, after the property-changed notification, so both
                    // kinds of observer already see the new editor through the getter.
                    RaiseItemAngleEditorChanged(refOldValue, m_refItemAngleEditor);
                }
            }
        }

        /// <summary>
        /// Same pattern as ItemAngleEditor, for the ItemSpacing property.
        /// </summary>
        protected PropertyEditor m_refItemSpacingEditor;
        public event IFWPropertyChangedEventHandler<PropertyEditor> ItemSpacingEditorChanged;
        protected void RaiseItemSpacingEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            if (ItemSpacingEditorChanged != null)
                ItemSpacingEditorChanged(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
        }
        protected virtual bool ValidateItemSpacingEditorChange(PropertyEditor refOldValue,
                                                               PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleItemSpacingEditorChanged(PropertyEditor refOldValue,
                                                              PropertyEditor refNewValue)
        {
        }

        /// <summary>
        /// Set through the same validate, store, handle, notify, raise sequence as ItemAngleEditor.
        /// </summary>
        public PropertyEditor ItemSpacingEditor
        {
            get { return m_refItemSpacingEditor; }
            set
            {
                PropertyEditor refOldValue = m_refItemSpacingEditor;
                if (ValidateItemSpacingEditorChange(refOldValue, value))
                {
                    m_refItemSpacingEditor = value;
                    HandleItemSpacingEditorChanged(refOldValue, m_refItemSpacingEditor);
                    NotifyPropertyChanged("ItemSpacingEditor");
                    RaiseItemSpacingEditorChanged(refOldValue, m_refItemSpacingEditor);
                }
            }
        }

        /// <summary>
        /// Same pattern, but UpdateEditors fills it from the property named FirstAngle rather than
        /// one named after the editor.
        /// </summary>
        protected PropertyEditor m_refStartingPointEditor;
        public event IFWPropertyChangedEventHandler<PropertyEditor> StartingPointEditorChanged;
        protected void RaiseStartingPointEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            if (StartingPointEditorChanged != null)
                StartingPointEditorChanged(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
        }
        protected virtual bool ValidateStartingPointEditorChange(PropertyEditor refOldValue,
                                                                 PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleStartingPointEditorChanged(PropertyEditor refOldValue,
                                                                PropertyEditor refNewValue)
        {
        }

        /// <summary>
        /// Holds the editor for the FirstAngle property.
        /// </summary>
        public PropertyEditor StartingPointEditor
        {
            get { return m_refStartingPointEditor; }
            set
            {
                PropertyEditor refOldValue = m_refStartingPointEditor;
                if (ValidateStartingPointEditorChange(refOldValue, value))
                {
                    m_refStartingPointEditor = value;
                    HandleStartingPointEditorChanged(refOldValue, m_refStartingPointEditor);
                    NotifyPropertyChanged("StartingPointEditor");
                    RaiseStartingPointEditorChanged(refOldValue, m_refStartingPointEditor);
                }
            }
        }

        /// <summary>
        /// Same pattern; UpdateEditors fills it from the CircularPanelAngle property.
        /// </summary>
        protected PropertyEditor m_refCollectionSizeEditor;
        public event IFWPropertyChangedEventHandler<PropertyEditor> CollectionSizeEditorChanged;
        protected void RaiseCollectionSizeEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            if (CollectionSizeEditorChanged != null)
                CollectionSizeEditorChanged(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
        }
        protected virtual bool ValidateCollectionSizeEditorChange(PropertyEditor refOldValue,
                                                                  PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleCollectionSizeEditorChanged(PropertyEditor refOldValue,
                                                                 PropertyEditor refNewValue)
        {
        }

        /// <summary>
        /// Holds the editor for the CircularPanelAngle property.
        /// </summary>
        public PropertyEditor CollectionSizeEditor
        {
            get { return m_refCollectionSizeEditor; }
            set
            {
                PropertyEditor refOldValue = m_refCollectionSizeEditor;
                if (ValidateCollectionSizeEditorChange(refOldValue, value))
                {
                    m_refCollectionSizeEditor = value;
                    HandleCollectionSizeEditorChanged(refOldValue, m_refCollectionSizeEditor);
                    NotifyPropertyChanged("CollectionSizeEditor");
                    RaiseCollectionSizeEditorChanged(refOldValue, m_refCollectionSizeEditor);
                }
            }
        }

        /// <summary>
        /// Same pattern, for the InnerRadius property.
        /// </summary>
        protected PropertyEditor m_refInnerRadiusEditor;
        public event IFWPropertyChangedEventHandler<PropertyEditor> InnerRadiusEditorChanged;
        protected void RaiseInnerRadiusEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            if (InnerRadiusEditorChanged != null)
                InnerRadiusEditorChanged(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
        }
        protected virtual bool ValidateInnerRadiusEditorChange(PropertyEditor refOldValue,
                                                               PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleInnerRadiusEditorChanged(PropertyEditor refOldValue,
                                                              PropertyEditor refNewValue)
        {
        }

        /// <summary>
        /// Holds the editor for the InnerRadius property.
        /// </summary>
        public PropertyEditor InnerRadiusEditor
        {
            get { return m_refInnerRadiusEditor; }
            set
            {
                PropertyEditor refOldValue = m_refInnerRadiusEditor;
                if (ValidateInnerRadiusEditorChange(refOldValue, value))
                {
                    m_refInnerRadiusEditor = value;
                    HandleInnerRadiusEditorChanged(refOldValue, m_refInnerRadiusEditor);
                    NotifyPropertyChanged("InnerRadiusEditor");
                    RaiseInnerRadiusEditorChanged(refOldValue, m_refInnerRadiusEditor);
                }
            }
        }

        #region PropertiesSectionEditorVM Overrides

        /// <summary>
        /// Re-reads the five editors each time the base class refreshes its editors.
        /// </summary>
        protected override void UpdateEditors()
        {
            // The base update runs first, so PropertiesView and its editors are current before the
            // lookups below.
            base.UpdateEditors();
            // With no view, all five editors keep whatever they held before.
            if (PropertiesView != null)
            {
                var itemAngleProperty = PropertiesView.GetPropertyEditor("ItemAngle", null);
                var itemSpacingProperty = PropertiesView.GetPropertyEditor("ItemSpacing", null);
                // Both names are looked up with a null second argument, as the other lookups are.
                var startingPointProperty = PropertiesView.GetPropertyEditor("FirstAngle", null);
                var collectionSizeProperty = PropertiesView.GetPropertyEditor("CircularPanelAngle", null);
                var innerRadiusProperty = PropertiesView.GetPropertyEditor("InnerRadius", null);

                // A missing property leaves its editor unchanged. A property whose Editor is not a
                // PropertyEditor sets the editor to null through the as cast. Each assignment goes
                // through the setter, so only editors that actually changed raise notifications.
                if (itemAngleProperty != null)
                    ItemAngleEditor = itemAngleProperty.Editor as PropertyEditor;

                if (itemSpacingProperty != null)
                    ItemSpacingEditor = itemSpacingProperty.Editor as PropertyEditor;

                if (startingPointProperty != null)
                    StartingPointEditor = startingPointProperty.Editor as PropertyEditor;

                if (collectionSizeProperty != null)
                    CollectionSizeEditor = collectionSizeProperty.Editor as PropertyEditor;

                if (innerRadiusProperty != null)
                    InnerRadiusEditor = innerRadiusProperty.Editor as PropertyEditor;
            }
        }

        /// <summary>
        /// Clears every editor before the base is disposed, so subscribers see each editor that was
        /// set change to null while the base is still intact.
        /// </summary>
        public override void Dispose()
        {
            // These go through the setters, not the fields, so Handle overrides and event
            // subscribers get a last change to release any handlers they attached to the old
            // editor. Editors already null raise nothing.
            ItemAngleEditor = null;
            ItemSpacingEditor = null;
            StartingPointEditor = null;
            CollectionSizeEditor = null;
            InnerRadiusEditor = null;
            // Called last so the base's own teardown does not run before the notifications above.
            base.Dispose();
        }

        #endregion
    }
}
