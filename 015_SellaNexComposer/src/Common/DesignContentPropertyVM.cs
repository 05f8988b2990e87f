using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// SellaNex Composer's design content property view model base class.
    /// </summary>
    public class DesignContentPropertyVM : IFWViewModel
    {
        #region Properties.
        /// <summary>
        /// Get or set the design property.
        /// </summary>
        public DesignPropertyVM DesignProperty
        {
            get { return m_refDesignProperty; }
            set
            {
                // The old value is captured before the field is overwritten so it can be released
                // and reported.
                DesignPropertyVM refOldValue = m_refDesignProperty;

                // Assigning the same property again does nothing, so its reference count never
                // rises twice for one holder.
                if (m_refDesignProperty != value)
                {
                    m_refDesignProperty = value;
                    // The reference swap runs before any notification, so listeners already see
                    // the new property holding the reference and the old one released.
                    HandleDesignPropertyChanged(refOldValue, m_refDesignProperty);
                    NotifyPropertyChanged("DesignProperty");
                    RaiseDesignPropertyChanged(refOldValue, m_refDesignProperty);
                }
            }
        }
        protected DesignPropertyVM m_refDesignProperty;
        #endregion

        #region Events.
        /// <summary>
        /// Occurs when the design property is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignPropertyVM> DesignPropertyChanged;
        /// <summary>
        /// Raise the DesignPropertyChanged event.
        /// </summary>
        /// <param name="refOldValue">The old property.</param>
        /// <param name="refNewValue">The new property.</param>
        protected void RaiseDesignPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            if (DesignPropertyChanged != null)
            {
                DesignPropertyChanged(this, new IFWPropertyChangedEventArgs<DesignPropertyVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Event handling.
        /// <summary>
        /// Design property changed handling.
        /// </summary>
        /// <param name="refOldValue">The old property.</param>
        /// <param name="refNewValue">The new property.</param>
        protected virtual void HandleDesignPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            // Either side may be null: assigning the first property only adds a reference, and
            // clearing it only removes one.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DCP_DP");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DCP_DP");
            }
        }
        #endregion

        #region Override Template methods.
        public override void Dispose()
        {
            DesignProperty = null;
            // Clearing the property first goes through the setter, so the hold on the current
            // property is released and listeners see it change to null before the base class
            // disposes.
            base.Dispose();
        }
        #endregion
    }
}
