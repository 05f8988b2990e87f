/*
 * Two-way binding between a trigger argument's DesignNamedValue and the editor's EditionValue.
 * When the named value changes, the explicit value is loaded into EditionValue, or null for
 * anything else. When the user edits, the new value is written back as an explicit value, or as a
 * default value for null, inside one undo action. Two ignore flags stop each direction from
 * echoing back into the other.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DefaultTriggerArgumentEditor : TriggerArgumentEditor, IComparer
    {
        #region Constructor
        
        public DefaultTriggerArgumentEditor(IIFWServicesLocator refServicesLocator, DesignNamedValueVM refDesignTriggerArgument)
            : base(refServicesLocator, refDesignTriggerArgument)
        {
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Reloads EditionValue when the named value's content changes, unless this editor caused
        /// that change itself through SetValue.
        /// </summary>
        protected virtual void OnDesignNamedValueValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            if (!m_bIgnoreDesignNamedValueChanges)
            {
                UpdateEditionValue();
            }
        }

        #endregion

        #region Property changed handlers

        protected override void HandleDesignNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            base.HandleDesignNamedValueChanged(refOldValue, refNewValue);

            if (!m_bIgnoreDesignNamedValueChanges)
            {
                // The edition flag is raised during the reload, so HandleEditionValueChanged does
                // not write the loaded value straight back.
                m_bIgnoreEditionValueChanges = true;
                UpdateEditionValue();
                m_bIgnoreEditionValueChanges = false;
            }
        }

        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            if (!m_bIgnoreEditionValueChanges && DesignNamedValue != null)
            {
                // Recording around SetValue makes the edit a single undoable action.
                UndoHelper.TryStartActionRecording(ServicesLocator, "Set trigger argument in editor");

                // A null edition value becomes a DesignDefaultValueVM, clearing the argument to
                // its default instead of storing an explicit null.
                if (EditionValue == null)
                {
                    // Keeps OnDesignNamedValueValueChanged from reloading the value this editor is
                    // writing.
                    m_bIgnoreDesignNamedValueChanges = true;
                    DesignNamedValue.SetValue(new DesignDefaultValueVM());
                    m_bIgnoreDesignNamedValueChanges = false;
                }
                else
                {
                    m_bIgnoreDesignNamedValueChanges = true;
                    var value = new DesignExplicityValueVM(EditionValue);
                    DesignNamedValue.SetValue(value);
                    m_bIgnoreDesignNamedValueChanges = false;
                }

                UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }

        #endregion

        #region Private methods

        protected void UpdateEditionValue()
        {
            m_bIgnoreEditionValueChanges = true;

            // Only explicit values carry something to edit; default or other value kinds show as
            // null.
            if (DesignNamedValue != null && DesignNamedValue.Value != null && DesignNamedValue.Value is DesignExplicityValueVM)
            {
                EditionValue = (DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue;
            }
            else
            {
                EditionValue = null;
            }
            
            m_bIgnoreEditionValueChanges = false;
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Raised while the editor writes EditionValue itself.
        /// </summary>
        protected bool m_bIgnoreEditionValueChanges = false;
        /// <summary>
        /// Raised while the editor writes DesignNamedValue itself.
        /// </summary>
        protected bool m_bIgnoreDesignNamedValueChanges = false;
        
        #endregion
    }
}
