using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// Represents Converter in category
    /// CategoriesManagerVM uses this class to filter converters that used in pickers
    /// </summary>
    public class ConverterInCategoryVM : IFWViewModel
    {
        #region Name [get/set]

        /// <summary>
        /// Gets or sets the displayed name for this converter.
        /// </summary>
        public string Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                // If this property's value has changed..
                string refOldValue = m_refName;
                if (m_refName != value)
                {
                    // .. store its new value..
                    m_refName = value;

                    // .. and notify subscribers that this property's value has been modified.
                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }

        /// <summary>
        /// Provides access to the name changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> NameChanged;

        /// <summary>
        /// Raises a name changed event.
        /// </summary>
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected string m_refName;

        #endregion // Name [get/set]

        #region ConverterDefinition [get/set]

        /// <summary>
        /// Gets or sets the definition of this converter.
        /// </summary>
        public DesignConverterDefinitionVM ConverterDefinition
        {
            get
            {
                return m_refConverterDefinition;
            }
            set
            {
                // If this property's value has changed..
                DesignConverterDefinitionVM refOldValue = m_refConverterDefinition;
                if (m_refConverterDefinition != value)
                {
                    // .. store its new value..
                    m_refConverterDefinition = value;

                    // .. and notify subscribers that this property's value has been modified.
                    NotifyPropertyChanged("ConverterDefinition");
                    RaiseConverterDefinitionChanged(refOldValue, m_refConverterDefinition);
                }
            }
        }

        /// <summary>
        /// Provides access to the converter definitions changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignConverterDefinitionVM> ConverterDefinitionChanged;

        /// <summary>
        /// Raises a converter definitions changed event.
        /// </summary>
        protected void RaiseConverterDefinitionChanged(DesignConverterDefinitionVM refOldValue, DesignConverterDefinitionVM refNewValue)
        {
            if (ConverterDefinitionChanged != null)
            {
                ConverterDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignConverterDefinitionVM>(refOldValue, refNewValue));
            }
        }

        protected DesignConverterDefinitionVM m_refConverterDefinition;

        #endregion // ConverterDefinition [get/set]

        #region Constructor
        /// <summary>
        /// Name is the displayed name used by pickers and may differ from the definition's own
        /// name.
        /// </summary>
        public ConverterInCategoryVM(string strName, DesignConverterDefinitionVM refConverterDefinition)
        {
            // Both setters raise their change events here, but nobody can have subscribed yet
            // inside the constructor.
            Name = strName;
            ConverterDefinition = refConverterDefinition;
        }
        #endregion
    }

    /// <summary>
    /// A named category with an icon grouping the converters offered in pickers.
    /// </summary>
    public class ConvertersCategoryVM : IFWViewModel
    {
        #region Name [get/set]

        /// <summary>
        /// Gets or sets the displayed name for this category.
        /// </summary>
        public string Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                // If this property's value has changed..
                string refOldValue = m_refName;
                if (m_refName != value)
                {
                    // .. store its new value..
                    m_refName = value;

                    // .. and notify subscribers that this property's value has been modified.
                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }

        /// <summary>
        /// Provides access to the name changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> NameChanged;
        /// <summary>
        /// Raises a name changed event.
        /// </summary>
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected string m_refName;

        #endregion // Name [get/set]

        #region Icon [get/set]

        /// <summary>
        /// Gets or sets the icon displayed for this category.
        /// </summary>
        public string Icon
        {
            get
            {
                return m_refIcon;
            }
            set
            {
                // If this property's value has changed..
                string refOldValue = m_refIcon;
                if (m_refIcon != value)
                {
                    // .. store its new value..
                    m_refIcon = value;

                    // .. and notify subscribers that this property's value has been modified.
                    NotifyPropertyChanged("Icon");
                    RaiseIconChanged(refOldValue, m_refIcon);
                }
            }
        }

        /// <summary>
        /// Provides access to the icon changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> IconChanged;

        /// <summary>
        /// Raises an icon changed event.
        /// </summary>
        protected void RaiseIconChanged(string refOldValue, string refNewValue)
        {
            if (IconChanged != null)
            {
                IconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected string m_refIcon;

        #endregion // Icon [get/set]

        #region AvailableConverters [get/set]

        /// <summary>
        /// Gets or sets the definition of the converters available in this category.
        /// </summary>
        public IFWObservableCollection<ConverterInCategoryVM> AvailableConverters
        {
            get
            {
                return m_refAvailableConverters;
            }
            set
            {
                // If this property's value has changed..
                IFWObservableCollection<ConverterInCategoryVM> refOldValue = m_refAvailableConverters;
                // The change is detected by reference, so replacing the collection raises the
                // events while adding or removing items in it does not; item changes come from the
                // collection itself.
                if (m_refAvailableConverters != value)
                {
                    // .. store its new value..
                    m_refAvailableConverters = value;

                    // .. and notify subscribers that this property's value has been modified.
                    NotifyPropertyChanged("AvailableConverters");
                    RaiseAvailableConvertersChanged(refOldValue, m_refAvailableConverters);
                }
            }
        }
        
        /// <summary>
        /// Provides access to the definition of the converters available in this category.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ConverterInCategoryVM>> AvailableConvertersChanged;

        /// <summary>
        /// Raises an converter definitions changed event.
        /// </summary>
        protected void RaiseAvailableConvertersChanged(IFWObservableCollection<ConverterInCategoryVM> refOldValue,
            IFWObservableCollection<ConverterInCategoryVM> refNewValue)
        {
            if (AvailableConvertersChanged != null)
            {
                AvailableConvertersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ConverterInCategoryVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Starts as an empty collection rather than null, so a new category can be filled and
        /// bound at once.
        /// </summary>
        protected IFWObservableCollection<ConverterInCategoryVM> m_refAvailableConverters
            = new IFWObservableCollection<ConverterInCategoryVM>();

        #endregion // AvailableConverters [get/set]
    }
}
