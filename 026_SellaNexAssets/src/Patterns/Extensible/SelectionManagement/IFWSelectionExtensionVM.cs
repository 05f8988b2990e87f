using SellaNex.DataModel;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Patterns.Extensible.SelectionManagement
{
    /// <summary>
    /// Base class that describes an IFW selection extension.
    /// </summary>
    public abstract class IFWSelectionExtensionVM : IFWModelWrapperExtensionVM, IIFWSelectionExtensionVM
    {
        /// <summary>
        /// Current IsSelected property value.
        /// </summary>
        protected bool m_refIsSelected;

        /// <summary>
        /// Current EvaluateIsSelectedDelegate property value.
        /// </summary>
        protected IFWSelectionExtensionEvaluateIsSelectedDelegate m_refEvaluateIsSelectedDelegate;

        /// <summary>
        /// Gets or sets the IsSelected property value.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_refIsSelected;
            }
            set
            {
                bool refOldValue = m_refIsSelected;

                if (refOldValue != value)
                {
                    // The veto delegate is consulted only for a real change; when it is null every
                    // change is allowed, and when it returns false the stored value, notifications
                    // and event all stay untouched.
                    bool refCanChangeState = EvaluateIsSelectedDelegate == null ? true : EvaluateIsSelectedDelegate(value, this);

                    if (refCanChangeState == true)
                    {
                        m_refIsSelected = value;
                        // The derived-class hook runs before NotifyPropertyChanged and the event,
                        // so overrides see the new value stored but listeners have not yet been
                        // told.
                        HandleIsSelectedChanged(refOldValue, this.m_refIsSelected);

                        // notify property changed
                        NotifyPropertyChanged("IsSelected");

                        // set event
                        RaiseIsSelectedChanged(refOldValue, this.m_refIsSelected);
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the IsSelected property value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        /// <summary>
        /// Raises the <see cref="IsSelectedChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles the IsSelected property change.
        /// </summary>
        /// <param name="refOldValue">Old property value.</param>
        /// <param name="refNewValue">New property value.</param>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the EvaluateIsSelectedDelegate property value.
        /// </summary>
        public IFWSelectionExtensionEvaluateIsSelectedDelegate EvaluateIsSelectedDelegate
        {
            get
            {
                return m_refEvaluateIsSelectedDelegate;
            }
            set
            {
                IFWSelectionExtensionEvaluateIsSelectedDelegate refOldValue = m_refEvaluateIsSelectedDelegate;

                // The default validation rejects assigning the same delegate again, so re-setting
                // it raises no notification; overrides that return true on equal values will
                // notify every time.
                if (ValidateEvaluateIsSelectedDelegateChange(refOldValue, value))
                {
                    m_refEvaluateIsSelectedDelegate = value;
                    HandleEvaluateIsSelectedDelegateChanged(refOldValue, m_refEvaluateIsSelectedDelegate);

                    // notify property changed
                    NotifyPropertyChanged("EvaluateIsSelectedDelegate");

                    // set event
                    RaiseEvaluateIsSelectedDelegateChanged(refOldValue, m_refEvaluateIsSelectedDelegate);
                }
            }
        }

        /// <summary>
        /// Occurs when the EvaluateIsSelectedDelegate property value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSelectionExtensionEvaluateIsSelectedDelegate> EvaluateIsSelectedDelegateChanged;

        /// <summary>
        /// Raises the <see cref="EvaluateIsSelectedDelegateChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseEvaluateIsSelectedDelegateChanged(IFWSelectionExtensionEvaluateIsSelectedDelegate refOldValue, IFWSelectionExtensionEvaluateIsSelectedDelegate refNewValue)
        {
            if (EvaluateIsSelectedDelegateChanged != null)
            {
                EvaluateIsSelectedDelegateChanged(this, new IFWPropertyChangedEventArgs<IFWSelectionExtensionEvaluateIsSelectedDelegate>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the proposed value is OK.
        /// Returns true if yes, false otherwise.
        /// </summary>
        /// <param name="refOldValue">Old property value.</param>
        /// <param name="refRequestedValue">Proposed property value.</param>
        protected virtual bool ValidateEvaluateIsSelectedDelegateChange(IFWSelectionExtensionEvaluateIsSelectedDelegate refOldValue, IFWSelectionExtensionEvaluateIsSelectedDelegate refRequestedValue)
        {
            // done only in this delegate is different from the old one
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Hnadles the EvaluateIsSelectedDelegate property change.
        /// </summary>
        /// <param name="refOldValue">Old property value.</param>
        /// <param name="refNewValue">New property value.</param>
        protected virtual void HandleEvaluateIsSelectedDelegateChanged(IFWSelectionExtensionEvaluateIsSelectedDelegate refOldValue, IFWSelectionExtensionEvaluateIsSelectedDelegate refNewValue)
        {
        }

        /// <summary>
        /// Selects the binded object.
        /// </summary>
        /// <param name="refModel">Model on which to operate.</param>
        public virtual void AddToSelection(IFWAbstractModel refModel = null)
        {
            // A null model means "this object"; a non-null model acts only when it is the very
            // model this view model wraps, so callers can broadcast one model to many view models.
            if (refModel == null || refModel == this.Model)
            {
                this.IsSelected = true;
            }
        }

        /// <summary>
        /// Removes the binded object from the selection.
        /// </summary>
        /// <param name="refModel">Model on which to operate.</param>
        public virtual void RemoveFromSelection(IFWAbstractModel refModel = null)
        {
            // Removal and clearing are the same operation here; overriding ClearFromSelection also
            // changes RemoveFromSelection.
            ClearFromSelection(refModel);
        }

        /// <summary>
        /// Clears the selection of the binded object.
        /// </summary>
        /// <param name="refModel">Model on which to operate.</param>
        public virtual void ClearFromSelection(IFWAbstractModel refModel = null)
        {
            // Setting IsSelected to false still passes through the veto delegate, so a clear can
            // be refused.
            if (refModel == null || refModel == this.Model)
            {
                this.IsSelected = false;
            }
        }
    }
}
