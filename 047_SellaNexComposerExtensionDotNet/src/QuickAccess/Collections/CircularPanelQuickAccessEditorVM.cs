using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Collections
{
    /// <summary>
    /// Circular Panel properties editor section view model
    /// </summary>
    public class CircularPanelQuickAccessEditorVM: PropertiesSectionEditorVM
    {
        #region Protected members
        /// <summary>
        /// Starting point editor for Circular panel (double value editor)
        /// </summary>
        protected NamedValueViewVM m_refStartingPointEditor;

        /// <summary>
        /// Collection size editor for Circular panel (double value editor)
        /// </summary>
        protected NamedValueViewVM m_refCollectionSizeEditor;

        /// <summary>
        /// Inner radius editor for Circular panel (double value editor)
        /// </summary>
        protected NamedValueViewVM m_refInnerRadiusEditor;

        /// <summary>
        /// Item angle editor for Circular panel (double value editor)
        /// </summary>
        protected NamedValueViewVM m_refItemAngleEditor;

        /// <summary>
        /// Item spacing editor for Circular panel (double value editor)
        /// </summary>
        protected NamedValueViewVM m_refItemSpacingEditor;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the starting point editor
        /// </summary>
        /// <value>
        /// The starting point editor
        /// </value>
        public NamedValueViewVM StartingPointEditor
        {
            get
            {
                return m_refStartingPointEditor;
            }
            set
            {
                // The old reference is captured before the field is overwritten so the hook and
                // the event can both report what was replaced.
                NamedValueViewVM refOldValue = m_refStartingPointEditor;

                // Only a different reference passes, so assigning the same editor again does
                // nothing: no hook, no PropertyChanged, no StartingPointEditorChanged.
                if (ValidateStartingPointEditorChange(refOldValue, value))
                {
                    // The field is stored before the hook runs, so an override of
                    // HandleStartingPointEditorChanged already sees the new editor through the
                    // property.
                    m_refStartingPointEditor = value;
                    // The hook runs before any notification, so work done by a derived class is
                    // finished before bindings and event listeners react.
                    HandleStartingPointEditorChanged(refOldValue, m_refStartingPointEditor);
                    // Bindings are told first and the typed event follows, both after the field
                    // and the hook are settled.
                    NotifyPropertyChanged("StartingPointEditor");
                    RaiseStartingPointEditorChanged(refOldValue, m_refStartingPointEditor);
                }
            }
        }

        /// <summary>
        /// Occurs when [starting point editor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> StartingPointEditorChanged;

        /// <summary>
        /// Raises the starting point editor changed.
        /// </summary>
        protected void RaiseStartingPointEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // Raising is skipped when nobody subscribed; the check keeps the invocation from
            // throwing on a null delegate.
            if (StartingPointEditorChanged != null)
            {
                StartingPointEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the starting point editor change.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refRequestedValue">The reference requested value.</param>
        /// <returns></returns>
        protected virtual bool ValidateStartingPointEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // Reference comparison only: a different NamedValueViewVM instance counts as a change
            // even if it edits the same property. Null to null is no change, null to an editor and
            // back are changes.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the starting point editor changed.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected virtual void HandleStartingPointEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }
        /// <summary>
        /// Gets or sets the collection size editor
        /// </summary>
        /// <value>
        /// The collection size editor
        /// </value>
        public NamedValueViewVM CollectionSizeEditor
        {
            get
            {
                return m_refCollectionSizeEditor;
            }
            set
            {
                NamedValueViewVM refOldValue = m_refCollectionSizeEditor;

                // Same pattern as StartingPointEditor: only a different reference stores, runs the
                // hook and notifies.
                if (ValidateCollectionSizeEditorChange(refOldValue, value))
                {
                    m_refCollectionSizeEditor = value;
                    // The hook sees the already stored editor and runs before PropertyChanged and
                    // CollectionSizeEditorChanged.
                    HandleCollectionSizeEditorChanged(refOldValue, m_refCollectionSizeEditor);
                    NotifyPropertyChanged("CollectionSizeEditor");
                    RaiseCollectionSizeEditorChanged(refOldValue, m_refCollectionSizeEditor);
                }
            }
        }

        /// <summary>
        /// Occurs when [collection size editor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> CollectionSizeEditorChanged;

        /// <summary>
        /// Raises the collection size editor changed.
        /// </summary>
        protected void RaiseCollectionSizeEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (CollectionSizeEditorChanged != null)
            {
                CollectionSizeEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the collection size editor change.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refRequestedValue">The reference requested value.</param>
        /// <returns></returns>
        protected virtual bool ValidateCollectionSizeEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // Reference inequality only; overrides may tighten this but returning true for equal
            // references would fire notifications for no change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the collection size editor changed.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected virtual void HandleCollectionSizeEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the inner radius editor
        /// </summary>
        /// <value>
        /// The inner radius editor
        /// </value>
        public NamedValueViewVM InnerRadiusEditor
        {
            get
            {
                return m_refInnerRadiusEditor;
            }
            set
            {
                NamedValueViewVM refOldValue = m_refInnerRadiusEditor;

                // Same pattern as StartingPointEditor: only a different reference stores, runs the
                // hook and notifies.
                if (ValidateInnerRadiusEditorChange(refOldValue, value))
                {
                    m_refInnerRadiusEditor = value;
                    HandleInnerRadiusEditorChanged(refOldValue, m_refInnerRadiusEditor);
                    NotifyPropertyChanged("InnerRadiusEditor");
                    RaiseInnerRadiusEditorChanged(refOldValue, m_refInnerRadiusEditor);
                }
            }
        }

        /// <summary>
        /// Occurs when [inner radius editor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> InnerRadiusEditorChanged;

        /// <summary>
        /// Raises the inner radius editor changed.
        /// </summary>
        protected void RaiseInnerRadiusEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (InnerRadiusEditorChanged != null)
            {
                InnerRadiusEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the inner radius editor change.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refRequestedValue">The reference requested value.</param>
        /// <returns></returns>
        protected virtual bool ValidateInnerRadiusEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // Reference inequality only, so reassigning the same instance never notifies.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the inner radius editor changed.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected virtual void HandleInnerRadiusEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the item angle editor.
        /// </summary>
        /// <value>
        /// The item angle editor.
        /// </value>
        public NamedValueViewVM ItemAngleEditor
        {
            get
            {
                return m_refItemAngleEditor;
            }
            set
            {
                NamedValueViewVM refOldValue = m_refItemAngleEditor;

                // Same pattern as StartingPointEditor: only a different reference stores, runs the
                // hook and notifies.
                if (ValidateItemAngleEditorChange(refOldValue, value))
                {
                    m_refItemAngleEditor = value;
                    HandleItemAngleEditorChanged(refOldValue, m_refItemAngleEditor);
                    NotifyPropertyChanged("ItemAngleEditor");
                    RaiseItemAngleEditorChanged(refOldValue, m_refItemAngleEditor);
                }
            }
        }

        /// <summary>
        /// Occurs when [item angle editor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ItemAngleEditorChanged;

        /// <summary>
        /// Raises the item angle editor changed.
        /// </summary>
        protected void RaiseItemAngleEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (ItemAngleEditorChanged != null)
            {
                ItemAngleEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the item angle editor change.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refRequestedValue">The reference requested value.</param>
        /// <returns></returns>
        protected virtual bool ValidateItemAngleEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // Reference inequality only, so reassigning the same instance never notifies.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the item angle editor changed.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected virtual void HandleItemAngleEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the item spacing editor.
        /// </summary>
        /// <value>
        /// The item spacing editor.
        /// </value>
        public NamedValueViewVM ItemSpacingEditor
        {
            get
            {
                return m_refItemSpacingEditor;
            }
            set
            {
                NamedValueViewVM refOldValue = m_refItemSpacingEditor;

                // Same pattern as StartingPointEditor: only a different reference stores, runs the
                // hook and notifies.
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
        /// Occurs when [item spacing editor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ItemSpacingEditorChanged;

        /// <summary>
        /// Raises the item spacing editor changed.
        /// </summary>
        protected void RaiseItemSpacingEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (ItemSpacingEditorChanged != null)
            {
                ItemSpacingEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the item spacing editor change.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refRequestedValue">The reference requested value.</param>
        /// <returns></returns>
        protected virtual bool ValidateItemSpacingEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // Reference inequality only, so reassigning the same instance never notifies.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the item spacing editor changed.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected virtual void HandleItemSpacingEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion

        #region PropertiesSectionView view model methods

        /// <summary>
        /// Update form editor controls.
        /// </summary>
        protected override void UpdateEditors()
        {
            // The base update runs first so PropertiesView reflects its work before the editors
            // are looked up.
            base.UpdateEditors();
            // Without a properties view the five editors keep their previous references; they are
            // not cleared.
            if (PropertiesView != null)
            {
                // retrieve the property editor for StartingPointEditor property
                StartingPointEditor = PropertiesView.GetPropertyEditor("FirstAngle", null);

                // retrieve the property editor for CollectionSizeEditor property
                CollectionSizeEditor = PropertiesView.GetPropertyEditor("CircularPanelAngle", null);

                // retrieve the property editor for InnerRadiusEditor property
                InnerRadiusEditor = PropertiesView.GetPropertyEditor("InnerRadius", null);

                // retrieve the property editor for ItemAngleEditor property
                ItemAngleEditor = PropertiesView.GetPropertyEditor("ItemAngle", null);

                // retrieve the property editor for ItemSpacingEditor property
                ItemSpacingEditor = PropertiesView.GetPropertyEditor("ItemSpacing", null);
            }
        }
        #endregion
    }
}
