using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.Workspace.Panels
{
    /// <summary>
    /// A sort choice: PropertyPath and Ascending are the arguments a sort call would use, and the
    /// header can change while the mode is active.
    /// </summary>
    public class PanelSortMode : IFWViewModel
    {
        #region Variables
        
        /// <summary>
        /// The 'IsActive' property value holder.
        /// </summary>
        protected bool m_refIsActive;

        #endregion

        /// <summary>
        /// Gets the header to display.
        /// </summary>
        public string DisplayedHeader
        {
            get
            {
                // The active label is used only when it has visible text; a blank ActiveHeader
                // falls back to Header.
                if (IsActive && !string.IsNullOrWhiteSpace(ActiveHeader))
                    return ActiveHeader;
                else
                    return Header;
            }
        }
        /// <summary>
        /// Gets or sets the header of this mode.
        /// </summary>
        public string Header { get; set; }
        /// <summary>
        /// Gets or sets the header to display when the mode is active.
        /// </summary>
        public string ActiveHeader { get; set; }
        /// <summary>
        /// Gets or sets the path of the property used to sort.
        /// </summary>
        public string PropertyPath { get; set; }
        /// <summary>
        /// Gets or sets a value indicating if the sort is ascending.
        /// </summary>
        public bool Ascending { get; set; }
        /// <summary>
        /// Gets or sets a value indicating if the sort applies to categories.
        /// </summary>
        public bool ApplyToCategories { get; set; }

        #region IsActive

        /// <summary>
        /// Gets or sets a value indicating if this mode is applied or not.
        /// </summary>
        public bool IsActive
        {
            get { return m_refIsActive; }
            set
            {
                bool refOldValue = m_refIsActive;
                if (!ValidateIsActiveChange(refOldValue, value))
                {
                    return;
                }

                m_refIsActive = value;
                // DisplayedHeader depends on IsActive, so HandleIsActiveChanged must keep raising
                // its notification; an override that skips the base call leaves the shown label
                // stale.
                HandleIsActiveChanged(refOldValue, m_refIsActive);
                NotifyPropertyChanged("IsActive");
                RaiseIsActiveChanged(refOldValue, m_refIsActive);
            }
        }

        /// <summary>
        /// Occurs when the value of the 'IsActive' property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsActiveChanged;
        /// <summary>
        /// Raise the 'IsActiveChanged' event.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refNewValue">The new property value after modification.</param>
        protected void RaiseIsActiveChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsActiveChanged != null)
            {
                this.IsActiveChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the 'IsActive' property changes.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refRequestedValue">The new requested property value.</param>
        /// <returns>true if the new value is valid. otherwise, false.</returns>
        protected virtual bool ValidateIsActiveChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handling routine for validated changes on the 'IsActive' property.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refNewValue">The new property value after modification.</param>
        protected virtual void HandleIsActiveChanged(bool refOldValue, bool refNewValue)
        {
            // Header and ActiveHeader are plain auto-properties, so changing them raises nothing;
            // only an IsActive change refreshes DisplayedHeader.
            NotifyPropertyChanged("DisplayedHeader");
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SellaNex.Composer.Common.Workspace.Panels.PanelSortMode"/> class.
        /// </summary>
        public PanelSortMode()
        {
        }
    }
}
