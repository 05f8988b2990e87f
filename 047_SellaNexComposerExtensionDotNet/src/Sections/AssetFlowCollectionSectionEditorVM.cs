/*
 * Exposes three property editors from a section's property view as separately observable
 * properties, on top of the item-size collection section editor. UpdateEditors first lets the base
 * class refresh. It then looks up the entries named "ExpansionFactor", "WingSpan" and
 * "CurtainAperture" in PropertiesView and assigns each found entry's Editor, cast to
 * PropertyEditor, to the matching property. Every property setter runs the same sequence:
 * validate, store, call the Handle hook, notify by name, then raise its own typed changed event
 * with the old and new values. Dispose clears all three editors through the setters before
 * disposing the base, so listeners get a final change to null.
 */
using System;
using System.ComponentModel;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// The three editor properties below share one pattern, so a change to one region's logic
    /// applies equally to the others. The protected virtual Validate and Handle methods are where a
    /// subclass can refuse or react to a change.
    /// </summary>
    public class AssetFlowCollectionSectionEditorVM : CollectionWithItemSizeSectionEditorVM
    {
        #region Property Expansion Factor Editor

        /// <summary>
        /// Backing field for ExpansionFactorEditor. Because it is protected, a subclass may write
        /// it directly, but that skips validation, the Handle hook and both notifications.
        /// </summary>
        protected SellaNex.Composer.Common.PropertyEditor m_refExpansionFactorEditor;

        /// <summary>
        /// Occurs when ExpansionFactorEditor Property changes
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.PropertyEditor> ExpansionFactorEditorChanged;

        /// <summary>
        /// Gets or sets ExpansionFactorEditor property.
        /// </summary>
        public SellaNex.Composer.Common.PropertyEditor ExpansionFactorEditor
        {
            get
            {
                return m_refExpansionFactorEditor;
            }

            set
            {
                SellaNex.Composer.Common.PropertyEditor refPreviousValue = m_refExpansionFactorEditor;

                // The default validator rejects a value that is not != to the current one.
                // Assigning the same editor twice therefore stores nothing and raises no events,
                // and an override can refuse other values too.
                if (ValidateExpansionFactorEditorChange(refPreviousValue, value))
                {
                    // The field is stored before the hook and the notifications run. That way
                    // HandleExpansionFactorEditorChanged, property-changed listeners and
                    // ExpansionFactorEditorChanged subscribers all read the new editor from the
                    // property.
                    m_refExpansionFactorEditor = value;
                    // The subclass hook runs before any outside listener is told, so an override
                    // can finish its own reaction to the new editor first.
                    HandleExpansionFactorEditorChanged(refPreviousValue, m_refExpansionFactorEditor);
                    this.NotifyPropertyChanged("ExpansionFactorEditor");
                    RaiseExpansionFactorEditorChanged(refPreviousValue, m_refExpansionFactorEditor);
                }
            }
        }

        /// <summary>
        /// Raises ExpansionFactorEditorChanged event
        /// </summary>
        protected void RaiseExpansionFactorEditorChanged(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refNewValue)
        {
            // With no subscribers the event is null and nothing is raised. Subscribers receive the
            // previous and the new editor, and either may be null, such as the null assigned by
            // Dispose.
            if (ExpansionFactorEditorChanged != null)
                ExpansionFactorEditorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.PropertyEditor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates new ExpansionFactor value (allows/disallows setting)
        /// </summary>
        /// <returns>True to allow new value; False to deny</returns>
        protected virtual bool ValidateExpansionFactorEditorChange(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refRequestedValue)
        {
            // Example: old null and requested editor E gives true; old E and requested E gives
            // false, which makes the setter a no-op.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles new ExpansionFactor value
        /// </summary>
        protected virtual void HandleExpansionFactorEditorChanged(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refNewValue)
        {
        }

        #endregion

        #region Property Wing Span Editor

        /// <summary>
        /// Backing field for WingSpanEditor, changed through the same validate, store, handle,
        /// notify and raise sequence.
        /// </summary>
        protected SellaNex.Composer.Common.PropertyEditor m_refWingSpanEditor;

        /// <summary>
        /// Occurs when WingSpanEditor Property changes
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.PropertyEditor> WingSpanEditorChanged;

        /// <summary>
        /// Gets or sets WingSpanEditor property.
        /// </summary>
        public SellaNex.Composer.Common.PropertyEditor WingSpanEditor
        {
            get
            {
                return m_refWingSpanEditor;
            }

            set
            {
                SellaNex.Composer.Common.PropertyEditor refPreviousValue = m_refWingSpanEditor;

                if (ValidateWingSpanEditorChange(refPreviousValue, value))
                {
                    m_refWingSpanEditor = value;
                    HandleWingSpanEditorChanged(refPreviousValue, m_refWingSpanEditor);
                    this.NotifyPropertyChanged("WingSpanEditor");
                    RaiseWingSpanEditorChanged(refPreviousValue, m_refWingSpanEditor);
                }
            }
        }

        /// <summary>
        /// Raises WingSpanEditorChanged event
        /// </summary>
        protected void RaiseWingSpanEditorChanged(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refNewValue)
        {
            if (WingSpanEditorChanged != null)
                WingSpanEditorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.PropertyEditor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates new WingSpan value (allows/disallows setting)
        /// </summary>
        /// <returns>True to allow new value; False to deny</returns>
        protected virtual bool ValidateWingSpanEditorChange(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles new WingSpan value
        /// </summary>
        protected virtual void HandleWingSpanEditorChanged(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refNewValue)
        {
        }

        #endregion

        #region Property Curtain Aperture Editor

        /// <summary>
        /// Backing field for CurtainApertureEditor, filled from the view entry named
        /// "CurtainAperture".
        /// </summary>
        protected SellaNex.Composer.Common.PropertyEditor m_refCurtainApertureEditor;

        /// <summary>
        /// Occurs when CurtainApertureEditor Property changes
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.PropertyEditor> CurtainApertureEditorChanged;

        /// <summary>
        /// Gets or sets CurtainApertureEditor property.
        /// </summary>
        public SellaNex.Composer.Common.PropertyEditor CurtainApertureEditor
        {
            get
            {
                return m_refCurtainApertureEditor;
            }

            set
            {
                SellaNex.Composer.Common.PropertyEditor refPreviousValue = m_refCurtainApertureEditor;

                if (ValidateCurtainApertureEditorChange(refPreviousValue, value))
                {
                    m_refCurtainApertureEditor = value;
                    HandleCurtainApertureEditorChanged(refPreviousValue, m_refCurtainApertureEditor);
                    this.NotifyPropertyChanged("CurtainApertureEditor");
                    RaiseCurtainApertureEditorChanged(refPreviousValue, m_refCurtainApertureEditor);
                }
            }
        }

        /// <summary>
        /// Raises CurtainApertureEditorChanged event
        /// </summary>
        protected void RaiseCurtainApertureEditorChanged(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refNewValue)
        {
            if (CurtainApertureEditorChanged != null)
                CurtainApertureEditorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.PropertyEditor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates new CurtainAperture value (allows/disallows setting)
        /// </summary>
        /// <returns>True to allow new value; False to deny</returns>
        protected virtual bool ValidateCurtainApertureEditorChange(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles new CurtainAperture value
        /// </summary>
        protected virtual void HandleCurtainApertureEditorChanged(SellaNex.Composer.Common.PropertyEditor refOldValue, SellaNex.Composer.Common.PropertyEditor refNewValue)
        {
        }

        #endregion

        /// <summary>
        /// Runs the base refresh first, then binds the three editors. When PropertiesView is null,
        /// every lookup is skipped and the current editors stay in place.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            if (PropertiesView != null)
            {
                // When a lookup yields null, the matching if below skips the assignment, so that
                // property keeps its previous editor.
                SellaNex.Composer.Common.NamedValueViewVM expansionFactorEditor = PropertiesView.GetPropertyEditor("ExpansionFactor");
                SellaNex.Composer.Common.NamedValueViewVM wingSpanEditor = PropertiesView.GetPropertyEditor("WingSpan");
                SellaNex.Composer.Common.NamedValueViewVM curtainEditor = PropertiesView.GetPropertyEditor("CurtainAperture");

                // The as cast yields null when the found entry's Editor is not a PropertyEditor.
                // For example, an existing ExpansionFactorEditor E is then replaced by null, and
                // the change events fire with old E and new null.
                if (expansionFactorEditor != null)
                    ExpansionFactorEditor = expansionFactorEditor.Editor as SellaNex.Composer.Common.PropertyEditor;

                if (wingSpanEditor != null)
                    WingSpanEditor = wingSpanEditor.Editor as SellaNex.Composer.Common.PropertyEditor;

                if (curtainEditor != null)
                    CurtainApertureEditor = curtainEditor.Editor as SellaNex.Composer.Common.PropertyEditor;
            }
        }

        /// <summary>
        /// Assigning null through each setter, rather than to the fields, runs the Handle hooks and
        /// raises the changed events with the old editor and null, so subscribers can let go of it.
        /// Properties that are already null fail validation and raise nothing.
        /// </summary>
        public override void Dispose()
        {
            ExpansionFactorEditor = null;
            WingSpanEditor = null;
            CurtainApertureEditor = null;
            // Base disposal comes last, after all three editor notifications have gone out.
            base.Dispose();
        }
    }
}
