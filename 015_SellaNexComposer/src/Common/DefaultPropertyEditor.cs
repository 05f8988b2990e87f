/*
 * Keeps an editor's EditionValue and its design property's value in step in both directions.
 * Changes from the design side (a new named value, a new value on it, or a new current value)
 * refresh EditionValue through UpdateEditionValue. Edits to EditionValue are written back as
 * default or explicit design values inside an undo action. Three flags stop each write from
 * starting the opposite update again.
 */
using SellaNex.ServicesLocator.Interfaces;


using SellaNex.Composer.Extensibility.Helpers;

using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model;
using System.ComponentModel;

namespace SellaNex.Composer.Common
{
    public class DefaultPropertyEditor : PropertyEditor
    {
        #region Properties and fields

        /// <summary>
        /// Set while UpdateEditionValue runs for a design-side change, so the resulting edition
        /// change is not written back as a new undoable value.
        /// </summary>
        protected bool m_bIgnoreEditionValueChanges = false;
        /// <summary>
        /// Set while this editor writes to DesignNamedValue, so the change events that write raises
        /// do not refresh EditionValue partway through.
        /// </summary>
        protected bool m_bIgnoreDesignPropertyValueChanges = false;
        /// <summary>
        /// Set while the editor re-reads a value it just stored, so that read-back is not written
        /// again and any inner-property change raised meanwhile is not recorded.
        /// </summary>
        protected bool m_bEditionValueCoerced = false;

        #endregion

        #region Initialize

        public DefaultPropertyEditor()
            : base()
        { }

        public DefaultPropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        { }

        #endregion

        #region Handlers

        /// <summary>
        /// Both design-side handlers refresh the editor only when the change did not come from this
        /// editor's own write.
        /// </summary>
        protected override void OnDesignNamedValueValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            base.OnDesignNamedValueValueChanged(sender, args);

            if (!m_bIgnoreDesignPropertyValueChanges)
            {
                m_bIgnoreEditionValueChanges = true;

                UpdateEditionValue();

                m_bIgnoreEditionValueChanges = false;
            }
        }

        protected virtual void OnDesignPropertyCurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            if (!m_bIgnoreDesignPropertyValueChanges)
            {
                m_bIgnoreEditionValueChanges = true;

                UpdateEditionValue();

                m_bIgnoreEditionValueChanges = false;
            }
        }

        /// <summary>
        /// Moves the CurrentValueChanged subscription from the old property to the new one, then
        /// loads the new property's value into the editor.
        /// </summary>
        protected override void HandleDesignNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            base.HandleDesignNamedValueChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                (refOldValue as DesignPropertyVM).CurrentValueChanged -= OnDesignPropertyCurrentValueChanged;
            }

            if (refNewValue != null)
            {
                (refNewValue as DesignPropertyVM).CurrentValueChanged += OnDesignPropertyCurrentValueChanged;
            }

            if (!m_bIgnoreDesignPropertyValueChanges)
            {
                m_bIgnoreEditionValueChanges = true;

                UpdateEditionValue();

                m_bIgnoreEditionValueChanges = false;
            }
        }

        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            if (refOldValue != null && refOldValue is INotifyPropertyChanged)
            {
                (refOldValue as INotifyPropertyChanged).PropertyChanged -= OnEditionValuePropertyChanged;
            }

            // Writes only when there is a target, the change did not come from a design-side
            // refresh, and it is not the read-back of an explicit write.
            if (DesignNamedValue != null && !m_bIgnoreEditionValueChanges && !m_bEditionValueCoerced)
            {
                UndoHelper.TryStartActionRecording(ServicesLocator, "Set property in editor");

                // A null edition value resets the property to its default instead of storing null
                // explicitly.
                if (refNewValue == null)
                {
                    m_bIgnoreDesignPropertyValueChanges = true;

                    DesignNamedValue.SetValue(new DesignDefaultValueVM());

                    m_bIgnoreDesignPropertyValueChanges = false;
                }
                else
                {
                    m_bIgnoreDesignPropertyValueChanges = true;

                    DesignExplicityValueVM refValueVM = new DesignExplicityValueVM(refNewValue);
                    DesignNamedValue.SetValue(refValueVM);

                    m_bIgnoreDesignPropertyValueChanges = false;

                    // Reads back what the design property now holds, so EditionValue reflects the
                    // stored value; the flag keeps this assignment from being written again.
                    m_bEditionValueCoerced = true;
                    UpdateEditionValue();
                    m_bEditionValueCoerced = false;
                }

                UndoHelper.TryStopActionRecording(ServicesLocator);
            }

            // Inner changes are watched only for values of the property whose definition is named
            // "Viewport", while the old value was unsubscribed above whatever its property.
            if (refNewValue != null && DesignNamedValue != null && DesignNamedValue.Definition.Name == "Viewport")
            {
                if (refNewValue is INotifyPropertyChanged)
                {
                    (refNewValue as INotifyPropertyChanged).PropertyChanged += OnEditionValuePropertyChanged;
                }
            }
        }

        /// <summary>
        /// Stores the changed object (the sender) again as a new explicit value, so a change to one
        /// of its inner properties becomes its own undo action.
        /// </summary>
        protected virtual void OnEditionValuePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!m_bEditionValueCoerced)
            {
                UndoHelper.TryStartActionRecording(ServicesLocator, "Inner property modified");

                m_bIgnoreDesignPropertyValueChanges = true;

                DesignExplicityValueVM refValueVM = new DesignExplicityValueVM(sender);

                DesignNamedValue.SetValue(refValueVM);

                m_bIgnoreDesignPropertyValueChanges = false;

                UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the explicit value when the design value is a DesignExplicityValueVM; otherwise,
        /// for example for a default value, it shows the property's CurrentValue.
        /// </summary>
        protected virtual void UpdateEditionValue()
        {
            if (DesignNamedValue != null)
            {
                if (DesignNamedValue.Value != null && (DesignNamedValue.Value is DesignExplicityValueVM))
                {
                    EditionValue = (DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue;
                }
                else
                {
                    EditionValue = (DesignNamedValue as DesignPropertyVM).CurrentValue;
                }
            }
        }
        #endregion

        #region IPropertyEditor

        public void Initialize(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
        {

        }

        #endregion
    }
}
