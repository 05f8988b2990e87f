#region "Using Directives"

using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Workspace.Panels;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xaml;

#endregion

namespace SellaNex.Composer.ExternalAssets.RepositoryView
{
    /// <summary>
    /// Abstract class representing a panel on the external catalog repository.
    /// </summary>
    public abstract class AbstractRepositoryInterfaceAssetPanelItem : IFWViewModel, ISelectablePanelItemVM, IMouseListenerPanelItemVM
    {
        #region Fields

        /// <summary>
        /// Reference value of the <see cref="VisualState" /> property.
        /// </summary>
        protected PanelItemVisualState m_refVisualState = PanelItemVisualState.Normal;

        /// <summary>
        /// Command that executed when the item need to be added to the presentation
        /// </summary>
        public IFWDelegateCommand AddExternalAssetToPresentation { get; protected set; }

        /// <summary>
        /// Gets or sets the visual state of the item.
        /// </summary>
        public PanelItemVisualState VisualState
        {
            get
            {
                return this.m_refVisualState;
            }
            set
            {
                // The old value is captured before the field is overwritten, so the handler and
                // the event get the true previous state.
                PanelItemVisualState lrefOldValue = this.m_refVisualState;
                // Subclasses may override ValidateVisualStateChange to veto a transition. When it
                // is rejected, the field stays unchanged and nothing is raised.
                if (this.ValidateVisualStateChange(lrefOldValue, value))
                {
                    this.m_refVisualState = value;
                    // The subclass hook runs before the notifications, so any state it updates is
                    // already consistent when bindings and VisualStateChanged subscribers react.
                    this.HandleVisualStateChanged(lrefOldValue, this.m_refVisualState);
                    NotifyPropertyChanged("VisualState");
                    this.RaiseVisualStateChanged(lrefOldValue, this.m_refVisualState);
                }
            }
        }

        /// <summary>
        /// Occurs when the value of the <see cref="VisualState" /> property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PanelItemVisualState> VisualStateChanged;

