/*
 * Keeps the name, value type and description of a named value as a view model that raises
 * property-change notifications. Each setter compares with != and does nothing on an equal value,
 * so listeners only hear real changes. Setting ValueType also moves a "DNVD_VT" reference from the
 * old DesignTypeVM to the new one before notifying. Dispose clears ValueType, which releases that
 * reference through the same path before the base class disposes.
 */
using System;

using SellaNex.Events;

using SellaNex.MVVM.ViewModel;
using System.Windows.Controls;


namespace SellaNex.Composer.Common
{
    public abstract class DesignNamedValueDefinitionVM : IFWViewModel
    {
        #region Properties

        /// <remarks>
        /// Notified: yes (per design)
        /// </remarks>
        public string Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                if (m_refName != value)
                {
                    m_refName = value;

                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <remarks>
        /// Notified: yes (per design)
        /// </remarks>
        public DesignTypeVM ValueType
        {
            get
            {
                return m_refValueType;
            }
            set
            {
                // The old value is captured before assignment so HandleValueTypeChanged can
                // release its reference.
                DesignTypeVM refOldValueType = m_refValueType;

                if (m_refValueType != value)
                {
                    m_refValueType = value;
                    // The reference is moved before NotifyPropertyChanged, so listeners see the
                    // type already holding it.
                    HandleValueTypeChanged(refOldValueType, m_refValueType);
                    NotifyPropertyChanged("ValueType");
                }
            }
        }

        /// <remarks>
        /// Notified: yes (per design)
        /// </remarks>
        public string Description 
        {
            get
            {
                return m_refDescription;
            }
            set
            {
                if (m_refDescription != value)
                {
                    m_refDescription = value;

                    NotifyPropertyChanged("Description");
                }
            } 
        }

        /// <remarks>
        /// Notified: no (per design)
        /// </remarks>
        public virtual bool CanBeBindingTarget 
        { 
            // True by default; subclasses override this to opt out of being a binding target.
            get 
            { 
                return true;
            }
        }

        /// <remarks>
        /// Notified: per implementation
        /// explaination about the behaviour of an NVD
        /// </remarks>
        public virtual object HelpInfos { get; set; }
        #endregion

        #region Members

        /// <summary>
        /// Item Name.
        /// </summary>
        protected string m_refName = String.Empty;

        /// <summary>
        /// Item value type.
        /// </summary>
        protected DesignTypeVM m_refValueType = null;

        /// <summary>
        /// Item Description
        /// </summary>
        protected string m_refDescription = String.Empty;

        #endregion

        #region Constructors

        protected DesignNamedValueDefinitionVM()
        {

        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Adding an item needs no work; only removal disposes.
        /// </summary>
        protected void OnReferencesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {

        }

        /// <summary>
        /// The removed item in e.Param must be a non-null IDisposable here, or this call throws.
        /// </summary>
        protected void OnReferencesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as IDisposable).Dispose();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Update the Design type Reference.
        /// </summary>
        /// <param name="refOldValue">Previous reference.</param>
        /// <param name="refNewValue">New reference.</param>
        protected virtual void HandleValueTypeChanged(DesignTypeVM refOldValue, DesignTypeVM refNewValue)
        {
            // A null side is skipped, so the first set from null and the clear to null each touch
            // one type only.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DNVD_VT");
            }

            if (refNewValue != null)
            {
                // The same tag is added here and removed above, so every AddReference has a
                // matching RemoveReference.
                refNewValue.AddReference("DNVD_VT");
            }
        }

        /// <summary>
        /// Dispose data.
        /// </summary>
        public override void Dispose()
        {
            // Setting null goes through the setter and releases the "DNVD_VT" reference on the
            // current type; it runs before base.Dispose.
            ValueType = null;
            base.Dispose();
        }
        #endregion
    }
}
