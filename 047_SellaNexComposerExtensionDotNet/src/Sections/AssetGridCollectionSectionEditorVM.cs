/*
 * Exposes the item spacing and orientation editors of a section's property view as observable
 * properties, built on the item-size collection section editor. UpdateEditors refreshes the base
 * first, then looks up "ItemSpacing" and "Axis" in PropertiesView and stores each entry's Editor
 * as a PropertyEditor. Each setter validates, stores, calls its Handle hook, notifies by name and
 * raises a typed event with the old and new values. Dispose clears both editors through the
 * setters before disposing the base.
 */
using System.ComponentModel;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    public class AssetGridCollectionSectionEditorVM : CollectionWithItemSizeSectionEditorVM
    {
        #region Property ItemSpacing Editor

        /// <summary>
        /// Protected backing field. Writing it directly from a subclass bypasses validation, the
        /// hook and both notifications.
        /// </summary>
        protected SellaNex.Composer.Common.PropertyEditor m_refItemSpacingEditor;

        /// <summary>
        /// Occurs when ItemSpacingEditor Property changes
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.PropertyEditor> ItemSpacingEditorChanged;

        /// <summary>
        /// Gets or sets ItemSpacingEditor property.
        /// </summary>
        public SellaNex.Composer.Common.PropertyEditor ItemSpacingEditor
        {
            get
            {
                return m_refItemSpacingEditor;
            }

            set
            {
                SellaNex.Composer.Common.PropertyEditor refPreviousValue = m_refItemSpacingEditor;

                // The default check passes only when the new editor differs from the current one
                // by !=, so setting the same editor again is silent.
                if (ValidateItemSpacingEditorChange(refPreviousValue, value))
                {
                    m_refItemSpacingEditor = value;
                    // Runs after the field is updated and before outside listeners hear of it, so
                    // an override sees the new editor already in place.
                    HandleItemSpacingEditorChanged(refPreviousValue, m_refItemSpacingEditor);
                    this.NotifyPropertyChanged("ItemSpacingEditor");
                    RaiseItemSpacingEditorChanged(refPreviousValue, m_refItemSpacingEditor);
                }
            }
        }

        /// <summary>
        /// Raises ItemSpacingEditorChanged event
        /// </summary>
        protected void RaiseItemSpacingEditorChanged(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refNewValue)
        {
            if (ItemSpacingEditorChanged != null)
                ItemSpacingEditorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.PropertyEditor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates new ItemSpacing value (allows/disallows setting)
        /// </summary>
        /// <returns>True to allow new value; False to deny</returns>
        protected virtual bool ValidateItemSpacingEditorChange(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refRequestedValue)
        {
            // Example: old E and requested null gives true, which is how Dispose gets its
            // notification; old null and requested null gives false.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles new ItemSpacing value
        /// </summary>
        protected virtual void HandleItemSpacingEditorChanged(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refNewValue)
        {
        }

        #endregion

        #region Property Orientation Editor

        /// <summary>
        /// Backing field for OrientationEditor, which UpdateEditors fills from the view entry named
        /// "Axis".
        /// </summary>
        protected SellaNex.Composer.Common.PropertyEditor m_refOrientationEditor;

        /// <summary>
        /// Occurs when OrientationEditor Property changes
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.PropertyEditor> OrientationEditorChanged;

        /// <summary>
        /// Gets or sets OrientationEditor property.
        /// </summary>
        public SellaNex.Composer.Common.PropertyEditor OrientationEditor
        {
            get
            {
                return m_refOrientationEditor;
            }

            set
            {
                SellaNex.Composer.Common.PropertyEditor refPreviousValue = m_refOrientationEditor;

                if (ValidateOrientationEditorChange(refPreviousValue, value))
                {
                    m_refOrientationEditor = value;
                    HandleOrientationEditorChanged(refPreviousValue, m_refOrientationEditor);
                    this.NotifyPropertyChanged("OrientationEditor");
                    RaiseOrientationEditorChanged(refPreviousValue, m_refOrientationEditor);
                }
            }
        }

        /// <summary>
        /// Raises OrientationEditorChanged event
        /// </summary>
        protected void RaiseOrientationEditorChanged(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refNewValue)
        {
            // Raised last, after NotifyPropertyChanged, and only when at least one handler is
            // attached.
            if (OrientationEditorChanged != null)
                OrientationEditorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.PropertyEditor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates new Orientation value (allows/disallows setting)
        /// </summary>
        /// <returns>True to allow new value; False to deny</returns>
        protected virtual bool ValidateOrientationEditorChange(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles new Orientation value
        /// </summary>
        protected virtual void HandleOrientationEditorChanged(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refNewValue)
        {
        }

        #endregion

        /// <summary>
        /// A null PropertiesView skips both lookups and leaves the current editors unchanged.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            if (PropertiesView != null)
            {
                SellaNex.Composer.Common.NamedValueViewVM itemSpacingEditor = PropertiesView.GetPropertyEditor("ItemSpacing");
                // The orientation editor is looked up under the name "Axis", not "Orientation". If
                // the lookup yields null for that name, OrientationEditor keeps its last value.
                SellaNex.Composer.Common.NamedValueViewVM orientationEditor = PropertiesView.GetPropertyEditor("Axis");
                
                // A found entry whose Editor is not a PropertyEditor sets the property to null
                // through the as cast. That fires the change events if an editor was set before.
                if (itemSpacingEditor != null)
                    ItemSpacingEditor = itemSpacingEditor.Editor as SellaNex.Composer.Common.PropertyEditor;
                if (orientationEditor != null)
                    OrientationEditor = orientationEditor.Editor as SellaNex.Composer.Common.PropertyEditor;
            }
        }

        /// <summary>
        /// Clearing through the setters raises change events only for editors that were non-null,
        /// and the base is disposed after both.
        /// </summary>
        public override void Dispose()
        {
            ItemSpacingEditor = null;
            OrientationEditor = null;
            base.Dispose();
        }
    }

}
