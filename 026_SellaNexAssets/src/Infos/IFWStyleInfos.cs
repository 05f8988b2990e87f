using System.Xaml;

using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Infos
{
    /// <summary>
    /// Describes one style with observable name, description, category and browsable state; each
    /// setter raises both the generic property notification and its own typed event, only when the
    /// value actually changes.
    /// </summary>
    public class IFWStyleInfos : IFWItemInfo
    {

        #region Properties


        /// <summary>
        /// Excluded from synchronisation; the payload is filled from another instance through
        /// FillStyle rather than kept in step by the sync mechanism.
        /// </summary>
        [SellaNex.Attributes.IstarSync(skip = true)]
        public object Data { get; protected set; }

        protected string m_refDescription = "";
        /// <summary>
        /// The style description.
        /// </summary>
        public string Description
        {
            get
            {
                return m_refDescription;
            }
            set
            {
                string refOldValue = m_refDescription;
                // Equal values return early, so assigning the same string twice raises no
                // notification and no DescriptionChanged event.
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                    // The old value is captured before assignment so handlers receive both states,
                    // for example "" then "Header".
                    RaiseDescriptionChanged(refOldValue, m_refDescription);
                }
            }
        }
        /// <summary>
        /// The style description has changed.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> DescriptionChanged;
        /// <summary>
        /// Notify graphical elements that the style description has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseDescriptionChanged(string refOldValue, string refNewValue)
        {
            if (DescriptionChanged != null)
                DescriptionChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Starts empty rather than null, so a default-constructed style compares and displays
        /// without null checks.
        /// </summary>
        protected string m_refDisplayedName = "";
        /// <summary>
        /// The style displayed name.
        /// </summary>
        public string DisplayedName
        {
            get
            {
                return m_refDisplayedName;
            }
            set
            {
                string refOldValue = m_refDisplayedName;
                if (m_refDisplayedName != value)
                {
                    m_refDisplayedName = value;
                    NotifyPropertyChanged("DisplayedName");
                    RaiseDisplayedNameChanged(refOldValue, m_refDisplayedName);
                }
            }
        }
        /// <summary>
        /// The style displayed name has changed.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> DisplayedNameChanged;
        /// <summary>
        /// Notify graphical elements that the style displayed name has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseDisplayedNameChanged(string refOldValue, string refNewValue)
        {
            if (DisplayedNameChanged != null)
                DisplayedNameChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        protected string m_refCategory = "";
        /// <summary>
        /// The style category.
        /// </summary>
        public string Category
        {
            get
            {
                return m_refCategory;
            }
            set
            {
                string refOldValue = m_refCategory;
                if (m_refCategory != value)
                {
                    m_refCategory = value;
                    NotifyPropertyChanged("Category");
                    RaiseCategoryChanged(refOldValue, m_refCategory);
                }
            }
        }
        /// <summary>
        /// The style category has changed.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> CategoryChanged;
        /// <summary>
        /// Notify graphical elements that the style category has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseCategoryChanged(string refOldValue, string refNewValue)
        {
            if (CategoryChanged != null)
                CategoryChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Styles are browsable unless a constructor argument or setter says otherwise.
        /// </summary>
        protected bool m_refIsBrowsable = true;

        public bool IsBrowsable
        {
            get
            {
                return m_refIsBrowsable;
            }
            set
            {
                bool refOldValue = m_refIsBrowsable;
                // Only a real true/false flip notifies listeners; repeated assignments are silent.
                if (m_refIsBrowsable != value)
                {
                    m_refIsBrowsable = value;
                    NotifyPropertyChanged("IsBrowsable");
                    RaiseIsBrowsableChanged(refOldValue, m_refIsBrowsable);
                }
            }
        }
        /// <summary>
        /// The style browsable state has changed.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> IsBrowsableChanged;
        /// <summary>
        /// Notify graphical elements that the style browsable state has changed.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseIsBrowsableChanged(bool refOldValue, bool refNewValue)
        {
            if (IsBrowsableChanged != null)
                IsBrowsableChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public IFWStyleInfos(string strName, string strDescription, object objData, string strDisplayedName, string strCategory, bool bIsBrowsable)
        {
            // Going through the setters means construction raises change events for every value
            // that differs from the field defaults, and skips those equal to them; a false
            // browsable flag raises IsBrowsableChanged here, true does not.
            this.Name = strName;
            this.Description = strDescription;
            Data = objData;
            DisplayedName = strDisplayedName;
            Category = strCategory;
            IsBrowsable = bIsBrowsable;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWStyleInfos()
        {
        }
        #endregion

        #region Methods


        /// <summary>
        /// Copies only the payload from the resolved style; name, description, category and
        /// browsable state of this instance are kept.
        /// </summary>
        public void FillStyle(IFWStyleInfos resolved)
        {
            this.Data = resolved.Data;
        }
        #endregion

    }
}
