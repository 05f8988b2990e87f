/*
 * Builds a catalogue of converters, grouped by category, for one input and output value
 * definition, and tracks which converter is selected. The constructor walks the presentation
 * service's converter definitions once and keeps those browsable for that pair, grouping them in
 * first-seen order. The two commands set or clear SelectedConverter. That change handler finds the
 * matching ConverterInCategoryVM, and its own handler then finds the matching category, so one
 * assignment cascades through three properties. Each handler runs before its own property
 * notification, so dependent properties are announced first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.ViewModel
{
    public class ConverterSelectorVM : IFWViewModel
    {
        #region constants
        /// <summary>
        /// Compared against category icons as a marker: a category whose icon still equals this
        /// path takes the icon of a later converter.
        /// </summary>
        protected static readonly string c_DEFAULT_CONVERTER_ICON = "pack://application:,,,/Sellanex.Composer.View;Component/Resources/Icons/Converters/ico_converter_generic.png";
        #endregion

        #region properties
        #region observable
        #region selectedconverter
        /// <summary>
        /// Gets or sets SelectedConverter
        /// </summary>
        public DesignConverterDefinitionVM SelectedConverter
        {
            get
            {
                return m_refSelectedConverter;
            }
            set
            {
                DesignConverterDefinitionVM outdatedValue = m_refSelectedConverter;
                // Reference comparison: assigning the current definition again runs no handler and
                // raises no notification or event.
                if (m_refSelectedConverter != value)
                {
                    m_refSelectedConverter = value;
                    HandleSelectedConverterChanged(outdatedValue, m_refSelectedConverter);
                    NotifyPropertyChanged("SelectedConverter");
                    RaiseSelectedConverterChanged(outdatedValue, m_refSelectedConverter);
                }
            }
        }
        protected DesignConverterDefinitionVM m_refSelectedConverter;
        /// <summary>
        /// Event raised when SelectedConverter property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignConverterDefinitionVM> SelectedConverterChanged;
        protected void RaiseSelectedConverterChanged(DesignConverterDefinitionVM refOldValue, DesignConverterDefinitionVM refNewValue)
        {
            if (SelectedConverterChanged != null)
            {
                SelectedConverterChanged(this, new IFWPropertyChangedEventArgs<DesignConverterDefinitionVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region selectedconverterincategory
        /// <summary>
        /// Gets or sets SelectedConverterInCategory
        /// </summary>
        public ConverterInCategoryVM SelectedConverterInCategory
        {
            get
            {
                return m_refSelectedConverterInCategory;
            }
            set
            {
                ConverterInCategoryVM outdatedValue = m_refSelectedConverterInCategory;
                // Set by HandleSelectedConverterChanged; its own handler in turn sets
                // SelectedCategory.
                if (m_refSelectedConverterInCategory != value)
                {
                    m_refSelectedConverterInCategory = value;
                    HandleSelectedConverterInCategoryChanged(outdatedValue, m_refSelectedConverterInCategory);
                    NotifyPropertyChanged("SelectedConverterInCategory");
                    RaiseSelectedConverterInCategoryChanged(outdatedValue, m_refSelectedConverterInCategory);
                }
            }
        }
        protected ConverterInCategoryVM m_refSelectedConverterInCategory;
        /// <summary>
        /// Event raised when SelectedConverterInCategory property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<ConverterInCategoryVM> SelectedConverterInCategoryChanged;
        protected void RaiseSelectedConverterInCategoryChanged(ConverterInCategoryVM refOldValue, ConverterInCategoryVM refNewValue)
        {
            if (SelectedConverterInCategoryChanged != null)
            {
                SelectedConverterInCategoryChanged(this, new IFWPropertyChangedEventArgs<ConverterInCategoryVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region selectedcategory
        /// <summary>
        /// Gets or sets SelectedCategory
        /// </summary>
        public ConvertersCategoryVM SelectedCategory
        {
            get
            {
                return m_refSelectedCategory;
            }
            set
            {
                ConvertersCategoryVM outdatedValue = m_refSelectedCategory;
                // Set from the in-category selection. Its handler does nothing, so the cascade
                // stops here, and choosing a category alone leaves the converter as it is.
                if (m_refSelectedCategory != value)
                {
                    m_refSelectedCategory = value;
                    HandleSelectedCategoryChanged(outdatedValue, m_refSelectedCategory);
                    NotifyPropertyChanged("SelectedCategory");
                    RaiseSelectedCategoryChanged(outdatedValue, m_refSelectedCategory);
                }
            }
        }
        protected ConvertersCategoryVM m_refSelectedCategory;
        /// <summary>
        /// Event raised when SelectedCategory property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<ConvertersCategoryVM> SelectedCategoryChanged;
        protected void RaiseSelectedCategoryChanged(ConvertersCategoryVM refOldValue, ConvertersCategoryVM refNewValue)
        {
            if (SelectedCategoryChanged != null)
            {
                SelectedCategoryChanged(this, new IFWPropertyChangedEventArgs<ConvertersCategoryVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region available categories
        /// <summary>
        /// Gets or sets AvailableCategories
        /// </summary>
        public IFWObservableCollection<ConvertersCategoryVM> AvailableCategories
        {
            get
            {
                return m_refAvailableCategories;
            }
            set
            {
                IFWObservableCollection<ConvertersCategoryVM> outdatedValue = m_refAvailableCategories;
                // Only a new collection instance notifies; the constructor adds to the existing
                // instance, so filling the list raises neither the notification nor the event.
                if (m_refAvailableCategories != value)
                {
                    m_refAvailableCategories = value;
                    NotifyPropertyChanged("AvailableCategories");
                    RaiseAvailableCategoriesChanged(outdatedValue, m_refAvailableCategories);
                }
            }
        }
        /// <summary>
        /// Filled in place by the constructor; stays empty when no definition is browsable for the
        /// value pair.
        /// </summary>
        protected IFWObservableCollection<ConvertersCategoryVM> m_refAvailableCategories = new IFWObservableCollection<ConvertersCategoryVM>();
        /// <summary>
        /// Event raised when AvailableCategories property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ConvertersCategoryVM>> AvailableCategoriesChanged;
        protected void RaiseAvailableCategoriesChanged(IFWObservableCollection<ConvertersCategoryVM> refOldValue, IFWObservableCollection<ConvertersCategoryVM> refNewValue)
        {
            if (AvailableCategoriesChanged != null)
            {
                AvailableCategoriesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ConvertersCategoryVM>>(refOldValue, refNewValue));
            }
        }
        #endregion

        #endregion
        #region commands
        /// <summary>
        /// Gets or sets SelectConverter
        /// </summary>
        public IFWDelegateCommand SelectConverter { get; protected set; }
        /// <summary>
        /// Gets or sets RemoveConverter
        /// </summary>
        public IFWDelegateCommand RemoveConverter { get; protected set; }
        #endregion
        #endregion

        #region services
        protected IIFWServicesLocator m_refServicesLocator;
        #endregion

        #region state
        protected DesignNamedValueDefinitionVM m_refInputValueDefinition;
        protected DesignNamedValueDefinitionVM m_refOutputValueDefinition;
        #endregion

        #region constructors
        public ConverterSelectorVM(IIFWServicesLocator refServicesLocator, DesignNamedValueDefinitionVM refInputValue, DesignNamedValueDefinitionVM refOutputValue)
        {
            // Manage services
            m_refServicesLocator = refServicesLocator;

            // Fill available converter list
            Dictionary<string, ConvertersCategoryVM> oCategoriesPerName = new Dictionary<string, ConvertersCategoryVM>();
            ConvertersCategoryVM refCategoryToUse;
            // Definitions are visited in the service's order, so categories, and the converters
            // inside each one, appear in the order they are first met.
            foreach (DesignConverterDefinitionVM refConverterDefinition in m_refServicesLocator.Resolve<IPresentationService>().PresentationDefinition.AvailableConvertersDefinitions)
            {
                if (refConverterDefinition.GetIsBrowsable(refInputValue, refOutputValue) == true)
                {
                    refCategoryToUse = null;
                    // The dictionary maps each category name to one view model. Example:
                    // definitions A in "Math", B in "Text" and C in "Math" give the categories
                    // Math [A, C] and Text [B].
                    if (oCategoriesPerName.ContainsKey(refConverterDefinition.Category) == false)
                    {
                        refCategoryToUse = new ConvertersCategoryVM();
                        refCategoryToUse.Name = refConverterDefinition.Category;
                        AvailableCategories.Add(refCategoryToUse);
                        oCategoriesPerName[refCategoryToUse.Name] = refCategoryToUse;
                    }
                    else
                    {
                        refCategoryToUse = oCategoriesPerName[refConverterDefinition.Category];
                    }
                    // Define Icon
                    if (String.IsNullOrEmpty(refCategoryToUse.Icon) || refCategoryToUse.Icon == c_DEFAULT_CONVERTER_ICON)
                    {
                        refCategoryToUse.Icon = refConverterDefinition.Icon;
                    }
                    // The displayed name is asked for with the value pair, so one definition may
                    // read differently in selectors built for other pairs.
                    string strDisplayedName = refConverterDefinition.GetDisplayedName(refInputValue, refOutputValue);
                    ConverterInCategoryVM refConverterInCategory = new ConverterInCategoryVM(strDisplayedName, refConverterDefinition);
                    refCategoryToUse.AvailableConverters.Add(refConverterInCategory);
                }
            }

            // Declare commands
            SelectConverter = new IFWDelegateCommand(ExecuteSelectConverter);
            RemoveConverter = new IFWDelegateCommand(ExecuteRemoveConverter);
        }
        #endregion

        #region methods
        #region commands exec/can exec
        /// <summary>
        /// Expects the ConverterInCategoryVM of the chosen item; a null argument leaves the
        /// selection unchanged.
        /// </summary>
        protected void ExecuteSelectConverter(object refArgument)
        {
            if (refArgument != null)
            {
                SelectedConverter = (refArgument as ConverterInCategoryVM).ConverterDefinition;
            }
        }

        /// <summary>
        /// Ignores its argument. Clearing the converter also clears the in-category selection and
        /// the category through the handlers.
        /// </summary>
        protected void ExecuteRemoveConverter(object refArgument)
        {
            SelectedConverter = null;
        }
        #endregion

        #region handle state changed
        /// <summary>
        /// When a converter was selected before, clearing the in-category selection first makes its
        /// handler clear SelectedCategory. The later lookup then starts from null, so only the new
        /// category is set.
        /// </summary>
        protected void HandleSelectedConverterChanged(DesignConverterDefinitionVM refOldValue, DesignConverterDefinitionVM refNewValue)
        {
            if (refOldValue != null)
            {
                SelectedConverterInCategory = null;
            }

            // In case for backward compatibility with old composition we need to manage the case when the new converter is not in the list
            if (refNewValue != null)
            {
                // Find the category
                ConvertersCategoryVM refCategory = AvailableCategories.Where(item => item.Name == refNewValue.Category).FirstOrDefault();
                // The category is matched by name, then the entry by reference to the definition.
                // Example: with a definition in the listed "Text" category that was not browsable,
                // no entry matches. SelectedConverterInCategory and SelectedCategory then both
                // stay null while SelectedConverter holds the definition.
                SelectedConverterInCategory = refCategory != null ? refCategory.AvailableConverters.Where(item => item.ConverterDefinition == refNewValue).FirstOrDefault() : null;
            }
        }

        protected void HandleSelectedConverterInCategoryChanged(ConverterInCategoryVM refOldValue, ConverterInCategoryVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Runs before the new lookup, so moving from one entry to another briefly passes
                // through a null category.
                SelectedCategory = null;
            }

            if (refNewValue != null)
            {
                // The name lookup finds at most one match, because the constructor creates one
                // category per name.
                SelectedCategory = AvailableCategories.Where(item => item.Name == refNewValue.ConverterDefinition.Category).FirstOrDefault();
            }
        }

        protected void HandleSelectedCategoryChanged(ConvertersCategoryVM refOldValue, ConvertersCategoryVM refNewValue)
        {
            // Nothing to do
        }
        #endregion
        #endregion
    }
}
