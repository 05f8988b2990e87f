using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.Workspace.Panels
{
    /// <summary>
    /// Represents a panel options menu item.
    /// </summary>
    public class PanelOptionsMenuItem : IFWViewModel
    {
        #region Variables

        /// <summary>
        /// The 'IsChecked' property value holder.
        /// </summary>
        protected bool m_refIsChecked;

        #endregion

        /// <summary>
        /// Gets or sets the header of this menu item.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if this item can be checked or not.
        /// </summary>
        public bool IsCheckable { get; set; }

        /// <summary>
        /// Set directly without change notification, so bindings read only the value present when
        /// they first evaluate.
        /// </summary>
        public bool IsSortFilterOption { get; set; }

        #region IsChecked

        /// <summary>
        /// Gets or sets a value indicating if this item is checked or not.
        /// </summary>
        public bool IsChecked
        {
            get { return m_refIsChecked; }
            set
            {
                bool refOldValue = m_refIsChecked;
                // Only a real change passes; re-checking an already checked item raises no
                // notification or IsCheckedChanged event.
                if (!ValidateIsCheckedChange(refOldValue, value))
                {
                    return;
                }

                m_refIsChecked = value;
                // The override hook runs before listeners, so subclasses can update dependent
                // state that IsCheckedChanged subscribers then see.
                HandleIsCheckedChanged(refOldValue, m_refIsChecked);
                NotifyPropertyChanged("IsChecked");
                RaiseIsCheckedChanged(refOldValue, m_refIsChecked);
            }
        }

        /// <summary>
        /// Occurs when the value of the 'IsChecked' property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsCheckedChanged;
        /// <summary>
        /// Raise the 'IsCheckedChanged' event.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refNewValue">The new property value after modification.</param>
        protected void RaiseIsCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsCheckedChanged != null)
            {
                this.IsCheckedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the 'IsChecked' property changes.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refRequestedValue">The new requested property value.</param>
        /// <returns>true if the new value is valid. otherwise, false.</returns>
        protected virtual bool ValidateIsCheckedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handling routine for validated changes on the 'IsChecked' property.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refNewValue">The new property value after modification.</param>
        protected virtual void HandleIsCheckedChanged(bool refOldValue, bool refNewValue) { }

        #endregion
        
        /// <summary>
        /// Gets or sets a value indicating if this item is a separator or not.
        /// </summary>
        public bool IsSeparator { get; set; }

        /// <summary>
        /// Gets or sets the command to launch when this item is clicked.
        /// </summary>
        public IFWDelegateCommand Command { get; set; }
    }
}
