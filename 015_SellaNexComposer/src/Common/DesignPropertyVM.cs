/*
 * Holds a design property's current value and an optional property structure, each exposed with a
 * change hook or notification and a typed event carrying old and new values. Subclasses must
 * supply PerformPropertyRemoving. They may override the value-change hook and the
 * continuous-change pair, which do nothing here.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.PropertiesManagement;

namespace SellaNex.Composer.Common
{
    public abstract class DesignPropertyVM : DesignNamedValueVM
    {
        #region Fields
        #region CurrentValue
        protected object m_refCurrentValue;
        public object CurrentValue
        {
            get { return m_refCurrentValue; }
            set
            {
                object refOldValue = m_refCurrentValue;
                // There is no equality check, so every assignment runs the hook and raises both
                // notifications, even when the same value is stored again. For example, setting 5
                // twice fires CurrentValueChanged twice.
                m_refCurrentValue = value;
                HandleCurrentValueChanged(refOldValue, m_refCurrentValue);
                NotifyPropertyChanged("CurrentValue");
                RaiseCurrentValueChanged(refOldValue, m_refCurrentValue);
            }
        }
        public event IFWPropertyChangedEventHandler<object> CurrentValueChanged;
        protected void RaiseCurrentValueChanged(object refOldValue, object refNewValue)
        {
            if (CurrentValueChanged != null)
                CurrentValueChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
        } 
        #endregion

        #region PropertyStructure
        protected PropertyStructure m_refPropertyStructure;
        public PropertyStructure PropertyStructure
        {
            get { return m_refPropertyStructure; }
            set
            {
                PropertyStructure refOldValue = m_refPropertyStructure;
                // Unlike CurrentValue, reassigning the same structure is ignored.
                if (m_refPropertyStructure != value)
                {
                    m_refPropertyStructure = value;
                    NotifyPropertyChanged("PropertyStructure");
                    RaisePropertyStructureChanged(refOldValue, m_refPropertyStructure);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<PropertyStructure> PropertyStructureChanged;
        protected void RaisePropertyStructureChanged(PropertyStructure refOldValue, PropertyStructure refNewValue)
        {
            if (PropertyStructureChanged != null)
                PropertyStructureChanged(this, new IFWPropertyChangedEventArgs<PropertyStructure>(refOldValue, refNewValue));
        } 
        #endregion
        #endregion

        public DesignPropertyVM()
        { }

        public DesignPropertyVM(IIFWServicesLocator refServicesLocator,
            DesignPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refDefinition)
        {
            // The field starts as null, so the setter's guard skips the notifications and this
            // assignment fires nothing.
            PropertyStructure = null;
        }

        protected virtual void HandleCurrentValueChanged(object refOldValue, object refNewValue)
        {

        }

        public abstract void PerformPropertyRemoving();

        /// <summary>
        /// This and EndContinueousPropertyChange have empty default bodies. A subclass that needs
        /// to bracket a run of changes must override both.
        /// </summary>
        public virtual void InitializeContinueousPropertyChange() { }

        public virtual void EndContinueousPropertyChange() { }

        public override void Dispose()
        {
            // Clearing the structure raises PropertyStructureChanged with the previous structure,
            // if one was set, before the base class disposes.
            PropertyStructure = null;
            base.Dispose();
        }
    }
}
