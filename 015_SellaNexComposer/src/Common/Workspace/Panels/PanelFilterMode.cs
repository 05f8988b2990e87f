using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.Workspace.Panels
{    
    /// <summary>
    /// Filter mode used to filter items of panels.
    /// </summary>
    public class PanelFilterMode : IFWViewModel
    {
        #region Variables
        
        /// <summary>
        /// The 'IsActive' property value holder.
        /// </summary>
        protected bool m_refIsActive;

        #endregion

        /// <summary>
        /// Gets the header to display
        /// </summary>
        public string DisplayedHeader
        {
            get
            {
                // A blank active label falls back to Header, so a filter without ActiveHeader
                // shows the same text in both states.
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
        /// Gets or sets the header to display when the filter is active.
        /// </summary>
        public string ActiveHeader { get; set; }

        /// <summary>
        /// Gets or sets the Filter Method associated.
        /// </summary>
        public PanelFilterItemDelegate FilterMethod { get; set; }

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
                // DisplayedHeader is refreshed from here, so overrides of HandleIsActiveChanged
                // should call the base method.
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
            // IsActive itself does not apply or remove the filter on any category; the header is
            // the only thing this change updates.
            NotifyPropertyChanged("DisplayedHeader");
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SellaNex.Composer.Common.Workspace.Panels.PanelFilterMode"/> class.
        /// </summary>
        public PanelFilterMode()
        {
        }
    }
}
