using System.ComponentModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Editor for a <see cref="DesignNamedValueVM"/> view model as converter input value.
    /// </summary>
    public class ConverterInputEditorVM : NamedValueEditor
    {
        #region Constructor

        public ConverterInputEditorVM(IIFWServicesLocator refServicesLocator, DesignConverterInputVM refConverterInput)
            : base(refServicesLocator, refConverterInput)
        { }

        #endregion //Constructor

        #region Internal members

        /// <summary>
        /// Handles the design named value changed.
        /// </summary>
        protected override void HandleDesignNamedValueChanged(DesignNamedValueVM refOldValue,
            DesignNamedValueVM refNewValue)
        {
            base.HandleDesignNamedValueChanged(refOldValue, refNewValue);
            // Skipped while this editor is itself writing the design value, so the value just
            // typed is not read back and overwritten.
            if (!m_bIgnoreDesignNamedValueChanges)
            {
                // Suppresses HandleEditionValueChanged, so refreshing from the design does not
                // record an undo action or write the value back.
                m_bIgnoreEditionValueChanges = true;
                UpdateEditionValue();
                m_bIgnoreEditionValueChanges = false;
            }
        }

        /// <summary>
        /// Called when the design named value has changed.
        /// </summary>
        protected override void OnDesignNamedValueValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            base.OnDesignNamedValueValueChanged(sender, args);

            if (!m_bIgnoreDesignNamedValueChanges)
            {
                // Same guard as above, for a change of the value inside the current named value
                // rather than a swap of the named value.
                m_bIgnoreEditionValueChanges = true;
                UpdateEditionValue();
                m_bIgnoreEditionValueChanges = false;
            }
        }

        /// <summary>
        /// Handles the edition value changed.
        /// </summary>
        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            // Runs only for changes made by the user and only when a named value is attached; the
            // other guarded paths reset EditionValue through UpdateEditionValue.
            if ((!m_bIgnoreEditionValueChanges) && (DesignNamedValue != null) && (DesignNamedValue != null))
            {
                // Start recording an undo/redo action.
                SellaNex.Composer.Extensibility.Helpers.UndoHelper.TryStartActionRecording(ServicesLocator, "Set converter input in editor", null, false);

                // A cleared editor writes a default value rather than an explicit null, so the
                // input falls back to its default.
                if (EditionValue == null)
                {
                    // The new value is null. So set a default value.
                    m_bIgnoreDesignNamedValueChanges = true;
                    // The flag stops the resulting design change event from calling
                    // UpdateEditionValue and resetting the editor mid-edit.
                    DesignNamedValue.SetValue(new DesignDefaultValueVM());
                    m_bIgnoreDesignNamedValueChanges = false;
                }
                else
                {
                    // Set the new design value.
                    m_bIgnoreDesignNamedValueChanges = true;
                    // The typed value is wrapped as an explicit design value; UpdateEditionValue
                    // reads it back only from this type.
                    DesignExplicityValueVM refNewDesignValue = new DesignExplicityValueVM(EditionValue);
                    DesignNamedValue.SetValue(refNewDesignValue);
                    m_bIgnoreDesignNamedValueChanges = false;
                }

                // Stop recording the current undo/redo action.
                SellaNex.Composer.Extensibility.Helpers.UndoHelper.TryStopActionRecording(ServicesLocator, null);
            }
        }

        /// <summary>
        /// Updates the edition value.
        /// </summary>
        protected virtual void UpdateEditionValue()
        {
            // If the design value is an explicit value..
            m_bIgnoreEditionValueChanges = true;
            // Anything other than an explicit value, such as a default value or none, shows as an
            // empty editor.
            if ((DesignNamedValue != null) && (DesignNamedValue.Value != null) && (DesignNamedValue.Value is DesignExplicityValueVM))
            {
                // .. then use its value.
                EditionValue = (DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue;
            }
            else
            {
                // .. else set an empty explicit value.
                EditionValue = null;
            }
            // The flag is cleared unconditionally, which also clears it for callers that set it
            // before calling; nesting these guards is not supported.
            m_bIgnoreEditionValueChanges = false;
        }
        
        /// <summary>
        /// Guard flags for the two-way sync between the edited value and the design value; each is
        /// true only for the length of a write in the other direction.
        /// </summary>
        protected bool m_bIgnoreEditionValueChanges;
        protected bool m_bIgnoreDesignNamedValueChanges;

        #endregion //Internal members
    }
}
