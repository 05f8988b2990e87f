using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Collections
{
    /// <summary>
    /// Properties section for the flip-book layout; it exposes two editors looked up by property
    /// name, each with the same validate, store, hook, notify and raise sequence as the circular
    /// panel section.
    /// </summary>
    public class FlipChartQuickAccessEditorVM: PropertiesSectionEditorVM
    {
        #region Protected members

        /// <summary>
        /// Is touch to flip enable editor for FlipChart panel (boolean value editor)
        /// </summary>
        protected NamedValueViewVM m_refIsTapToFlipEnableEditor;

        /// <summary>
        /// Items interaction editor for FlipChart panel (boolean value editor)
        /// </summary>
        protected NamedValueViewVM m_refItemsInteractionEditor;

        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the isTouchToFlip editor
        /// </summary>
        /// <value>
        /// The IsTapToFlipEnableEditor
        /// </value>
        public NamedValueViewVM IsTapToFlipEnableEditor
        {
            get
            {
                return m_refIsTapToFlipEnableEditor;
            }
            set
            {
                // The old reference is captured before the field is overwritten so the hook and
                // the event can both report what was replaced.
                NamedValueViewVM refOldValue = m_refIsTapToFlipEnableEditor;

                // Only a different reference passes, so assigning the same editor again raises
                // neither PropertyChanged nor IsTapToFlipEnableEditorChanged.
                if (ValidateIsTapToFlipEnableEditorChange(refOldValue, value))
                {
                    m_refIsTapToFlipEnableEditor = value;
                    // The hook runs after the field is stored and before any notification, so
                    // listeners see the state a derived class settled.
                    HandleIsTapToFlipEnableEditorChanged(refOldValue, m_refIsTapToFlipEnableEditor);
                    NotifyPropertyChanged("IsTapToFlipEnableEditor");
                    RaiseIsTapToFlipEnableEditorChanged(refOldValue, m_refIsTapToFlipEnableEditor);
                }
            }
        }

        /// <summary>
        /// Occurs when [IsTapToFlipEnableEditor editor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> IsTapToFlipEnableEditorChanged;

        /// <summary>
        /// Raises the IsTapToFlipEnableEditor editor changed.
        /// </summary>
        protected void RaiseIsTapToFlipEnableEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // Raising is skipped when nobody subscribed; the check keeps the invocation from
            // throwing on a null delegate.
            if (IsTapToFlipEnableEditorChanged != null)
            {
                IsTapToFlipEnableEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the IsTapToFlipEnableEditor editor change.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refRequestedValue">The reference requested value.</param>
        /// <returns></returns>
        protected virtual bool ValidateIsTapToFlipEnableEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // Reference comparison only: a different instance counts as a change even if it edits
            // the same property.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the IsTapToFlipEnableEditor editor changed.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected virtual void HandleIsTapToFlipEnableEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the items interaction editor
        /// </summary>
        /// <value>
        /// The ItemsInteractionEditor
        /// </value>
        public NamedValueViewVM ItemsInteractionEditor
        {
            get
            {
                return m_refItemsInteractionEditor;
            }
            set
            {
                NamedValueViewVM refOldValue = m_refItemsInteractionEditor;

                // Same pattern as IsTapToFlipEnableEditor: only a different reference stores, runs
                // the hook and notifies.
                if (ValidateItemsInteractionEditorChange(refOldValue, value))
                {
                    m_refItemsInteractionEditor = value;
                    HandleItemsInteractionEditorChanged(refOldValue, m_refItemsInteractionEditor);
                    NotifyPropertyChanged("ItemsInteractionEditor");
                    RaiseItemsInteractionEditorChanged(refOldValue, m_refItemsInteractionEditor);
                }
            }
        }

        /// <summary>
        /// Occurs when [ItemsInteractionEditor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ItemsInteractionEditorChanged;

        /// <summary>
        /// Raises the ItemsInteractionEditor changed.
        /// </summary>
        protected void RaiseItemsInteractionEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (ItemsInteractionEditorChanged != null)
            {
                ItemsInteractionEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the ItemsInteractionEditor change.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refRequestedValue">The reference requested value.</param>
        /// <returns></returns>
        protected virtual bool ValidateItemsInteractionEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // Reference inequality only, so reassigning the same instance never notifies.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the ItemsInteractionEditor changed.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected virtual void HandleItemsInteractionEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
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
            // Without a properties view both editors keep their previous references; they are not
            // cleared.
            if (PropertiesView != null)
            {
                // retrieve the property editor for IsTapToFlipEnableEditor property
                IsTapToFlipEnableEditor = PropertiesView.GetPropertyEditor("IsTapToFlipEnabled", null);

                // retrieve the property editor for ItemsInteractionEditor property
                ItemsInteractionEditor = PropertiesView.GetPropertyEditor("IsItemsInteractionEnabled", null);
            }
        }
        #endregion
    }
}
