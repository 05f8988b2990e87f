using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// Property panel section for a linear gauge. It exposes the editors for the empty and full
    /// gauge sources, the ratio value and the min and max values, and refreshes them from
    /// PropertiesView in UpdateEditors.
    /// </summary>
    public class LinearGaugeSectionEditorVM : PropertiesSectionEditorVM
    {
        #region SourceEmptyGaugeEditor

        /// <summary> WritePropertyDescription
        /// Access to the field m_refSourceEmptyGaugeEditor (read/write).
        /// </summary>
        protected NamedValueViewVM m_refSourceEmptyGaugeEditor;

        public NamedValueViewVM SourceEmptyGaugeEditor
        {
            get { return m_refSourceEmptyGaugeEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refSourceEmptyGaugeEditor;
                // The check is by reference, so assigning the same instance again leads to no hook
                // call, no notification and no event.
                if (m_refSourceEmptyGaugeEditor != value)
                {
                    m_refSourceEmptyGaugeEditor = value;
                    // The order is fixed: the virtual hook runs first, then the binding
                    // notification, then the typed event. Subclasses therefore see the new value
                    // before any listener does.
                    HandleSourceEmptyGaugeEditorChanged(refOldValue, m_refSourceEmptyGaugeEditor);
                    NotifyPropertyChanged("SourceEmptyGaugeEditor");
                    RaiseSourceEmptyGaugeEditorChanged(refOldValue, m_refSourceEmptyGaugeEditor);
                }
            }
        }

        /// <summary>
        /// Defines the event used to notify when the property SourceEmptyGaugeEditor changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> SourceEmptyGaugeEditorChanged;

        /// <summary WriteEventDescription="EventManager_voidEvent">EventManager_voidEvent
        /// Raises the event SourceEmptyGaugeEditor.
        /// </summary>
        /// <param name="refOldValue">The original value of the property.</param>
        /// <param name="refNewValue">The new value of the property.</param>
        protected void RaiseSourceEmptyGaugeEditorChanged (NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) 
        {
            // With no subscribers the event is null, and in that case nothing is raised.
            if (SourceEmptyGaugeEditorChanged != null)
            {
                SourceEmptyGaugeEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary> WriteMethodDescription_Void
        /// EventManager_VoidMethod
        /// </summary>
        /// <param name="refOldValue">Standard value as provided by RaiseSourceEmptyGaugeEditorChanged().</param>
        /// <param name="refNewValue">Standard value as provided by RaiseSourceEmptyGaugeEditorChanged().</param>
        protected virtual void HandleSourceEmptyGaugeEditorChanged (NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) 
        {
        }

        #endregion

        #region SourceFullGaugeEditor

        /// <summary> WritePropertyDescription
        /// Access to the field m_refSourceFullGaugeEditor (read/write).
        /// </summary>
        protected NamedValueViewVM m_refSourceFullGaugeEditor;

        public NamedValueViewVM SourceFullGaugeEditor
        {
            get { return m_refSourceFullGaugeEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refSourceFullGaugeEditor;
                if (m_refSourceFullGaugeEditor != value)
                {
                    m_refSourceFullGaugeEditor = value;
                    HandleSourceFullGaugeEditorChanged(refOldValue, m_refSourceFullGaugeEditor);
                    NotifyPropertyChanged("SourceFullGaugeEditor");
                    RaiseSourceFullGaugeEditorChanged(refOldValue, m_refSourceFullGaugeEditor);
                }
            }
        }

        /// <summary>
        /// Defines the event used to notify when the property SourceFullGaugeEditor changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> SourceFullGaugeEditorChanged;

        /// <summary WriteEventDescription="EventManager_voidEvent">EventManager_voidEvent
        /// Raises the event SourceFullGaugeEditor.
        /// </summary>
        /// <param name="refOldValue">The original value of the property.</param>
        /// <param name="refNewValue">The new value of the property.</param>
        protected void RaiseSourceFullGaugeEditorChanged (NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) 
        {
            if (SourceFullGaugeEditorChanged != null)
            {
                SourceFullGaugeEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary> WriteMethodDescription_Void
        /// EventManager_VoidMethod
        /// </summary>
        /// <param name="refOldValue">Standard value as provided by RaiseSourceFullGaugeEditorChanged().</param>
        /// <param name="refNewValue">Standard value as provided by RaiseSourceFullGaugeEditorChanged().</param>
        protected virtual void HandleSourceFullGaugeEditorChanged (NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) 
        {
        }

        #endregion

        #region RatioValueEditor

        /// <summary> WritePropertyDescription
        /// Access to the field m_refRatioValueEditor (read/write).
        /// </summary>
        protected NamedValueViewVM m_refRatioValueEditor;

        /// <summary>
        /// Unlike the two gauge source editors, this property only notifies bindings. There is no
        /// typed changed event and no override hook for it.
        /// </summary>
        public NamedValueViewVM RatioValueEditor
        {
            get { return m_refRatioValueEditor; }
            set
            {
                if (m_refRatioValueEditor != value)
                {
                    m_refRatioValueEditor = value;
                    NotifyPropertyChanged("RatioValueEditor");
                }
            }
        }

        #endregion

        #region MinValueEditor

        /// <summary> WritePropertyDescription
        /// Access to the field m_refMinValueEditor (read/write).
        /// </summary>
        protected NamedValueViewVM m_refMinValueEditor;

        public NamedValueViewVM MinValueEditor
        {
            get { return m_refMinValueEditor; }
            set
            {
                if (m_refMinValueEditor != value)
                {
                    m_refMinValueEditor = value;
                    NotifyPropertyChanged("MinValueEditor");
                }
            }
        }

        #endregion

        #region MaxValueEditor

        /// <summary> WritePropertyDescription
        /// Access to the field m_refMaxValueEditor (read/write).
        /// </summary>
        protected NamedValueViewVM m_refMaxValueEditor;

        public NamedValueViewVM MaxValueEditor
        {
            get { return m_refMaxValueEditor; }
            set
            {
                if (m_refMaxValueEditor != value)
                {
                    m_refMaxValueEditor = value;
                    NotifyPropertyChanged("MaxValueEditor");
                }
            }
        }

        #endregion

        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // When there is no PropertiesView, the editors keep whatever they held before instead
            // of being cleared.
            if (PropertiesView != null)
            {
                this.SourceEmptyGaugeEditor = PropertiesView.GetPropertyEditor("SourceEmptyGauge", null);
                this.SourceFullGaugeEditor = PropertiesView.GetPropertyEditor("SourceFullGauge", null);
                this.RatioValueEditor = PropertiesView.GetPropertyEditor("RatioValue", null);
                // The property names differ from the keys. MinValueEditor is bound to "EmptyValue"
                // and MaxValueEditor to "FullValue".
                this.MinValueEditor = PropertiesView.GetPropertyEditor("EmptyValue", null);
                // Each setter call raises its notifications separately, so listeners may observe a
                // partly updated set of editors while this block runs.
                this.MaxValueEditor = PropertiesView.GetPropertyEditor("FullValue", null);
            }
        }
    }
}
