/*
 * Adds an observable IsNew flag to a panel items category and passes its name straight to the base
 * category. Setting IsNew follows the validate, store, hook, notify, typed-event order, so
 * IsNewChanged handlers receive the old and new values after bindings have been told.
 */
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.ViewModel.ViewModel.Stencils
{
    public class DaxPanelCategoryVM : PanelItemsCategoryVM
    {
        #region Observed property IsNew
        protected bool m_refIsNew;
        public bool IsNew
        {
            get { return m_refIsNew; }
            set
            {
                bool refOldValue = m_refIsNew;
                if (ValidateIsNewChange(refOldValue, value))
                {
                    m_refIsNew = value;
                    HandleIsNewChanged(refOldValue, m_refIsNew);
                    NotifyPropertyChanged("IsNew");
                    RaiseIsNewChanged(refOldValue, m_refIsNew);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsNewChanged;
        protected void RaiseIsNewChanged(bool refOldValue, bool refNewValue)
        {
            if (IsNewChanged != null)
            {
                IsNewChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The default rule lets a change through only when the flag actually flips, so repeated
        /// assignments of the same value raise nothing; an override can veto changes.
        /// </summary>
        protected virtual bool ValidateIsNewChange(bool refOldValue, bool refRequestedValue) { return (refOldValue != refRequestedValue); }
        protected virtual void HandleIsNewChanged(bool refOldValue, bool refNewValue) { }
        #endregion

        public DaxPanelCategoryVM(string name): base(name) { }

    }
}
