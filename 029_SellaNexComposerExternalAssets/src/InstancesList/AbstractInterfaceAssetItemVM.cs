/*
 * Serves as the base view model for one entry in an asset instances list. It holds display
 * properties (name, category, icon, description, tooltip, availability, visual state and
 * cross-reference indicators) and the commands a panel binds to. Most setters follow one pattern:
 * validate or compare, store, call an overridable Handle hook, send a property-change
 * notification, and for some raise a typed old/new event. The constructor resolves the selection
 * service and subscribes to its SelectionChanged event, which feeds the overridable
 * UpdateSelection; Dispose removes that subscription and releases the indicators. Derived classes
 * add behaviour through the virtual Validate and Handle hooks, UpdateSelection and the delete
 * command methods.
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common.Referencing.CrossReferences;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Licensing;

namespace SellaNex.Composer.ExternalAssets.InstancesList
{
    /// <summary>
    /// Without overrides, every Handle hook and UpdateSelection do nothing and DeleteCommand
    /// executes as a no-op, so real behaviour comes from derived classes.
    /// </summary>
    public class AbstractInterfaceAssetItemVM: IFWViewModel, ISelectablePanelItemVM, IMouseListenerPanelItemVM
    {
        #region SERVICES
        /// <summary>
        /// Resolved in the constructor and set to null in Dispose; derived classes test it for null
        /// so they skip selection sync after disposal.
        /// </summary>
        protected ISelectionService m_refSelectionService;
        protected IPresentationService m_refPresentationService;
        #endregion

        #region IIFWServicesClient
        /// <summary>
        /// Assigned in the constructor and used by derived classes to resolve further services when
        /// needed.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get;
            set;
        }
        #endregion

        #region ILibraryItemVM

        #region Name
        protected string m_refName = "";

        public string Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                string refOldValue = m_refName;

                // Validation sees the old value before anything is stored; the default rejects an
                // equal value, so setting the same name again triggers no hook and no
                // notification.
                if (ValidateNameChange(m_refName, value))
                {
                    m_refName = value;
                    // The hook runs after the field holds the new value but before listeners are
                    // notified, so an override can read m_refName or push the name elsewhere
                    // before bindings refresh.
                    HandleNameChanged(refOldValue, m_refName);
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Override to veto a rename; returning false leaves the field unchanged and skips the hook
        /// and notification. The default uses ordinal string inequality, so "Sales" to "sales"
        /// counts as a change.
        /// </summary>
        protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        { }
        #endregion

        #region VisualState
        /// <summary>
        /// Set by derived classes while they copy selection in from outside, so
        /// HandleIsSelectedChanged can tell that copy from a user change and not send it back.
        /// </summary>
        protected bool m_bIgnoreSelectionChanges = false;
        protected PanelItemVisualState m_refVisualState;

        public PanelItemVisualState VisualState
        {
            get
            {
                return m_refVisualState;
            }
            set
            {
                PanelItemVisualState refOldValue = m_refVisualState;

                if (ValidateVisualStateChange(refOldValue, value))
                {
                    m_refVisualState = value;
                    // Order is hook, then PropertyChanged, then the typed VisualStateChanged
                    // event, so event subscribers run after bindings have been told of the new
                    // value.
                    HandleVisualStateChanged(refOldValue, m_refVisualState);
                    NotifyPropertyChanged("VisualState");
                    RaiseVisualStateChanged(refOldValue, m_refVisualState);
                }
            }
        }

        /// <summary>
        /// Carries both old and new state, which the plain property notification does not.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PanelItemVisualState> VisualStateChanged;

        protected void RaiseVisualStateChanged(PanelItemVisualState refOldValue, PanelItemVisualState refNewValue)
        {
            // Skips raising when nobody has subscribed.
            if (VisualStateChanged != null)
            {
                VisualStateChanged(this, new IFWPropertyChangedEventArgs<PanelItemVisualState>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateVisualStateChange(PanelItemVisualState refOldValue, PanelItemVisualState refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleVisualStateChanged(PanelItemVisualState refOldValue, PanelItemVisualState refNewValue)
        { }
        #endregion

        #region Category
        protected string m_refCategory = "";

        public string Category
        {
            get
            {
                return m_refCategory;
            }
            set
            {
                // Category has no hooks and no typed event; only the notification fires, and only
                // when the value really differs.
                if (m_refCategory != value)
                {
                    m_refCategory = value;
                    NotifyPropertyChanged("Category");
                }
            }
        }
        #endregion

        #region Icon
        protected Uri m_refIcon;

        public Uri Icon
        {
            get
            {
                return m_refIcon;
            }
            set
            {
                if (m_refIcon != value)
                {
                    m_refIcon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }
        #endregion

        #region Description
        /// <summary>
        /// Starts as null, unlike Name and Category, which start as empty strings; Match skips a
        /// null or blank field.
        /// </summary>
        protected String m_refDescription;

        public String Description
        {
            get { return m_refDescription; }
            set
            {
                String refOldValue = m_refDescription;

                // Same validate, store, hook, notify, raise sequence as VisualState.
                if (ValidateDescriptionChange(refOldValue, value))
                {
                    m_refDescription = value;

                    HandleDescriptionChanged(refOldValue, m_refDescription);
                    NotifyPropertyChanged("Description");
                    RaiseDescriptionChanged(refOldValue, m_refDescription);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<String> DescriptionChanged;

        protected void RaiseDescriptionChanged(String refOldValue, String refNewValue)
        {
            if (DescriptionChanged != null)
            {
                DescriptionChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateDescriptionChange(String refOldValue, String refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleDescriptionChanged(String refOldValue, String refNewValue)
        { }

        #endregion

        #region IsSelected
        protected bool m_refIsSelected = false;

        public bool IsSelected
        {
            get
            {
                return m_refIsSelected;
            }
            set
            {
                bool refOldValue = m_refIsSelected;

                // IsSelected has no validation hook; any different value is stored.
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    // The hook runs for every change, including ones made while
                    // m_bIgnoreSelectionChanges is set, so overrides must check the flag
                    // themselves.
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        { }
        #endregion

        #region IsRenaming
        /// <summary>
        /// Private, so derived classes change the rename state only through IsRenaming or
        /// RenameCommand.
        /// </summary>
        private bool m_refIsRenaming = false;

        public bool IsRenaming
        {
            get { return m_refIsRenaming; }
            set
            {
                bool refOldValue = m_refIsRenaming;
                if (ValidateIsRenamingChange(m_refIsRenaming, value))
                {
                    m_refIsRenaming = value;
                    HandleIsRenamingChanged(refOldValue, m_refIsRenaming);
                    NotifyPropertyChanged("IsRenaming");
                }
            }
        }

        protected virtual bool ValidateIsRenamingChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsRenamingChanged(bool refOldValue, bool refNewValue)
        { }
        #endregion

        #region IsAvailable
        /// <summary>
        /// Items start out available.
        /// </summary>
        protected bool m_refIsAvailable = true;

        public bool IsAvailable
        {
            get
            {
                return m_refIsAvailable;
            }

            set
            {
                if (m_refIsAvailable != value)
                {
                    m_refIsAvailable = value;
                    NotifyPropertyChanged("IsAvailable");
                }
            }
        }
        #endregion

        #region Indicators
        protected CrossReferenceIndicatorsVM m_refIndicators;

        public CrossReferenceIndicatorsVM Indicators
        {
            get
            {
                return m_refIndicators;
            }

            set
            {
                CrossReferenceIndicatorsVM refOldValue = m_refIndicators;

                // Reference comparison; assigning the same indicators instance again does nothing.
                if (m_refIndicators != value)
                {
                    m_refIndicators = value;
                    HandleIndicatorsChanged(refOldValue, m_refIndicators);
                    NotifyPropertyChanged("Indicators");
                    RaiseIndicatorsChanged(refOldValue, m_refIndicators);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<CrossReferenceIndicatorsVM> IndicatorsChanged;

        protected void RaiseIndicatorsChanged(CrossReferenceIndicatorsVM refOldValue, CrossReferenceIndicatorsVM refNewValue)
        {
            if (IndicatorsChanged != null)
            {
                IndicatorsChanged(this, new IFWPropertyChangedEventArgs<CrossReferenceIndicatorsVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Moves this item's registration from the old indicators object to the new one under the
        /// same key string, so an indicators object the item stops using has its reference
        /// released. Setting Indicators to null only releases. Overrides should call this base to
        /// keep that balance.
        /// </summary>
        protected virtual void HandleIndicatorsChanged(CrossReferenceIndicatorsVM refOldValue, CrossReferenceIndicatorsVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("AbIAI_Hic");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("AbIAI_Hic");
            }
        }
        #endregion
        #region Tooltip

        protected string m_refTooltip = "";

        /// <summary>
        /// "Tooltip" property.
        /// </summary>
        public string Tooltip
        {
            get
            {
                return m_refTooltip;
            }
            set
            {
                if (m_refTooltip != value)
                {
                    m_refTooltip = value;
                    NotifyPropertyChanged("Tooltip");
                }
            }
        }
        #endregion
        #region EditionLevel

        public string EditionLevel
        {
            // Evaluated on every read: null when no license service instance exists, otherwise the
            // edition level as text. No change notification is ever raised for it.
            get { return IFWLicenseService.Instance != null ? IFWLicenseService.Instance.EditionLevel.ToString() : null; }
        }
        #endregion
        #region DoubleClickedCommand

        /// <summary>
        /// This class never assigns the three click commands, so they stay null unless a creator or
        /// subclass sets them.
        /// </summary>
        public IFWDelegateCommand DoubleClickedCommand
        {
            get;
            set;
        }
        #endregion DoubleClickedCommand

        #region ClickedCommand

        public IFWDelegateCommand ClickedCommand
        {
            get;
            set;
        }
        #endregion ClickedCommand

        #region RightClickedCommand

        public IFWDelegateCommand RightClickedCommand
        {
            get;
            set;
        }
        #endregion RightClickedCommand

        #region RenameCommand
        /// <summary>
        /// Created lazily on first read and then reused, so bindings always get the same command
        /// instance.
        /// </summary>
        private IFWDelegateCommand m_refRenameCommand;

        public IFWDelegateCommand RenameCommand
        {
            get
            {
                if (null == m_refRenameCommand)
                {
                    m_refRenameCommand = new IFWDelegateCommand(ExecuteRenameCommand, CanExecuteRenameCommand);
                }
                return m_refRenameCommand;
            }
        }

        private void ExecuteRenameCommand(object param)
        {
            // Only flips the flag; IsRenaming's hook and notification drive whatever rename UI is
            // bound to it.
            IsRenaming = true;
        }

        private bool CanExecuteRenameCommand(object param)
        {
            // Renaming is offered only for the selected item.
            return this.IsSelected;
        }
        #endregion RenameCommand
        #region DeleteCommand
        private IFWDelegateCommand m_refDeleteCommand;

        public IFWDelegateCommand DeleteCommand
        {
            get
            {
                if (null == m_refDeleteCommand)
                {
                    m_refDeleteCommand = new IFWDelegateCommand(ExecuteDeleteCommand, CanExecuteDeleteCommand);
                }
                return m_refDeleteCommand;
            }
        }

        /// <summary>
        /// Does nothing here; derived classes supply the deletion.
        /// </summary>
        protected virtual void ExecuteDeleteCommand(object param)
        { }

        /// <summary>
        /// Deletion is always allowed by default.
        /// </summary>
        protected virtual bool CanExecuteDeleteCommand(object param)
        {
            return true;
        }
        #endregion DeleteCommand

        #endregion ILibraryItemVM

        /// <summary>
        /// The locator must resolve ISelectionService, since the constructor subscribes to its
        /// event straight away.
        /// </summary>
        public AbstractInterfaceAssetItemVM(IIFWServicesLocator refServicesLocator)
        {
            //services store
            this.ServicesLocator = refServicesLocator;
            m_refSelectionService = this.ServicesLocator.Resolve<ISelectionService>();
            m_refSelectionService.SelectionChanged += OnSelectionChanged;
            m_refPresentationService = this.ServicesLocator.Resolve<IPresentationService>();
        }

        /// <summary>
        /// Whenever the global selection changes, each subscribed item re-reads its own state
        /// through UpdateSelection.
        /// </summary>
        protected void OnSelectionChanged(object sender, EventArgs args)
        {
            UpdateSelection();
        }

        #region VM Update methods
        /// <summary>
        /// Empty here; derived classes copy the external selection state into IsSelected.
        /// </summary>
        protected virtual void UpdateSelection()
        { }
        #endregion VM Update methods

        #region Match
        /// <summary>
        /// Checks if the data of this item match with the given list of word
        /// </summary>
        /// <param name="words"></param>
        /// <returns></returns>
        public bool Match(List<string> words)
        {
            // A null or empty word list matches every item, so a blank filter shows everything.
            if (null == words || words.Count == 0)
            {
                return true;
            }

            // Counts the words that are found in none of the non-blank fields among Name, Category
            // and Description; the lambda's flag stays true only when every checked field lacks
            // the word.
            int o_nRes = words.Count(w =>
                                                                                    {
                                                                                        bool o_bIsMatching = true;
                                                                                        // Blank fields are skipped rather than counted as
                                                                                        // misses. If all three are blank the flag stays true
                                                                                        // for each word, so any non-empty word list fails.
                                                                                        if (!string.IsNullOrWhiteSpace(Name))
                                                                                        {
                                                                                            // Case-insensitive, invariant-culture substring
                                                                                            // test; -1 means not found.
                                                                                            o_bIsMatching = Name.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) == -1;
                                                                                        }
                                                                                        if (!string.IsNullOrWhiteSpace(Category))
                                                                                        {
                                                                                            o_bIsMatching = o_bIsMatching &&
                                                                                                Category.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) == -1;
                                                                                        }
                                                                                        if (!string.IsNullOrWhiteSpace(Description))
                                                                                        {
                                                                                            o_bIsMatching = o_bIsMatching && Description.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) == -1;
                                                                                        }
                                                                                        return o_bIsMatching;
                                                                                    });
            // True only when every word appears in at least one field. Example: Name "Sales
            // Report", Category "Analytics", words ["rep", "ANA"] gives 0 unmatched and true;
            // ["rep", "xyz"] gives 1 and false.
            return o_nRes == 0;
        }
        #endregion

        #region Dispose method
        /// <summary>
        /// Unsubscribes first so a later selection change cannot reach a disposed item.
        /// </summary>
        public override void Dispose()
        {
            //unregister service events
            m_refSelectionService.SelectionChanged -= OnSelectionChanged;
            // With the service null, derived selection hooks return early.
            m_refSelectionService = null;

            //unreference
            Indicators = null;

            // Indicators was set to null just above, which through HandleIndicatorsChanged has
            // already released the reference on the old indicators before the base dispose runs.
            base.Dispose();
        }
        #endregion
    }
}