        /// <summary>
        /// Raises the <see cref="VisualStateChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">Previous value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseVisualStateChanged(PanelItemVisualState refOldValue, PanelItemVisualState refNewValue)
        {
            // With no subscribers the event is null and is skipped. The field is read twice, so a
            // subscriber removed between the check and the call on another thread is not guarded
            // against.
            if (VisualStateChanged != null)
                VisualStateChanged(this, new IFWPropertyChangedEventArgs<PanelItemVisualState>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the property changed for the <see cref="VisualState" /> property.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Requested value.</param>
        /// <returns><see langword="True" /> if the new value is different from the old one; otherwise, <see langword="false" />.</returns>
        protected virtual bool ValidateVisualStateChange(PanelItemVisualState refOldValue, PanelItemVisualState refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the new value for the <see cref="VisualState" /> property.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleVisualStateChanged(PanelItemVisualState refOldValue, PanelItemVisualState refNewValue)
        {
        }

        /// <summary>
        /// Handles the new value for the <see cref="IsPluginNeeded" /> property.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleIsPluginNeededChanged(bool refOldValue, bool refNewValue)
        {
        }


        /// <summary>
        /// The reference value of the <see cref="Icon" /> property.
        /// </summary>
        protected Uri m_refIcon;

        /// <summary>
        /// The reference value of the <see cref="Description" /> property.
        /// </summary>
        protected string m_refDescription;

        /// <summary>
        /// Occurs when the value of the <see cref="Description" /> property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<String> DescriptionChanged;

        /// <summary>
        /// Raises the <see cref="DescriptionChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">Previous value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseDescriptionChanged(String refOldValue, String refNewValue)
        {
            if (this.DescriptionChanged != null)
            {
                this.DescriptionChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the property changed for the <see cref="Description" /> property.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Requested value.</param>
        /// <returns><see langword="True" /> if the new value is different from the old one; otherwise, <see langword="false" />.</returns>
        protected virtual Boolean ValidateDescriptionChange(String refOldValue, String refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the new value for the <see cref="Description" /> property.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleDescriptionChanged(String refOldValue, String refNewValue)
        {

        }


        /// <summary>
        /// The reference value of the <see cref="Category" /> property.
        /// </summary>
        protected string m_refCategory = "";

        /// <summary>
        /// The reference value of the <see cref="Name" /> property.
        /// </summary>
        protected string m_refName = "";

        /// <summary>
        /// The reference value of the <see cref="IsSelected" /> property.
        /// </summary>
        protected bool m_refIsSelected = false;

        /// <summary>
        /// Occurs when the value of the <see cref="IsSelected" /> property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Boolean> IsSelectedChanged;

        /// <summary>
        /// Raises the <see cref="IsSelectedChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">Previous value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseIsSelectedChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (this.IsSelectedChanged != null)
            {
                this.IsSelectedChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The reference value of the <see cref="IsAvailable" /> property.
        /// </summary>
        protected bool m_refIsAvailable = true;

        /// <summary>
        /// The reference value of the <see cref="IsHigherEdition" /> property.
        /// </summary>
        protected bool m_refIsHigherEdition = false;

        /// <summary>
        /// The reference value of the <see cref="IsPluginNeeded" /> property.
        /// </summary>
        protected bool m_refIsPluginNeeded = false;

        /// <summary>
        /// The reference value of the <see cref="UnAvailableErrorMessage" /> property.
        /// </summary>
        protected string m_refUnAvailableErrorMessage = "";

        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractRepositoryInterfaceAssetPanelItem" /> class.
        /// </summary>
        public AbstractRepositoryInterfaceAssetPanelItem(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
        {
            // The locator may be null. ExecuteAddExternalAssetToPresentation checks for null
            // before resolving the dialog service.
            this.ServicesLocator = refServicesLocator;
            this.AddExternalAssetToPresentation = new IFWDelegateCommand(ExecuteAddExternalAssetToPresentation, CanExecuteAddExternalAssetToPresentation);
            // Double-clicking shares the same command instance as the add command, so it follows
            // the same CanExecute rule and behaviour.
            this.DoubleClickedCommand = this.AddExternalAssetToPresentation;
        }

        /// <summary>
        /// Gets or sets the services locator.
        /// </summary>
        public SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator ServicesLocator { get; set; }

        #region Panel item Info

        /// <summary>
        /// Gets or sets panel items category.
        /// </summary>
        public String Category
        {
            get
            {
                return this.m_refCategory;
            }
            set
            {
                // Setters that have no validate hook compare directly and raise PropertyChanged
                // only on a real change, which avoids redundant binding updates.
                if (this.m_refCategory != value)
                {
                    this.m_refCategory = value;
                    NotifyPropertyChanged("Category");
                }
            }
        }
        /// <summary>
        /// Gets or sets the panel item icon.
        /// </summary>
        public Uri Icon
        {
            get
            {
                return this.m_refIcon;
            }
            set
            {
                // Uri uses value equality in this comparison, so assigning an equal Uri instance
                // raises no notification.
                if (this.m_refIcon != value)
                {
                    this.m_refIcon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }
        /// <summary>
        /// Gets or sets the panel item description.
        /// </summary>
        public String Description
        {
            get
            {
                return this.m_refDescription;
            }
            set
            {
                // This follows the same validate, store, handle, notify, raise sequence as
                // VisualState, so overrides of ValidateDescriptionChange can block a change.
                string lrefOldValue = this.m_refDescription;
                if (this.ValidateDescriptionChange(lrefOldValue, value))
                {
                    this.m_refDescription = value;
                    this.HandleDescriptionChanged(lrefOldValue, this.m_refDescription);
                    NotifyPropertyChanged("Description");
                    this.RaiseDescriptionChanged(lrefOldValue, this.m_refDescription);
                }
            }
        }

        /// <summary>
        /// Gets or sets the panel item name.
        /// </summary>
        public String Name
        {
            get
            {
                return this.m_refName;
            }
            set
            {
                if (this.m_refName != value)
                {
                    // SortName is derived from Name, so both notifications are raised. Without the
                    // second one, a sorted view bound to SortName would not re-sort on rename.
                    this.m_refName = value;
                    NotifyPropertyChanged("Name");
                    NotifyPropertyChanged("SortName");
                }
            }
        }

        /// <summary>
        /// Gets the sort name.
        /// </summary>
        public virtual string SortName
        {
            get
            {
                return this.Name;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.m_refIsSelected;
            }
            set
            {
                bool OldValue = this.m_refIsSelected;
                // While a plugin is needed, selection requests are ignored and IsSelected keeps
                // its current value. Any selection made before IsPluginNeeded became true stays in
                // place, because setting IsPluginNeeded does not clear it.
                if (!IsPluginNeeded && this.m_refIsSelected != value)

                {
                    // The field is stored before the handler runs, so overrides of
                    // HandleIsSelectedChanged and listeners to PropertyChanged and
                    // IsSelectedChanged all see the new value.
                    this.m_refIsSelected = value;
                    HandleIsSelectedChanged(OldValue, this.m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(OldValue, this.m_refIsSelected);
                }
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the item is available
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return this.m_refIsAvailable;
            }
            set
            {
                if (this.m_refIsAvailable != value)
                {
                    this.m_refIsAvailable = value;
                    NotifyPropertyChanged("IsAvailable");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is a item requiring more than the current edition
        /// </summary>
        public bool IsHigherEdition
        {
            get
            {
                return this.m_refIsHigherEdition;
            }
            set
            {
                if (this.m_refIsHigherEdition != value)
                {
                    this.m_refIsHigherEdition = value;
                    NotifyPropertyChanged("IsHigherEdition");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item require download and deployment of plugin
        /// </summary>
        public bool IsPluginNeeded
        {
            get
            {
                return this.m_refIsPluginNeeded;
            }
            set
            {
                bool OldValue = this.m_refIsPluginNeeded;
                // The old value is captured before the comparison so HandleIsPluginNeededChanged
                // receives the prior state. No IsPluginNeeded change event is raised, only
                // PropertyChanged.
                if (this.m_refIsPluginNeeded != value)
                {
                    this.m_refIsPluginNeeded = value;
                    HandleIsPluginNeededChanged(OldValue, this.m_refIsPluginNeeded);
                    NotifyPropertyChanged("IsPluginNeeded");
                }
            }
        }

        /// <summary>
        /// Gets or sets the message explaining why the item is not available
        /// </summary>
        public string UnAvailableErrorMessage
        {
            get
            {
                return this.m_refUnAvailableErrorMessage;
            }
            set
            {
                if (this.m_refUnAvailableErrorMessage != value)
                {
                    this.m_refUnAvailableErrorMessage = value;
                    NotifyPropertyChanged("UnAvailableErrorMessage");
                }
            }
        }
        #endregion
        #region ISelectablePanelItem Members

        /// <summary>
        /// Gets this item dragged data.
        /// </summary>
        public object DraggedData
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this item can be dragged.
        /// </summary>
        public bool CanBeDragged
        {
          get
          {
            // Only items with a non-empty Name can be dragged. DraggedData is always null, though,
            // so the drag itself carries no payload from this class.
            return !string.IsNullOrEmpty(this.Name);
          }
        }


        /// <summary>
        /// Event for async for external asset to add to presentation
        /// </summary>
        public event EventHandler<SellaNex.Events.IFWGenericEventArgs<AbstractRepositoryInterfaceAssetPanelItem>> ExternalAssetToAddToPresentation;

        protected void RaiseExternalAssetToAddToPresentation()
        {
            // The subscriber does the actual insertion. The item passes itself as the payload, so
            // the handler can call GetExternalAssetDescriptors and GetCatalogDescriptor on it.
            if (ExternalAssetToAddToPresentation != null) ExternalAssetToAddToPresentation(this, new Events.IFWGenericEventArgs<AbstractRepositoryInterfaceAssetPanelItem>(this));
        }


        /// <summary>
        /// Event for async for datastore instance to add to presentation
        /// </summary>
        public event EventHandler<SellaNex.Events.IFWGenericEventArgs<AbstractRepositoryInterfaceAssetPanelItem>> DataStoreInstanceToAddToPresentation;

        protected void RaiseDataStoreInstanceToAddToPresentation()
        {
            if (DataStoreInstanceToAddToPresentation != null) DataStoreInstanceToAddToPresentation(this, new Events.IFWGenericEventArgs<AbstractRepositoryInterfaceAssetPanelItem>(this));
        }


        /// <summary>
        /// Event for async for sharedcontract instance to add to presentation
        /// </summary>
        public event EventHandler<SellaNex.Events.IFWGenericEventArgs<AbstractRepositoryInterfaceAssetPanelItem>> SharedContractInstanceToAddToPresentation;

        protected void RaiseSharedContractInstanceToAddToPresentation()
        {
            if (SharedContractInstanceToAddToPresentation != null) SharedContractInstanceToAddToPresentation(this, new Events.IFWGenericEventArgs<AbstractRepositoryInterfaceAssetPanelItem>(this));
        }


        public event EventHandler<SellaNex.Events.IFWGenericEventArgs<AbstractRepositoryInterfaceAssetPanelItem>> ClosePanelEvent;

        protected void RaiseClosePanelEvent()
        {
            // Subscribers decide how the panel is closed; the item only reports itself as the
            // sender and payload.
            if (ClosePanelEvent != null) ClosePanelEvent(this, new Events.IFWGenericEventArgs<AbstractRepositoryInterfaceAssetPanelItem>(this));
        }


        /// <summary>
        /// Execute the <see cref="AddExternalAssetToPresentation"/> command.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        protected virtual void ExecuteAddExternalAssetToPresentation(object param)
        {
            // The warning is only informational. It is shown only for an item that is unavailable
            // and from a higher edition, and only when a dialog service can be resolved. Without a
            // locator or dialog service, the add proceeds silently.
            if (!IsAvailable && IsHigherEdition && ServicesLocator != null && ServicesLocator.HasService<Presentation.Common.Services.Dialogs.IDialogService>())
            {
                ServicesLocator.Resolve<Presentation.Common.Services.Dialogs.IDialogService>().ShowMessageBox(
                    "Available for testing only",
                    "You can try out this interface with your edition of Composer but to save the resulting experience you must upgrade.",
                    "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/warning.png",
                    null,
                    new[] { Presentation.Common.Interfaces.Dialogs.MessageBoxAction.OK });
            }

            // The add event is raised in every case, including after the warning. The item is
            // still added for trial use, and the warning does not cancel it.
            RaiseExternalAssetToAddToPresentation();
        }

        /// <summary>
        /// Determines whether the <see cref="ExecuteAddExternalAssetToPresentation"/> command can be executed.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns><see langword="True" /> if the <see cref="ExecuteAddExternalAssetToPresentation"/> command can be executed; otherwise, <see langword="false" />.</returns>
        protected virtual bool CanExecuteAddExternalAssetToPresentation(object param)
        {
            // The command can always run, so availability never disables it. Edition gating is
            // left to the warning in the execute method.
            return true;
        }

        #endregion
        public abstract bool NeedsDeployment { get; }

        public string EditionLevel
        {
            get
            {
                // Returns null when no license service instance exists; otherwise it returns the
                // edition level's text form.
                return (SellaNex.Licensing.IFWLicenseService.Instance != null ? SellaNex.Licensing.IFWLicenseService.Instance.EditionLevel.ToString() : null);
            }
        }

        /// <summary>
        /// Command executed when double clicking the item
        /// </summary>
        public IFWDelegateCommand DoubleClickedCommand { get; set; }

        /// <summary>
        ///  Command executed when clicking the item
        /// </summary>
        public IFWDelegateCommand ClickedCommand { get; set; }

        /// <summary>
        /// Command executed when right clicking the item
        /// </summary>
        public IFWDelegateCommand RightClickedCommand { get; set; }

        /// <summary>
        /// Handling of <see cref="IsSelected"/> property change.
        /// </summary>
        /// <param name="refOldValue">Old value of <see cref="IsSelected"/>.</param>
        /// <param name="refNewValue">New value of <see cref="IsSelected"/>.</param>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Determines if the given object matches the filter
        /// </summary>
        /// <param name="words">Words defining the filter</param>
        /// <returns>True if the item match the given words</returns>
        public bool Match(List<String> words)
        {
            // A null or empty word list means no filter, so every item matches.
            if (words == null || words.Count == 0) return true;
            // An item matches only when every word is found, case-insensitively under the
            // invariant culture, in at least one of Name, Category or Description. The lambda
            // returns true for a word found in none of them, so a single such word makes the count
            // non-zero and the item fails. For example, with Name "Weather Feed" and Category
            // "Data", the words ["feed", "data"] match, but ["feed", "map"] do not.
            return words.Count( w =>
                                {
                                    // Starts as true, so a word is treated as missing unless a
                                    // non-blank field contains it. An item whose Name, Category
                                    // and Description are all blank therefore matches no non-empty
                                    // word list.
                                    bool result = true;
                                    if(!String.IsNullOrWhiteSpace(Name))
                                    {
                                        // Name is checked first and assigns the result directly;
                                        // the later checks only narrow it with "and", so the order
                                        // of the three checks does not change the outcome.
                                        result = Name.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) == -1;
                                    }
                                    if(!String.IsNullOrWhiteSpace(Category))
                                    {
                                        result = result && Category.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) == -1;
                                    }
                                    if(!String.IsNullOrWhiteSpace(Description))
                                    {
                                        result = result && Description.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) == -1;
                                    }
                                    return result;
                                }) == 0;
        }

        /// <summary>
        /// Gets the external asset descriptors for this item
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<ComposerExternalAssetDescriptor> GetExternalAssetDescriptors();

        /// <summary>
        /// Gets the catalog descriptor for this item
        /// </summary>
        /// <returns></returns>
        public abstract ComposerCatalogDescriptor GetCatalogDescriptor();
    }
}
