/*
 * Keeps a binding state for a design value and publishes each real change to it: the BindingState
 * setter stores the new state, runs the overridable hook, raises the generic notification and then
 * BindingStateChanged.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Provides a default value view model item that may be binded or not
    /// </summary>
    public class DesignUndeterminateValueVM : DesignValueVM
    {
        #region Properties
        //--------------Properties--------------

        protected UndeterminateValueBindingStates m_refBindingState;
        /// <summary>
        /// The constructor never assigns this, so it starts at the default of
        /// UndeterminateValueBindingStates, and nothing is raised until a different state is first
        /// assigned.
        /// </summary>
        public UndeterminateValueBindingStates BindingState
        {
            get
            {
                return m_refBindingState;
            }

            // Public, unlike the model setters of the sibling value types, so any caller may
            // change the state; assigning the current state is ignored and fires nothing.
            set
            {
                var refOldValue = m_refBindingState;
                if (m_refBindingState != value)
                {
                    m_refBindingState = value;
                    HandleBindingStateChanged(refOldValue, m_refBindingState);
                    NotifyPropertyChanged("BindingState");
                    RaiseBindingStateChanged(refOldValue, m_refBindingState);
                }
            }
        }
        
        #endregion //Properties
        #region Events
        //--------------Events--------------

        public event IFWPropertyChangedEventHandler<UndeterminateValueBindingStates> BindingStateChanged;
        /// <summary>
        /// Checks for subscribers first, so raising with none attached does nothing.
        /// </summary>
        protected void RaiseBindingStateChanged(UndeterminateValueBindingStates refOldValue, UndeterminateValueBindingStates refNewValue)
        {
            if (BindingStateChanged != null)
            {
                BindingStateChanged(this, new IFWPropertyChangedEventArgs<UndeterminateValueBindingStates>(refOldValue, refNewValue));
            }
        }
        
        #endregion //Events
        #region Constructors
        //--------------Constructors--------------

        public DesignUndeterminateValueVM()
            : base()
        {
        }
        
        #endregion //Constructors
        #region Methods
        //--------------Methods--------------

        protected virtual void HandleBindingStateChanged(UndeterminateValueBindingStates refOldValue, UndeterminateValueBindingStates refNewValue)
        {
        }
        
        #endregion //Methods
    }
}
