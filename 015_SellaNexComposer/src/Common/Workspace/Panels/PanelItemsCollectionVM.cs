/*
 * Abstract base view model for a panel that lists items, optionally grouped into categories, with
 * a search box, sort modes, filter modes, multi-selection and an item size tied to the panel
 * settings. Assigning Items hooks the collection's add and remove events and builds the default
 * collection view with a filter. It also builds categories, each item's visual state and the
 * SelectedItems set, and the add and remove handlers keep all of these in step. Changes to the
 * settings width or item sizes re-run ComputeItemsVsualState, which derives one visual state and
 * pushes it onto every item. Sort and filter mode IsActive events re-sort or re-filter the views
 * and categories. Selection flows from Select through UpdateSelection to each item's IsSelected,
 * and back into SelectedItems through OnItemIsSelectedChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using SellaNex.Composer.Common.States;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Common.Workspace.States;
using SellaNex.Composer.Utilities;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Maths;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Workspace.Panels
{
    /// <summary>
    /// Most properties share one setter sequence: the Validate hook rejects an unchanged value, the
    /// field is stored, the Handle hook runs, NotifyPropertyChanged fires, then the typed Changed
    /// event fires with old and new values. Subclasses change behaviour by overriding the Validate
    /// and Handle hooks, not the setters.
    /// </summary>
    public abstract class PanelItemsCollectionVM : AbstractPanel
    {
        /// <summary>
        /// GetState compares Settings.Width to this value with &lt;=, so a panel 50 wide is
        /// Minimized and one 51 wide is not.
        /// </summary>
        public const int MinimizeWidthThreshold = 50;

        #region Fields

        /// <summary>
        /// Last result of GetState, stored by ComputeItemsVsualState. It is copied onto each item
        /// when Items is assigned, when an item is added and on every recompute, and comparing it
        /// with the new result detects entry into or exit from Minimized.
        /// </summary>
        protected PanelItemVisualState m_refCurrentItemsVisualState;
        /// <summary>
        /// Default view over Items, created in HandleItemsChanged with InternalFilterItemsView as
        /// its filter, and null while Items is null. It is sorted directly only when Categories is
        /// null, and GetRangeItems walks it when UseCategories is false.
        /// </summary>
        protected ICollectionView m_refItemsCollectionView;
        /// <summary>
        /// Default view over Categories. HandleCategoriesChanged rebuilds it, and its sort comes
        /// from the active sort mode when that mode applies to categories. GetRangeItems walks it
        /// to find range selections across categories.
        /// </summary>
        protected ICollectionView m_refCategoriesCollectionView;
        /// <summary>
        /// Guard raised while OnSortModeIsActiveChanged changes IsActive on modes itself, so the
        /// events those writes raise return at once instead of re-sorting or recursing.
        /// </summary>
        protected bool m_bIgnoreSortModeChanges;
        /// <summary>
        /// Guard raised only while OnFilterModeIsActiveChanged re-activates the last mode that was
        /// switched off, so that write does not re-enter the handler.
        /// </summary>
        protected bool m_bIgnoreFilterModeChanges;
        /// <summary>
        /// Raised around IsExpanded changes made by code, so OnCategoryIsExpandedChanged leaves the
        /// CollapsedCategories list in settings untouched and the user's own choice survives a
        /// minimize and restore.
        /// </summary>
        protected bool m_bIgnoreCategoriesExpandedChanged;
        /// <summary>
        /// Anchor for range selection. Single selection always replaces it, Toggle sets it when it
        /// adds an item, and Range and ToggleRange set it only while it is still null.
        /// </summary>
        protected ISelectablePanelItemVM m_refSelectionRangeStartItem;

        #endregion Fields

        #region  Items Property

        protected IFWObservableCollection<IPanelItemVM> m_refItems;
        /// <summary>
        /// Items list
        /// Setter raises ItemsChanged if new value passed and not equal to the previous one.
        /// </summary>
        public IFWObservableCollection<IPanelItemVM> Items
        {
            get
            {
                return m_refItems;
            }
            set
            {
                // Handling runs before the notification and the ItemsChanged event. By the time
                // listeners react, the old collection is unhooked and Categories, the view and
                // HasItems describe the new one. Assigning the same reference is rejected by
                // ValidateItemsChange and changes nothing.
                IFWObservableCollection<IPanelItemVM> refOldValue = m_refItems;
                if (!ValidateItemsChange(refOldValue, value))
                    return;
                m_refItems = value;
                HandleItemsChanged(refOldValue, m_refItems);
                NotifyPropertyChanged("Items");
                RaiseItemsChanged(refOldValue, m_refItems);
            }
        }
        #endregion Items Property

        #region Events

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IPanelItemVM>> ItemsChanged;

        protected void RaiseItemsChanged(IFWObservableCollection<IPanelItemVM> refOldValue, IFWObservableCollection<IPanelItemVM> refNewValue)
        {
            if (ItemsChanged != null)
                ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IPanelItemVM>>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before Items real change.
        /// </summary>
        protected virtual bool ValidateItemsChange(IFWObservableCollection<IPanelItemVM> refOldValue, IFWObservableCollection<IPanelItemVM> refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }
        
        /// <summary>
        /// Specific handling of Items changes.
        /// </summary>
        protected virtual void HandleItemsChanged(IFWObservableCollection<IPanelItemVM> refOldValue, IFWObservableCollection<IPanelItemVM> refNewValue)
        {
            // Tear-down for the previous collection: it is disposed and unhooked, Categories is
            // set to null (which also drops the categories view through HandleCategoriesChanged),
            // the item view is dropped, and HasItems falls to false until the new collection is
            // examined.
            if (refOldValue != null)
            {
                refOldValue.Dispose();
                refOldValue.ItemAdded -= OnItemAdded;
                refOldValue.ItemRemoved -= OnItemRemoved;
                Categories = null;
                m_refItemsCollectionView = null;
                HasItems = false;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnItemAdded;
                refNewValue.ItemRemoved += OnItemRemoved;
                // GetDefaultView hands back the view shared by every binding that uses this
                // collection's default view, so the filter set next applies to those bindings too.
                m_refItemsCollectionView = CollectionViewSource.GetDefaultView(refNewValue);
                m_refItemsCollectionView.Filter = InternalFilterItemsView;
                

                // Init Categories
                if (UseCategories)
                {
                    // A fresh category collection is built before the item loop because
                    // GetCategoryForItem searches Categories and adds to it. When UseCategories is
                    // false this block is skipped and Categories is not assigned here.
                    Categories = new IFWObservableCollection<IPanelItemsCategoryVM>();
                }

                IPanelItemsCategoryVM itemCategory;
                ISelectablePanelItemVM selectableItem;

                foreach (IPanelItemVM item in refNewValue)
                {
                    // Each item takes the panel's current visual state before it is placed in a
                    // category, so categories never show an item with a stale state.
                    item.VisualState = m_refCurrentItemsVisualState;

                    if (UseCategories)
                    {
                        // Passing true means the first item carrying a new category name creates
                        // that category. The new category is already sorted, filtered and searched
                        // like the existing ones, and later items with the same name, compared
                        // case-insensitively, join it.
                        itemCategory = GetCategoryForItem(item, true);
                        if (itemCategory != null)
                            itemCategory.Items.Add(item);
                    }

                    // Items already selected when the collection is assigned go straight into
                    // SelectedItems. The IsSelectedChanged subscription keeps the set updated
                    // after that.
                    selectableItem = item as ISelectablePanelItemVM;
                    if (selectableItem != null)
                    {
                        selectableItem.IsSelectedChanged += OnItemIsSelectedChanged;

                        if (selectableItem.IsSelected)
                            SelectedItems.Add(selectableItem);
                    }
                }
                // An empty collection leaves HasItems false, and any item makes it true.
                HasItems = refNewValue.Count > 0;
            }
        }

        /// <summary>
        /// When an item is removed from items
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void OnItemRemoved(object sender, IFWGenericEventArgs<object> args)
        {
            // A parameter that is not a panel item skips the category and selection work, but
            // HasItems is still recomputed below.
            IPanelItemVM item = args.Param as IPanelItemVM;
            if (item != null)
            {
                // category
                if (Categories != null)
                {
                    // Passing false means removal never creates a category. A category whose last
                    // item is removed stays in Categories, now empty.
                    IPanelItemsCategoryVM itemCategory = GetCategoryForItem(item, false);
                    if (itemCategory != null)
                        itemCategory.Items.Remove(item);
                }

                // selection
                ISelectablePanelItemVM selectableItem = item as ISelectablePanelItemVM;
                if (selectableItem != null)
                {
                    // The handler is detached first so later IsSelected changes on the removed
                    // item no longer reach SelectedItems, then the item is taken out of the set if
                    // it was selected.
                    selectableItem.IsSelectedChanged -= OnItemIsSelectedChanged;

                    if (selectableItem.IsSelected)
                        SelectedItems.Remove(selectableItem);
                }
            }

            // The flag is recomputed from the remaining count rather than set to false, because
            // other items may still be present.
            HasItems = Items != null && Items.Count > 0;
        }

        /// <summary>
        /// When a item is added to items
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void OnItemAdded(object sender, IFWGenericEventArgs<object> args)
        {
            // Mirrors the per-item work in HandleItemsChanged. Here categories are used when
            // Categories exists rather than when UseCategories is true, so an added item follows
            // whatever category structure was built for the current collection.
            IPanelItemVM item = args.Param as IPanelItemVM;
            if (item != null)
            {
                // category
                item.VisualState = m_refCurrentItemsVisualState;
                if (Categories != null)
                {
                    IPanelItemsCategoryVM itemCategory = GetCategoryForItem(item, true);
                    if (itemCategory != null)
                        itemCategory.Items.Add(item);
                }

                // selection
                ISelectablePanelItemVM selectableItem = item as ISelectablePanelItemVM;
                if (selectableItem != null)
                {
                    selectableItem.IsSelectedChanged += OnItemIsSelectedChanged;

                    if (selectableItem.IsSelected)
                        SelectedItems.Add(selectableItem);
                }

                // Set only when a panel item was actually added. A non-panel parameter leaves
                // HasItems unchanged.
                HasItems = true;
            }
        }

        #endregion Public / Protected Methods

        #region  HasItems Property

        protected bool m_refHasItems;
        /// <summary>
        /// Whether the collection contains items.
        /// Setter raises HasItemsChanged if new value passed and not equal to the previous one.
        /// </summary>
        public bool HasItems
        {
            get
            {
                return m_refHasItems;
            }
            // Only this class and subclasses set HasItems. Here it is derived from the item count
            // in the add and remove handlers and when Items is assigned.
            protected set
            {
                bool refOldValue = m_refHasItems;
                if (!ValidateHasItemsChange(refOldValue, value))
                    return;
                m_refHasItems = value;
                HandleHasItemsChanged(refOldValue, m_refHasItems);
                NotifyPropertyChanged("HasItems");
                RaiseHasItemsChanged(refOldValue, m_refHasItems);
            }
        }
        #endregion HasItems Property

        #region Events

        public event IFWPropertyChangedEventHandler<bool> HasItemsChanged;

        protected void RaiseHasItemsChanged(bool refOldValue, bool refNewValue)
        {
            if (HasItemsChanged != null)
                HasItemsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before HasItems real change.
        /// </summary>
        protected virtual bool ValidateHasItemsChange(bool refOldValue, bool refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of HasItems changes.
        /// </summary>
        protected virtual void HandleHasItemsChanged(bool refOldValue, bool refNewValue)
        {

        }

        #endregion Public / Protected Methods

        #region  Categories Property

        protected IFWObservableCollection<IPanelItemsCategoryVM> m_refCategories;
        /// <summary>
        /// Categories list
        /// Setter raises CategoriesChanged if new value passed and not equal to the previous one.
        /// </summary>
        public IFWObservableCollection<IPanelItemsCategoryVM> Categories
        {
            get
            {
                return m_refCategories;
            }
            // In this class Categories is assigned only inside HandleItemsChanged: a new
            // collection when Items changes and UseCategories is true, and null when the old
            // collection is dropped.
            protected set
            {
                IFWObservableCollection<IPanelItemsCategoryVM> refOldValue = m_refCategories;
                if (!ValidateCategoriesChange(refOldValue, value))
                    return;
                m_refCategories = value;
                HandleCategoriesChanged(refOldValue, m_refCategories);
                NotifyPropertyChanged("Categories");
                RaiseCategoriesChanged(refOldValue, m_refCategories);
            }
        }
        #endregion Categories Property

        #region Events

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IPanelItemsCategoryVM>> CategoriesChanged;

        protected void RaiseCategoriesChanged(IFWObservableCollection<IPanelItemsCategoryVM> refOldValue, IFWObservableCollection<IPanelItemsCategoryVM> refNewValue)
        {
            if (CategoriesChanged != null)
                CategoriesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IPanelItemsCategoryVM>>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before Categories real change.
        /// </summary>
        protected virtual bool ValidateCategoriesChange(IFWObservableCollection<IPanelItemsCategoryVM> refOldValue, IFWObservableCollection<IPanelItemsCategoryVM> refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of Categories changes.
        /// </summary>
        protected virtual void HandleCategoriesChanged(IFWObservableCollection<IPanelItemsCategoryVM> refOldValue, IFWObservableCollection<IPanelItemsCategoryVM> refNewValue)
        {
            // The view is cleared first, so a null Categories leaves no view behind for
            // GetRangeItems or the sort handler to use.
            m_refCategoriesCollectionView = null;

            if (refNewValue != null)
            {
                m_refCategoriesCollectionView = CollectionViewSource.GetDefaultView(refNewValue);

                // Only the first active sort mode is considered. If it applies to categories and
                // has a non-blank PropertyPath, the new categories view starts sorted on that
                // path. For example, an active mode with Ascending false gives a descending sort
                // on its path.
                PanelSortMode sortMode = SortModes.FirstOrDefault(mode => mode.IsActive);
                if (sortMode != null)
                {
                    if (sortMode.ApplyToCategories && !string.IsNullOrWhiteSpace(sortMode.PropertyPath))
                    {
                        m_refCategoriesCollectionView.SortDescriptions.Add(new SortDescription(sortMode.PropertyPath, sortMode.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending));
                    }
                }
            }
        }

        #endregion Public / Protected Methods

        /// <summary>
        /// Defaults to true. It is read when Items is assigned and when Load builds the options
        /// menu, so a subclass must set it before both to take effect.
        /// </summary>
        protected bool m_refUseCategories = true;
        public bool UseCategories
        {
            get { return m_refUseCategories; }
            protected set { m_refUseCategories = value; }
        }

        #region  SearchPattern Property

        protected string m_refSearchPattern;
        /// <summary>
        /// Search pattern
        /// Setter raises SearchPatternChanged if new value passed and not equal to the previous one.
        /// </summary>
        public string SearchPattern
        {
            get
            {
                return m_refSearchPattern;
            }
            set
            {
                string refOldValue = m_refSearchPattern;
                if (!ValidateSearchPatternChange(refOldValue, value))
                    return;
                // A null pattern is set on workspace loading. Filtering treats a blank pattern as
                // no search constraint.
                m_refSearchPattern = value;
                HandleSearchPatternChanged(refOldValue, m_refSearchPattern);
                NotifyPropertyChanged("SearchPattern");
                RaiseSearchPatternChanged(refOldValue, m_refSearchPattern);
            }
        }
        #endregion SearchPattern Property

        #region Events

        public event IFWPropertyChangedEventHandler<string> SearchPatternChanged;

        protected void RaiseSearchPatternChanged(string refOldValue, string refNewValue)
        {
            if (SearchPatternChanged != null)
                SearchPatternChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before SearchPattern real change.
        /// </summary>
        protected virtual bool ValidateSearchPatternChange(string refOldValue, string refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of SearchPattern changes.
        /// </summary>
        protected virtual void HandleSearchPatternChanged(string refOldValue, string refNewValue)
        {
            // The update is queued through IFWNamedTask under a name built from the panel's Name,
            // with 250 as its delay argument. The work is then posted to the UI thread at Normal
            // priority, because categories and collection views are changed there.
            IFWNamedTask.AddNamedTask(Name + "_UpdateSearch", 250, () =>
            {
                this.InvokeOnUIThread(() =>
                {
                    // Categories filter on the pattern captured when the change happened, while
                    // the flat view refresh re-runs InternalFilterItemsView, which reads
                    // SearchPattern as it stands at refresh time.
                    if (Categories != null)
                    {
                        foreach (IPanelItemsCategoryVM category in Categories)
                        {
                            category.FilterItems(refNewValue);
                        }
                    }

                    if (m_refItemsCollectionView != null)
                        m_refItemsCollectionView.Refresh();
                },
                DispatcherPriority.Normal);
            });
        }

        #endregion Public / Protected Methods

        #region  OptionsMenuItems Property

        /// <summary>
        /// Private setter: the constructor creates the collection and Dispose clears it, and
        /// InitializeContextualMenuOptions fills it during Load.
        /// </summary>
        protected IFWObservableCollection<PanelOptionsMenuItem> m_refOptionsMenuItems;
        /// <summary>
        /// OptionsMenuItems list
        /// Setter raises OptionsMenuItemsChanged if new value passed and not equal to the previous one.
        /// </summary>
        public IFWObservableCollection<PanelOptionsMenuItem> OptionsMenuItems
        {
            get
            {
                return m_refOptionsMenuItems;
            }
            private set
            {
                IFWObservableCollection<PanelOptionsMenuItem> refOldValue = m_refOptionsMenuItems;
                if (!ValidateOptionsMenuItemsChange(refOldValue, value))
                    return;
                m_refOptionsMenuItems = value;
                HandleOptionsMenuItemsChanged(refOldValue, m_refOptionsMenuItems);
                NotifyPropertyChanged("OptionsMenuItems");
                RaiseOptionsMenuItemsChanged(refOldValue, m_refOptionsMenuItems);
            }
        }
        #endregion OptionsMenuItems Property

        #region Events

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<PanelOptionsMenuItem>> OptionsMenuItemsChanged;

        protected void RaiseOptionsMenuItemsChanged(IFWObservableCollection<PanelOptionsMenuItem> refOldValue, IFWObservableCollection<PanelOptionsMenuItem> refNewValue)
        {
            if (OptionsMenuItemsChanged != null)
                OptionsMenuItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<PanelOptionsMenuItem>>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before OptionsMenuItems real change.
        /// </summary>
        protected virtual bool ValidateOptionsMenuItemsChange(IFWObservableCollection<PanelOptionsMenuItem> refOldValue, IFWObservableCollection<PanelOptionsMenuItem> refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of OptionsMenuItems changes.
        /// </summary>
        protected virtual void HandleOptionsMenuItemsChanged(IFWObservableCollection<PanelOptionsMenuItem> refOldValue, IFWObservableCollection<PanelOptionsMenuItem> refNewValue)
        {

        }

        #endregion Public / Protected Methods

        #region  SortModes Property

        /// <summary>
        /// Private setter: the constructor supplies an empty collection, so modes added later, such
        /// as in InitializeSortAndFilterModes, reach OnSortModeAdded through ItemAdded. Dispose
        /// sets it to null, which unhooks those events.
        /// </summary>
        protected IFWObservableCollection<PanelSortMode> m_refSortModes;
        /// <summary>
        /// SortModes list
        /// Setter raises SortModesChanged if new value passed and not equal to the previous one.
        /// </summary>
        public IFWObservableCollection<PanelSortMode> SortModes
        {
            get
            {
                return m_refSortModes;
            }
            private set
            {
                IFWObservableCollection<PanelSortMode> refOldValue = m_refSortModes;
                if (!ValidateSortModesChange(refOldValue, value))
                    return;
                m_refSortModes = value;
                HandleSortModesChanged(refOldValue, m_refSortModes);
                NotifyPropertyChanged("SortModes");
                RaiseSortModesChanged(refOldValue, m_refSortModes);
            }
        }
        #endregion SortModes Property

        #region Events

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<PanelSortMode>> SortModesChanged;

        protected void RaiseSortModesChanged(IFWObservableCollection<PanelSortMode> refOldValue, IFWObservableCollection<PanelSortMode> refNewValue)
        {
            if (SortModesChanged != null)
                SortModesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<PanelSortMode>>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before SortModes real change.
        /// </summary>
        protected virtual bool ValidateSortModesChange(IFWObservableCollection<PanelSortMode> refOldValue, IFWObservableCollection<PanelSortMode> refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of SortModes changes.
        /// </summary>
        protected virtual void HandleSortModesChanged(IFWObservableCollection<PanelSortMode> refOldValue, IFWObservableCollection<PanelSortMode> refNewValue)
        {
            // Only collection-level events are wired here. Each mode's own IsActiveChanged
            // subscription is made in OnSortModeAdded as the mode is added, and removed in
            // OnSortModeRemoved.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnSortModeAdded;
                refOldValue.ItemRemoved -= OnSortModeRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnSortModeAdded;
                refNewValue.ItemRemoved += OnSortModeRemoved;
            }
        }

        #endregion Public / Protected Methods

        #region  FilterModes Property

        /// <summary>
        /// Same lifecycle as SortModes: created empty in the constructor, filled after
        /// construction, and set to null in Dispose.
        /// </summary>
        protected IFWObservableCollection<PanelFilterMode> m_refFilterModes;
        /// <summary>
        /// FilterModes list
        /// Setter raises FilterModesChanged if new value passed and not equal to the previous one.
        /// </summary>
        public IFWObservableCollection<PanelFilterMode> FilterModes
        {
            get
            {
                return m_refFilterModes;
            }
            private set
            {
                IFWObservableCollection<PanelFilterMode> refOldValue = m_refFilterModes;
                if (!ValidateFilterModesChange(refOldValue, value))
                    return;
                m_refFilterModes = value;
                HandleFilterModesChanged(refOldValue, m_refFilterModes);
                NotifyPropertyChanged("FilterModes");
                RaiseFilterModesChanged(refOldValue, m_refFilterModes);
            }
        }
        #endregion FilterModes Property

        #region Events

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<PanelFilterMode>> FilterModesChanged;

        protected void RaiseFilterModesChanged(IFWObservableCollection<PanelFilterMode> refOldValue, IFWObservableCollection<PanelFilterMode> refNewValue)
        {
            if (FilterModesChanged != null)
                FilterModesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<PanelFilterMode>>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before FilterModes real change.
        /// </summary>
        protected virtual bool ValidateFilterModesChange(IFWObservableCollection<PanelFilterMode> refOldValue, IFWObservableCollection<PanelFilterMode> refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of FilterModes changes.
        /// </summary>
        protected virtual void HandleFilterModesChanged(IFWObservableCollection<PanelFilterMode> refOldValue, IFWObservableCollection<PanelFilterMode> refNewValue)
        {
            // Collection-level wiring only. Per-mode IsActiveChanged subscriptions are made in
            // OnFilterModeAdded and removed in OnFilterModeRemoved.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnFilterModeAdded;
                refOldValue.ItemRemoved -= OnFilterModeRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnFilterModeAdded;
                refNewValue.ItemRemoved += OnFilterModeRemoved;
            }
        }

        #endregion Public / Protected Methods

        #region AllowMultipleSelection Property

        protected bool m_refAllowMultipleSelection;
        /// <summary>
        /// Whether several items can be selected at once.
        /// Setter raises AllowMultipleSelectionChanged if new value passed and not equal to the previous one.
        /// </summary>
        public bool AllowMultipleSelection
        {
            get
            {
                return m_refAllowMultipleSelection;
            }
            set
            {
                bool refOldValue = m_refAllowMultipleSelection;
                if (!ValidateAllowMultipleSelectionChange(refOldValue, value))
                    return;
                m_refAllowMultipleSelection = value;
                HandleAllowMultipleSelectionChanged(refOldValue, m_refAllowMultipleSelection);
                NotifyPropertyChanged("AllowMultipleSelection");
                RaiseAllowMultipleSelectionChanged(refOldValue, m_refAllowMultipleSelection);
            }
        }
        #endregion AllowMultipleSelection Property

        #region Events

        public event IFWPropertyChangedEventHandler<bool> AllowMultipleSelectionChanged;

        protected void RaiseAllowMultipleSelectionChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowMultipleSelectionChanged != null)
                AllowMultipleSelectionChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before AllowMultipleSelection real change.
        /// </summary>
        protected virtual bool ValidateAllowMultipleSelectionChange(bool refOldValue, bool refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of AllowMultipleSelection changes.
        /// </summary>
        protected virtual void HandleAllowMultipleSelectionChanged(bool refOldValue, bool refNewValue)
        {

        }

        #endregion Public / Protected Methods

        #region  SelectedItems Property

        /// <summary>
        /// Kept in step with items' IsSelected through OnItemIsSelectedChanged and through the add,
        /// remove and assignment paths of Items. Code that changes selection sets IsSelected on
        /// items instead of editing this set directly.
        /// </summary>
        protected IFWObservableSet<ISelectablePanelItemVM> m_refSelectedItems;
        /// <summary>
        /// Set of the selected items
        /// Setter raises SelectedItemsChanged if new value passed and not equal to the previous one.
        /// </summary>
        public IFWObservableSet<ISelectablePanelItemVM> SelectedItems
        {
            get
            {
                return m_refSelectedItems;
            }
            private set
            {
                IFWObservableSet<ISelectablePanelItemVM> refOldValue = m_refSelectedItems;
                if (!ValidateSelectedItemsChange(refOldValue, value))
                    return;
                m_refSelectedItems = value;
                HandleSelectedItemsChanged(refOldValue, m_refSelectedItems);
                NotifyPropertyChanged("SelectedItems");
                RaiseSelectedItemsChanged(refOldValue, m_refSelectedItems);
            }
        }
        #endregion SelectedItems Property

        #region Events

        public event IFWPropertyChangedEventHandler<IFWObservableSet<ISelectablePanelItemVM>> SelectedItemsChanged;

        protected void RaiseSelectedItemsChanged(IFWObservableSet<ISelectablePanelItemVM> refOldValue, IFWObservableSet<ISelectablePanelItemVM> refNewValue)
        {
            if (SelectedItemsChanged != null)
                SelectedItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableSet<ISelectablePanelItemVM>>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before SelectedItems real change.
        /// </summary>
        protected virtual bool ValidateSelectedItemsChange(IFWObservableSet<ISelectablePanelItemVM> refOldValue, IFWObservableSet<ISelectablePanelItemVM> refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of SelectedItems changes.
        /// </summary>
        protected virtual void HandleSelectedItemsChanged(IFWObservableSet<ISelectablePanelItemVM> refOldValue, IFWObservableSet<ISelectablePanelItemVM> refNewValue)
        {

        }

        #endregion Public / Protected Methods

        #region  SizeState Property

        /// <summary>
        /// Set by ComputeItemsVsualState from ItemsSize compared with fixed thresholds and with
        /// MinItemSize and MaxItemSize. Outside callers can also set it through the public setter.
        /// </summary>
        protected PanelItemsSizeState m_refSizeState;
        /// <summary>
        /// Size state of the items
        /// Setter raises SizeStateChanged if new value passed and not equal to the previous one.
        /// </summary>
        public PanelItemsSizeState SizeState
        {
            get
            {
                return m_refSizeState;
            }
            set
            {
                PanelItemsSizeState refOldValue = m_refSizeState;
                if (!ValidateSizeStateChange(refOldValue, value))
                    return;
                m_refSizeState = value;
                HandleSizeStateChanged(refOldValue, m_refSizeState);
                NotifyPropertyChanged("SizeState");
                RaiseSizeStateChanged(refOldValue, m_refSizeState);
            }
        }
        #endregion SizeState Property

        #region Events

        public event IFWPropertyChangedEventHandler<PanelItemsSizeState> SizeStateChanged;

        protected void RaiseSizeStateChanged(PanelItemsSizeState refOldValue, PanelItemsSizeState refNewValue)
        {
            if (SizeStateChanged != null)
                SizeStateChanged(this, new IFWPropertyChangedEventArgs<PanelItemsSizeState>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before SizeState real change.
        /// </summary>
        protected virtual bool ValidateSizeStateChange(PanelItemsSizeState refOldValue, PanelItemsSizeState refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of SizeState changes.
        /// </summary>
        protected virtual void HandleSizeStateChanged(PanelItemsSizeState refOldValue, PanelItemsSizeState refNewValue)
        {

        }

        #endregion Public / Protected Methods

        #region  ExpandCategoriesCommand Property

        protected IFWDelegateCommand m_refExpandCategoriesCommand;
        /// <summary>
        /// Command that expands all categories
        /// Setter raises ExpandCategoriesCommandChanged if new value passed and not equal to the previous one.
        /// </summary>
        public IFWDelegateCommand ExpandCategoriesCommand
        {
            get
            {
                return m_refExpandCategoriesCommand;
            }
            set
            {
                IFWDelegateCommand refOldValue = m_refExpandCategoriesCommand;
                if (!ValidateExpandCategoriesCommandChange(refOldValue, value))
                    return;
                m_refExpandCategoriesCommand = value;
                HandleExpandCategoriesCommandChanged(refOldValue, m_refExpandCategoriesCommand);
                NotifyPropertyChanged("ExpandCategoriesCommand");
                RaiseExpandCategoriesCommandChanged(refOldValue, m_refExpandCategoriesCommand);
            }
        }
        #endregion ExpandCategoriesCommand Property

        #region Events

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ExpandCategoriesCommandChanged;

        protected void RaiseExpandCategoriesCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (ExpandCategoriesCommandChanged != null)
                ExpandCategoriesCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before ExpandCategoriesCommand real change.
        /// </summary>
        protected virtual bool ValidateExpandCategoriesCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of ExpandCategoriesCommand changes.
        /// </summary>
        protected virtual void HandleExpandCategoriesCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion Public / Protected Methods

        #region  CollapseCategoriesCommand Property

        protected IFWDelegateCommand m_refCollapseCategoriesCommand;
        /// <summary>
        /// Command that collapses all categories
        /// Setter raises CollapseCategoriesCommandChanged if new value passed and not equal to the previous one.
        /// </summary>
        public IFWDelegateCommand CollapseCategoriesCommand
        {
            get
            {
                return m_refCollapseCategoriesCommand;
            }
            set
            {
                IFWDelegateCommand refOldValue = m_refCollapseCategoriesCommand;
                if (!ValidateCollapseCategoriesCommandChange(refOldValue, value))
                    return;
                m_refCollapseCategoriesCommand = value;
                HandleCollapseCategoriesCommandChanged(refOldValue, m_refCollapseCategoriesCommand);
                NotifyPropertyChanged("CollapseCategoriesCommand");
                RaiseCollapseCategoriesCommandChanged(refOldValue, m_refCollapseCategoriesCommand);
            }
        }
        #endregion CollapseCategoriesCommand Property

        #region Events

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> CollapseCategoriesCommandChanged;

        protected void RaiseCollapseCategoriesCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (CollapseCategoriesCommandChanged != null)
                CollapseCategoriesCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before CollapseCategoriesCommand real change.
        /// </summary>
        protected virtual bool ValidateCollapseCategoriesCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of CollapseCategoriesCommand changes.
        /// </summary>
        protected virtual void HandleCollapseCategoriesCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion Public / Protected Methods

        #region  MinimizeItemsCommand Property

        protected IFWDelegateCommand m_refMinimizeItemsCommand;
        /// <summary>
        /// Get the command that resets items size to minimum.
        /// </summary>
        public IFWDelegateCommand MinimizeItemsCommand
        {
            get
            {
                return m_refMinimizeItemsCommand;
            }
            set
            {
                IFWDelegateCommand refOldValue = m_refMinimizeItemsCommand;
                if (!ValidateMinimizeItemsCommandChange(refOldValue, value))
                    return;
                m_refMinimizeItemsCommand = value;
                HandleMinimizeItemsCommandChanged(refOldValue, m_refMinimizeItemsCommand);
                NotifyPropertyChanged("MinimizeItemsCommand");
                RaiseMinimizeItemsCommandChanged(refOldValue, m_refMinimizeItemsCommand);
            }
        }
        #endregion MinimizeItemsCommand Property

        #region Events

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> MinimizeItemsCommandChanged;

        protected void RaiseMinimizeItemsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (MinimizeItemsCommandChanged != null)
                MinimizeItemsCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before MinimizeItemsCommand real change.
        /// </summary>
        protected virtual bool ValidateMinimizeItemsCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of MinimizeItemsCommand changes.
        /// </summary>
        protected virtual void HandleMinimizeItemsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion Public / Protected Methods

        #region  MaximizeItemsCommand Property

        protected IFWDelegateCommand m_refMaximizeItemsCommand;
        /// <summary>
        /// Get the command that resets items size to maximum.
        /// </summary>
        public IFWDelegateCommand MaximizeItemsCommand
        {
            get
            {
                return m_refMaximizeItemsCommand;
            }
            set
            {
                IFWDelegateCommand refOldValue = m_refMaximizeItemsCommand;
                if (!ValidateMaximizeItemsCommandChange(refOldValue, value))
                    return;
                m_refMaximizeItemsCommand = value;
                HandleMaximizeItemsCommandChanged(refOldValue, m_refMaximizeItemsCommand);
                NotifyPropertyChanged("MaximizeItemsCommand");
                RaiseMaximizeItemsCommandChanged(refOldValue, m_refMaximizeItemsCommand);
            }
        }
        #endregion MaximizeItemsCommand Property

        #region Events

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> MaximizeItemsCommandChanged;

        protected void RaiseMaximizeItemsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (MaximizeItemsCommandChanged != null)
                MaximizeItemsCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before MaximizeItemsCommand real change.
        /// </summary>
        protected virtual bool ValidateMaximizeItemsCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of MaximizeItemsCommand changes.
        /// </summary>
        protected virtual void HandleMaximizeItemsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion Public / Protected Methods

        #region  GoToLastItemSizeCommand Property

        protected IFWDelegateCommand m_refGoToLastItemSizeCommand;
        /// <summary>
        /// Get the command that resets items size to Last size.
        /// </summary>
        public IFWDelegateCommand GoToLastItemSizeCommand
        {
            get
            {
                return m_refGoToLastItemSizeCommand;
            }
            set
            {
                IFWDelegateCommand refOldValue = m_refGoToLastItemSizeCommand;
                if (!ValidateGoToLastItemSizeCommandChange(refOldValue, value))
                    return;
                m_refGoToLastItemSizeCommand = value;
                HandleGoToLastItemSizeCommandChanged(refOldValue, m_refGoToLastItemSizeCommand);
                NotifyPropertyChanged("GoToLastItemSizeCommand");
                RaiseGoToLastItemSizeCommandChanged(refOldValue, m_refGoToLastItemSizeCommand);
            }
        }
        #endregion GoToLastItemSizeCommand Property

        #region Events

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> GoToLastItemSizeCommandChanged;

        protected void RaiseGoToLastItemSizeCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (GoToLastItemSizeCommandChanged != null)
                GoToLastItemSizeCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        #endregion //Events

        #region Public / Protected Methods

        /// <summary>
        /// Validation method invoked before GoToLastItemSizeCommand real change.
        /// </summary>
        protected virtual bool ValidateGoToLastItemSizeCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            // Avoid useless refresh if value is the same
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Specific handling of GoToLastItemSizeCommand changes.
        /// </summary>
        protected virtual void HandleGoToLastItemSizeCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion Public / Protected Methods

        #region Methods

        protected PanelItemsCollectionVM()
            : base()
        {
            // Created before anything else because HandleItemsChanged and the item add handlers
            // add to SelectedItems, and the set must exist before the first Items assignment.
            SelectedItems = new IFWObservableSet<ISelectablePanelItemVM>();

            // Each command delegates to one of the private Execute handlers at the end of the
            // class. The expand and collapse commands are the ones InitializeContextualMenuOptions
            // puts in the options menu.
            ExpandCategoriesCommand = new IFWDelegateCommand(ExecuteExpandCategories);
            CollapseCategoriesCommand = new IFWDelegateCommand(ExecuteCollapseCategories);
            MinimizeItemsCommand = new IFWDelegateCommand(ExecuteMinimizeItems);
            MaximizeItemsCommand = new IFWDelegateCommand(ExecuteMaximizeItems);
            GoToLastItemSizeCommand = new IFWDelegateCommand(ExecuteGoToLastItemSize);

            // These collections are created here so the initializers called from Load have
            // something to add to, and so the mode collections are hooked before any mode is
            // added.
            OptionsMenuItems = new IFWObservableCollection<PanelOptionsMenuItem>();
            SortModes = new IFWObservableCollection<PanelSortMode>();
            FilterModes = new IFWObservableCollection<PanelFilterMode>();
        }

        /// <summary>
        /// Initialization that subclasses override runs here rather than in the constructor. Menu
        /// options are added first, then sort and filter modes, each into the collections the
        /// constructor created.
        /// </summary>
        public override void Load(IIFWServicesLocator services)
        {
            base.Load(services);

            InitializeContextualMenuOptions();

            InitializeSortAndFilterModes();
        }

        protected override void HandleSettingsChanged(PanelSettings refOldValue, PanelSettings refNewValue)
        {
            // The old settings are unhooked before the base handler runs, so no width or size
            // change on them can recompute this panel's state afterwards.
            if(refOldValue != null)
            {
                refOldValue.WidthChanged -= OnSettingsWidthChanged;
                refOldValue.ItemsSettings.ItemsSizeChanged -= OnSettingsItemsSizeChanged;
                refOldValue.ItemsSettings.MinItemSizeChanged -= OnSettingsMinItemSizeChanged;
                refOldValue.ItemsSettings.MaxItemSizeChanged -= OnSettingsMaxItemSizeChanged;
            }

            base.HandleSettingsChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                if (refNewValue.ItemsSettings == null)
                {
                    // Settings without item settings get defaults of size 50, minimum 50 and
                    // maximum 85 before anything reads them. With these defaults the size equals
                    // the minimum, so GetState gives List unless the width is 50 or less.
                    refNewValue.ItemsSettings = new PanelItemsSettings {ItemsSize = 50, MaxItemSize = 85, MinItemSize = 50};
                }

                // Computed before the new callbacks are attached, so item size writes made during
                // this computation, such as the forced minimized size, do not re-enter it through
                // this settings object.
                ComputeItemsVsualState();

                // Init callbacks
                refNewValue.WidthChanged += OnSettingsWidthChanged;
                refNewValue.ItemsSettings.ItemsSizeChanged += OnSettingsItemsSizeChanged;
                refNewValue.ItemsSettings.MinItemSizeChanged += OnSettingsMinItemSizeChanged;
                refNewValue.ItemsSettings.MaxItemSizeChanged += OnSettingsMaxItemSizeChanged;

                // Restores the persisted collapsed state of categories that already exist,
                // matching by exact name. Categories created later read the same list in
                // CreateCategoryForItem.
                if (UseCategories && Categories != null)
                {
                    ColletionUtils.ForEach(Categories.Where(
                        cat => refNewValue.ItemsSettings.CollapsedCategories.Contains(cat.Name)), cat => cat.IsExpanded = false);
                }
            }
        }

        protected override void HandleWorkspaceStateChanged(ComposerState refOldValue, ComposerState refNewValue)
        {
            base.HandleWorkspaceStateChanged(refOldValue, refNewValue);

            // Clearing the search during workspace loading goes through the SearchPattern setter,
            // so the queued refilter runs and every item becomes visible to the search again.
            if (refNewValue is WorkspaceLoadingState)
            {
                SearchPattern = null;
            }
        }

        /// <summary>
        /// Callers make sure Categories is non-null before calling. Names are compared with the
        /// invariant culture and ignoring case, so an item in "Tools" joins a category named
        /// "tools". Items with a blank category share the category whose name is blank.
        /// </summary>
        protected IPanelItemsCategoryVM GetCategoryForItem(IPanelItemVM item, bool createIfNotFound)
        {
            IPanelItemsCategoryVM category;

            category = null;

            if (!string.IsNullOrWhiteSpace(item.Category))
                category = Categories.FirstOrDefault(cat => cat.Name.Equals(item.Category, StringComparison.InvariantCultureIgnoreCase));
            else
                category = Categories.FirstOrDefault(cat => string.IsNullOrWhiteSpace(cat.Name));

            if (category == null)
            {
                if(createIfNotFound)
                {
                    category = CreateCategoryForItem(item);
                    // A category built after sorting or filtering was chosen would otherwise start
                    // unsorted and unfiltered. Every active sort mode and every active filter mode
                    // is applied in list order, then the current search pattern.
                    var activeSorts = SortModes.Where(mode => mode.IsActive).ToList();
                    foreach (PanelSortMode activeSort in activeSorts)
                    {
                        category.SortItems(activeSort.PropertyPath, activeSort.Ascending);
                    }
                
                    var activeFilters = FilterModes.Where(mode => mode.IsActive).ToList();
                    foreach (PanelFilterMode activeFilter in activeFilters)
                    {
                        category.ApplyFilterMode(activeFilter);
                    }

                    if(!string.IsNullOrWhiteSpace(SearchPattern))
                    {
                        category.FilterItems(SearchPattern);
                    }
                }
            }

            return category;
        }

        protected virtual IPanelItemsCategoryVM CreateCategoryForItem(IPanelItemVM item)
        {
            // Returns null for a null item or when no category collection exists. Otherwise the
            // category is built and added to Categories.
            if (item == null)
                return null;

            if (Categories == null)
                return null;

            // Null and whitespace-only categories both become the empty name, which
            // GetCategoryForItem matches through its blank-name lookup.
            string categoryName = !string.IsNullOrWhiteSpace(item.Category) ? item.Category : string.Empty;

            IPanelItemsCategoryVM category = CreateCategory(categoryName);
            if(Settings != null)
            {
                // While CollapseAllCategories is set, each new category name is recorded as
                // collapsed, so the category starts collapsed and stays that way after a restore
                // from minimized.
                if (Settings.ItemsSettings.CollapseAllCategories)
                    Settings.ItemsSettings.CollapsedCategories.Add(categoryName);

                // The initial IsExpanded is assigned before IsExpandedChanged is hooked, so
                // setting it from settings is not written back to settings. Without Settings, no
                // expand state is applied and no handler is attached.
                category.IsExpanded = !Settings.ItemsSettings.CollapsedCategories.Contains(categoryName);
                category.IsExpandedChanged += OnCategoryIsExpandedChanged;
            }
            
            // The category joins Categories only after its expand state is set up, so views bound
            // to Categories never show it half configured.
            Categories.Add(category);

            return category;
        }

        /// <summary>
        /// Factory hook so subclasses can supply their own category view model. The name is already
        /// normalised, so blank categories arrive as the empty string.
        /// </summary>
        protected virtual IPanelItemsCategoryVM CreateCategory(string categoryName)
        {
            return new PanelItemsCategoryVM(categoryName);
        }

        protected void ComputeItemsVsualState()
        {
            if (Settings == null)
                return;

            // The previous state is kept only to detect the Minimized transitions below. All other
            // state changes fall straight through to the size-state update.
            PanelItemVisualState oldVisualState = m_refCurrentItemsVisualState;

            m_refCurrentItemsVisualState = GetState();

            if (Settings.ItemsSettings != null)
            {
                // Leaving the minimized state restores what the user had before. The collapsed
                // categories recorded in settings are collapsed again, and the item size goes back
                // to its last value. When the size changes, the early return skips the
                // size-state update here.
                // ExecuteGoToLastItemSize changes ItemsSize, and through
                // OnSettingsItemsSizeChanged that re-enters this method.
                if(oldVisualState == PanelItemVisualState.Minimized && m_refCurrentItemsVisualState != PanelItemVisualState.Minimized)
                {
                    // The guard stops the collapses below from being written back through
                    // OnCategoryIsExpandedChanged, since they reapply the list they read from.
                    m_bIgnoreCategoriesExpandedChanged = true;
                    if (UseCategories && Categories != null)
                    {
                            ColletionUtils.ForEach(Categories.Where(
                        cat => Settings.ItemsSettings.CollapsedCategories.Contains(cat.Name)), cat => cat.IsExpanded = false);
                    }
                    m_bIgnoreCategoriesExpandedChanged = false;

                    var previousItemsSize = Settings.ItemsSettings.ItemsSize;
                    // Example, when the size callback is attached: LastItemsSize is 70 and the
                    // minimized size is 46. The size becomes 70, and OnSettingsItemsSizeChanged
                    // re-enters this method, which sets SizeState and the items' state. This outer
                    // call then returns.
                    ExecuteGoToLastItemSize(null);
                    if (Settings.ItemsSettings.ItemsSize != previousItemsSize)
                        return;
                }
                else if(oldVisualState != PanelItemVisualState.Minimized && m_refCurrentItemsVisualState == PanelItemVisualState.Minimized)
                {
                    // Entering Minimized expands every category with the guard raised, so the
                    // user's collapsed list in settings stays intact for the restore branch above.
                    m_bIgnoreCategoriesExpandedChanged = true;
                    ExecuteExpandCategories(null);
                    m_bIgnoreCategoriesExpandedChanged = false;

                    // Force items size to 46
                    Settings.ItemsSettings.ItemsSize = 46;
                }

                // The checks run in order, so any size of 46 or less gives Normal before the
                // minimum test is reached. With the default settings (minimum 50, maximum 85), a
                // size of 50 gives Minimum, 85 or more gives Maximum, and 60 gives Normal.
                if (Settings.ItemsSettings.ItemsSize <= 46)
                    SizeState = PanelItemsSizeState.Normal;
                else if (Settings.ItemsSettings.ItemsSize <= Settings.ItemsSettings.MinItemSize)
                    SizeState = PanelItemsSizeState.Minimum;
                else if (Settings.ItemsSettings.ItemsSize >= Settings.ItemsSettings.MaxItemSize)
                    SizeState = PanelItemsSizeState.Maximum;
                else 
                    SizeState = PanelItemsSizeState.Normal;
            }

            if (Items == null)
                return;

            // The loop runs over a copy, so it is not affected if Items changes while item visual
            // states are being set.
            var items = Items.ToList();
            foreach (var item in items)
            {
                item.VisualState = m_refCurrentItemsVisualState;
            }
        }

        /// <summary>
        /// Reads Settings and ItemsSettings without null checks, so callers must have both. Width
        /// is tested first, so a narrow panel is Minimized whatever the item size. Otherwise the
        /// size is compared with the minimum and then the maximum through IFWMathHelper.Equal with
        /// a margin argument of 0.1, and any other size is Normal.
        /// </summary>
        public virtual PanelItemVisualState GetState()
        {
            PanelItemVisualState ret = PanelItemVisualState.Normal;
            if (Settings.Width <= MinimizeWidthThreshold)
            {
                ret = PanelItemVisualState.Minimized;
            }
            else if (IFWMathHelper.Equal(Settings.ItemsSettings.ItemsSize, Settings.ItemsSettings.MinItemSize, 0.1))
            {
                ret = PanelItemVisualState.List;
            }
            else if (IFWMathHelper.Equal(Settings.ItemsSettings.ItemsSize, Settings.ItemsSettings.MaxItemSize, 0.1))
            {
                ret = PanelItemVisualState.FullDetails;
            }

            return ret;
        }

        protected virtual void InitializeContextualMenuOptions()
        {
            if (UseCategories)
            {
                // The two menu entries exist only when categories are used. They reuse the
                // commands built in the constructor, so executing them runs
                // ExecuteExpandCategories and ExecuteCollapseCategories.
                OptionsMenuItems.Add(new PanelOptionsMenuItem { Header = "Expand all", Command = ExpandCategoriesCommand });
                OptionsMenuItems.Add(new PanelOptionsMenuItem { Header = "Collapse all", Command = CollapseCategoriesCommand });
            }
        }

        /// <summary>
        /// Empty hook called from Load. Subclasses add their PanelSortMode and PanelFilterMode
        /// entries here, and the constructor's collections hook each one as it is added.
        /// </summary>
        protected virtual void InitializeSortAndFilterModes() { }

        public override void Dispose()
        {
            // Items is cleared first: that disposes the item collection, sets Categories to null
            // and unhooks item events while the mode collections still exist. Clearing the mode
            // collections then unhooks their add and remove events.
            Items = null;
            FilterModes = null;
            SortModes = null;
            OptionsMenuItems = null;

            base.Dispose();
        }

        private bool InternalFilterItemsView(object item)
        {
            // Objects that are not panel items always pass the filter.
            IPanelItemVM panelItem = item as IPanelItemVM;
            if (panelItem == null)
                return true;

            // Every active filter mode must accept the item. The first mode that rejects it hides
            // it, and the search pattern is not consulted.
            var activeMethods = FilterModes.Where(mode => mode.IsActive).ToList();

            foreach (var filterMethod in activeMethods)
            {
                if (!filterMethod.FilterMethod(panelItem))
                    return false;
            }

            if (string.IsNullOrWhiteSpace(SearchPattern))
                return true;

            // The pattern is split on single spaces and each token trimmed, so "red car" becomes
            // the two tokens "red" and "car". How the tokens are matched is decided by the item's
            // own Match method.
            var tokens = SearchPattern.Split(' ');

            List<string> searchTexts = (from tok in tokens select tok.Trim()).ToList();


            return panelItem.Match(searchTexts);
        }

        /// <summary>
        /// Runs the same work as the queued search update, but at once and with the current
        /// SearchPattern. It filters each category and then refreshes the flat view.
        /// </summary>
        protected void RefreshFilteredView()
        {
            if (Categories != null)
            {
                foreach (IPanelItemsCategoryVM category in Categories)
                {
                    category.FilterItems(SearchPattern);
                }
            }

            if (m_refItemsCollectionView != null)
                m_refItemsCollectionView.Refresh();
        }

        public virtual void ClearSelection()
        {
            // The set is copied first because setting IsSelected to false raises
            // OnItemIsSelectedChanged, which removes the item from SelectedItems while the loop
            // would still be walking it.
            List<ISelectablePanelItemVM> itemsToRemove = SelectedItems.ToList();

            foreach (ISelectablePanelItemVM item in itemsToRemove)
            {
                item.IsSelected = false;
            }
        }
        
        /// <summary>
        /// Builds the items to add and remove for the chosen mode, then hands them to
        /// UpdateSelection. Any exception, including the one thrown for an unknown mode, is caught,
        /// logged at Medium priority and not rethrown.
        /// </summary>
        public virtual void Select(ISelectablePanelItemVM selectableContent, PanelItemSelectionMode mode)
        {
            try
            {
                List<ISelectablePanelItemVM> addedItems = new List<ISelectablePanelItemVM>();
                List<ISelectablePanelItemVM> removedItems = new List<ISelectablePanelItemVM>();
                bool unseletectOtherItems = false;

                switch (mode)
                {
                    // Single selection selects only this item, and it becomes the new range
                    // anchor.
                    case PanelItemSelectionMode.Single:
                        // Select this item only and unseletect all others

                        // Mise à jour des sélections
                        addedItems.Add(selectableContent);
                        unseletectOtherItems = true;

                        m_refSelectionRangeStartItem = selectableContent;
                        break;
                    // Clicking an item that is already selected deselects it only while another
                    // item stays selected. Deselecting would otherwise empty the selection, so the
                    // sole selected item stays selected. A newly toggled item is added and becomes
                    // the anchor.
                    case PanelItemSelectionMode.Toggle:
                        if (selectableContent.IsSelected)
                        {
                            // if at least two items selected, then unselect
                            if (SelectedItems.Count > 1)
                            {
                                removedItems.Add(selectableContent);
                            }
                            else
                            {
                                // donothing, force the user to select another item to deselect this one
                            }
                        }
                        else
                        {
                            addedItems.Add(selectableContent);
                            m_refSelectionRangeStartItem = selectableContent;
                        }
                        break;
                    // Range selection replaces the whole selection with the items between the
                    // anchor and the clicked item. The anchor is not moved, so repeated range
                    // clicks all extend from the same start. With no anchor, only the clicked item
                    // is selected and it becomes the anchor.
                    case PanelItemSelectionMode.Range:
                        unseletectOtherItems = true;

                        if (m_refSelectionRangeStartItem != null)
                        {
                            List<ISelectablePanelItemVM> rangeItems = GetRangeItems(m_refSelectionRangeStartItem, selectableContent);
                            addedItems.AddRange(rangeItems);
                        }
                        else
                        {
                            addedItems.Add(selectableContent);
                        }
                        if (m_refSelectionRangeStartItem == null)
                        {
                            m_refSelectionRangeStartItem = selectableContent;
                        }
                        break;
                    // Adds the range to the existing selection without clearing other items.
                    // Clicking an item that is already selected adds nothing, and only sets the
                    // anchor if none exists.
                    case PanelItemSelectionMode.ToggleRange:
                        if (!selectableContent.IsSelected)
                        {
                            if (m_refSelectionRangeStartItem != null)
                            {
                                List<ISelectablePanelItemVM> rangeItems = GetRangeItems(m_refSelectionRangeStartItem, selectableContent);
                                addedItems.AddRange(rangeItems);
                            }
                            else
                            {
                                addedItems.Add(selectableContent);
                            }
                        }
                        else
                        {
                            // donothing
                        }
                        if (m_refSelectionRangeStartItem == null)
                        {
                            m_refSelectionRangeStartItem = selectableContent;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("mode", mode, null);
                }

                UpdateSelection(addedItems, removedItems, unseletectOtherItems);
            }
            catch (Exception)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to select item in " + GetType() + ".", IFWLogPriority.Medium);
            }
        }

        private List<ISelectablePanelItemVM> GetRangeItems(ISelectablePanelItemVM from, ISelectablePanelItemVM to)
        {
            List<ISelectablePanelItemVM> ret = new List<ISelectablePanelItemVM>();

            // Walks the views rather than the raw collections, so the range follows the order and
            // filtering the user sees. Walking moves each view's current position, which ends past
            // the last element visited.
            if (UseCategories)
            {
                // Tricks since not possible to access directly in collection (category+item)
                m_refCategoriesCollectionView.MoveCurrentToFirst();

                bool break1 = false;
                bool break2 = false;
                // break2 tells each category whether the range has already started, and the out
                // argument reports when it has closed inside that category. After some category
                // has returned items, the first category that returns none also ends the walk.
                while (!break1 && !m_refCategoriesCollectionView.IsCurrentAfterLast)
                {
                    IPanelItemsCategoryVM category = m_refCategoriesCollectionView.CurrentItem as IPanelItemsCategoryVM;
                    if (category != null)
                    {
                        List<ISelectablePanelItemVM> result = category.GetRangeSelection(from, to, break2, out break1);

                        if (result.Count > 0)
                            break2 = true;
                        else
                        {
                            if (break2)
                                break1 = true;
                        }
                        ret.AddRange(result);
                    }

                    m_refCategoriesCollectionView.MoveCurrentToNext();
                }
            }
            else
            {
                // Tricks since not possible to access directly in collection
                m_refItemsCollectionView.MoveCurrentToFirst();

                bool break1 = false;
                bool break2 = false;
                // If only one endpoint is in the view, for example because the other is filtered
                // out, the range opens on it and never closes. Every later item in the view is
                // then returned.
                while (!break1 && !m_refItemsCollectionView.IsCurrentAfterLast)
                {
                    ISelectablePanelItemVM item = m_refItemsCollectionView.CurrentItem as ISelectablePanelItemVM;
                    if (item != null)
                    {
                        // The first endpoint met opens the range and the second closes it. Both
                        // are added, because the add check runs after the flags are updated. If
                        // from and to are the same item, the range closes on it and only that
                        // item is added.
                        if (item == from || item == to)
                        {
                            if (break2)
                                break1 = true;
                            else
                                break2 = true;
                            if (from == to)
                                break1 = true;
                        }

                        if (break2)
                        {
                            ret.Add(item);
                        }
                    }

                    m_refItemsCollectionView.MoveCurrentToNext();
                }
            }

            return ret;
        }

        protected virtual void UpdateSelection(List<ISelectablePanelItemVM> addedItems, List<ISelectablePanelItemVM> removedItems, bool unseletectOther)
        {
            if (unseletectOther)
            {
                // Existing selections are copied before deselection because each IsSelected change
                // edits SelectedItems through OnItemIsSelectedChanged.
                IFWObservableSet<ISelectablePanelItemVM> tmpList = new IFWObservableSet<ISelectablePanelItemVM>();
                foreach (ISelectablePanelItemVM item in SelectedItems)
                {
                    tmpList.Add(item);
                }

                // Items that are also being added are excluded, so they are not switched off and
                // back on. For example, with A and B selected and a Single click on B, only A is
                // deselected.
                List<ISelectablePanelItemVM> lst = tmpList.Except(addedItems).ToList();

                ColletionUtils.ForEach(lst, item => item.IsSelected = false);
            }

            // Removals run after additions, so an item that appears in both lists ends deselected.
            addedItems.ForEach(item => item.IsSelected = true);
            removedItems.ForEach(item => item.IsSelected = false);
        }

        #region Events Handlers

        /// <summary>
        /// When category IsExpanded property changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnCategoryIsExpandedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Changes made by code under the guard are skipped, so only the user's expand and
            // collapse actions reach settings.
            if (m_bIgnoreCategoriesExpandedChanged)
                return;

            if (Settings == null)
                return;

            IPanelItemsCategoryVM category = sender as IPanelItemsCategoryVM;

            if (category == null)
                return;
            
            // Expanding any category turns off CollapseAllCategories, so categories created later
            // no longer start collapsed, and removes that category's name from the persisted list.
            if(args.NewValue == true)
            {
                // Update settings settings
                Settings.ItemsSettings.CollapseAllCategories = false;
                Settings.ItemsSettings.CollapsedCategories.Remove(category.Name);
            }
            else
            {
                // The name is added only if it is absent, so collapsing the same category again
                // never adds it to the list twice.
                if (!Settings.ItemsSettings.CollapsedCategories.Contains(category.Name))
                    Settings.ItemsSettings.CollapsedCategories.Add(category.Name);
            }
        }

        protected void OnSettingsWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Width, item size, minimum size and maximum size are all inputs to GetState, so each
            // of their change events recomputes the state from scratch.
            ComputeItemsVsualState();
        }

        protected void OnSettingsItemsSizeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            ComputeItemsVsualState();
        }

        protected void OnSettingsMaxItemSizeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            ComputeItemsVsualState();
        }

        protected void OnSettingsMinItemSizeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            ComputeItemsVsualState();
        }

        protected void OnSortModeAdded(object sender, IFWGenericEventArgs<object> args)
        {
            PanelSortMode mode = args.Param as PanelSortMode;
            // Each sort mode added to SortModes gets its IsActive events routed here. Removal in
            // OnSortModeRemoved detaches the same handler.
            mode.IsActiveChanged += OnSortModeIsActiveChanged;
        }

        protected void OnSortModeRemoved(object sender, IFWGenericEventArgs<object> args)
        {
            PanelSortMode mode = args.Param as PanelSortMode;
            mode.IsActiveChanged -= OnSortModeIsActiveChanged;
        }

        protected virtual void OnSortModeIsActiveChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (m_bIgnoreSortModeChanges)
                return;

            PanelSortMode mode = sender as PanelSortMode;

            // With categories, the categories view is re-sorted only when the mode applies to
            // categories and has a path, and each category sorts its own items. Without
            // categories, the flat view's sort is replaced, and a blank path leaves it unsorted.
            if (args.NewValue)
            {
                if (Categories != null)
                {
                    if(m_refCategoriesCollectionView != null)
                    {
                        m_refCategoriesCollectionView.SortDescriptions.Clear();

                        if(mode.ApplyToCategories && !string.IsNullOrWhiteSpace(mode.PropertyPath))
                        {
                            m_refCategoriesCollectionView.SortDescriptions.Add(new SortDescription(mode.PropertyPath, mode.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending));
                        }
                    }


                    foreach (IPanelItemsCategoryVM category in Categories)
                    {   
                        category.SortItems(mode.PropertyPath, mode.Ascending);
                    }
                }
                else
                {
                    if (m_refItemsCollectionView != null)
                    {
                        m_refItemsCollectionView.SortDescriptions.Clear();
                        if (!string.IsNullOrWhiteSpace(mode.PropertyPath))
                            m_refItemsCollectionView.SortDescriptions.Add(new SortDescription(mode.PropertyPath, mode.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending));
                    }
                }

                // Disable active state for all second time
                m_bIgnoreSortModeChanges = true;
                // Every other mode is switched off under the guard, so their deactivation events
                // return early. At most one sort mode stays active afterwards.
                foreach (PanelSortMode m in SortModes)
                {
                    if (m != mode)
                        m.IsActive = false;
                }
                m_bIgnoreSortModeChanges = false;
            }
            else
            {
                // We need in any way to keep at least of sort mode active
                if (SortModes.All(m => m.IsActive == false))
                {
                    // When the user turns off the last active mode it is switched back on under
                    // the guard. The handler then calls itself with an activation, which re-sorts
                    // the views and categories in the reversed direction.
                    m_bIgnoreSortModeChanges = true;
                    mode.IsActive = true;

                    if (!string.IsNullOrWhiteSpace(mode.PropertyPath))
                    {
                        // Re-enabling the mode the user just switched off reverses its direction.
                        // For example, an ascending mode clicked again becomes descending.
                        mode.Ascending = !mode.Ascending;
                    }

                    m_bIgnoreSortModeChanges = false;

                    // The views and categories are re-sorted as for an activation.
                    OnSortModeIsActiveChanged(mode, new IFWPropertyChangedEventArgs<bool>(false, true));
                }

            }
        }

        protected void OnFilterModeAdded(object sender, IFWGenericEventArgs<object> args)
        {
            PanelFilterMode mode = args.Param as PanelFilterMode;
            // Each filter mode added to FilterModes gets its IsActive events routed here. Removal
            // in OnFilterModeRemoved detaches the same handler.
            mode.IsActiveChanged += OnFilterModeIsActiveChanged;
        }

        protected void OnFilterModeRemoved(object sender, IFWGenericEventArgs<object> args)
        {
            PanelFilterMode mode = args.Param as PanelFilterMode;
            mode.IsActiveChanged -= OnFilterModeIsActiveChanged;
        }

        protected virtual void OnFilterModeIsActiveChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (m_bIgnoreFilterModeChanges)
                return;

            PanelFilterMode mode = sender as PanelFilterMode;

            if (args.NewValue)
            {
                if (Categories != null)
                {
                    // The activated mode is applied to every category before the other modes are
                    // switched off.
                    foreach (IPanelItemsCategoryVM category in Categories)
                    {
                        if (args.NewValue)
                            category.ApplyFilterMode(mode);
                        else
                            category.RemoveFilterMode(mode);
                    }
                }

                // Disable active state for all second time
                foreach (PanelFilterMode m in FilterModes)
                {
                    // No guard is raised here. Each mode switched off re-enters this handler, and
                    // because the new mode is still active, that mode is removed from every
                    // category in the else branch below.
                    if (m != mode)
                        m.IsActive = false;
                }

                // The flat view is refreshed after the other modes are switched off, so
                // InternalFilterItemsView sees only the new active mode.
                if (m_refItemsCollectionView != null)
                    m_refItemsCollectionView.Refresh();
            }
            else
            {
                // We need in any way to keep at least of sort mode active
                if (FilterModes.All(m => m.IsActive == false))
                {
                    // Turning off the last active filter mode is undone under the guard, so one
                    // filter mode always stays active and the categories keep it applied.
                    m_bIgnoreFilterModeChanges = true;
                    mode.IsActive = true;
                    m_bIgnoreFilterModeChanges = false;
                }
                else if (Categories != null)
                {
                    foreach (IPanelItemsCategoryVM category in Categories)
                        category.RemoveFilterMode(mode);
                }
            }
        }

        protected virtual void OnItemIsSelectedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            ISelectablePanelItemVM element = sender as ISelectablePanelItemVM;

            // Every selection change made anywhere ends here, so SelectedItems always follows the
            // items' own IsSelected values.
            if (args.NewValue)
                SelectedItems.Add(element);
            else
                SelectedItems.Remove(element);
        }
      
        #endregion Events Handlers

        #endregion // Methods
       
        #region Commands handlers

        private void ExecuteCollapseCategories(object o)
        {
            if (UseCategories && Categories != null)
            {
                foreach (IPanelItemsCategoryVM category in Categories)
                {
                    // Each change goes through OnCategoryIsExpandedChanged unless the guard is
                    // raised, so collapsing all from the menu records every category name in
                    // CollapsedCategories.
                    category.IsExpanded = false;
                }
            }
        }

        private void ExecuteExpandCategories(object o)
        {
            if (UseCategories && Categories != null)
            {
                foreach (IPanelItemsCategoryVM category in Categories)
                {
                    // Expanding all from the menu clears CollapseAllCategories and removes each
                    // name from the persisted list through OnCategoryIsExpandedChanged. When
                    // ComputeItemsVsualState calls this under the guard, settings are left as they
                    // were.
                    category.IsExpanded = true;
                }
            }
        }

        private void ExecuteMinimizeItems(object o)
        {
            if(Settings != null && Settings.ItemsSettings != null)
            {
                // Setting the size to the minimum raises ItemsSizeChanged, which recomputes the
                // state. GetState then gives List unless the panel is narrow enough to be
                // Minimized.
                Settings.ItemsSettings.ItemsSize = Settings.ItemsSettings.MinItemSize;
            }
        }

        private void ExecuteMaximizeItems(object o)
        {
            if (Settings != null && Settings.ItemsSettings != null)
            {
                // Setting the size to the maximum recomputes the state through ItemsSizeChanged,
                // and GetState then gives FullDetails unless the panel is Minimized.
                Settings.ItemsSettings.ItemsSize = Settings.ItemsSettings.MaxItemSize;
            }
        }

        private void ExecuteGoToLastItemSize(object o)
        {
            if (Settings != null && Settings.ItemsSettings != null)
            {
                // A non-zero LastItemsSize is restored directly.
                if (Settings.ItemsSettings.LastItemsSize != 0)
                    Settings.ItemsSettings.ItemsSize = Settings.ItemsSettings.LastItemsSize;
                else
                {
                    // With no last size recorded, a size sitting exactly on an end is moved one
                    // step inward. With minimum 50 and maximum 85, 85 becomes 84 and 50 becomes
                    // 51, leaving the values GetState maps to FullDetails and List. Sizes between
                    // the ends are left as they are.
                    if (Settings.ItemsSettings.ItemsSize == Settings.ItemsSettings.MaxItemSize)
                        Settings.ItemsSettings.ItemsSize = Settings.ItemsSettings.MaxItemSize - 1;
                    else if (Settings.ItemsSettings.ItemsSize == Settings.ItemsSettings.MinItemSize)
                        Settings.ItemsSettings.ItemsSize = Settings.ItemsSettings.MinItemSize + 1;
                }
            }
        }
        #endregion // Commands handlers
    }
}
