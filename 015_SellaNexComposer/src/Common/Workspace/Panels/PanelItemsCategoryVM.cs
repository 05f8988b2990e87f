using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using System.Windows.Data;

namespace SellaNex.Composer.Common.Workspace.Panels
{
    /// <summary>
    /// Class which represents the view model of a category of panel items.
    /// </summary>
    public class PanelItemsCategoryVM : IFWViewModel, IPanelItemsCategoryVM
    {
        #region Variables

        #region Name
        
        /// <summary>
        /// The 'Name' property value holder.
        /// </summary>
        protected string m_refName;

        #endregion

        #region IsExpanded

        /// <summary>
        /// The 'IsExpanded' property value holder.
        /// </summary>
        protected bool m_refIsExpanded = true;

        #endregion

        #region Items

        /// <summary>
        /// The 'Items' property value holder.
        /// </summary>
        protected IFWObservableCollection<IPanelItemVM> m_refItems;

        #endregion
        
        /// <summary>
        /// The 'CollectionView' property value holder.
        /// </summary>
        protected ICollectionView m_refCollectionView;

        #region FilterModes

        /// <summary>
        /// The 'FilterModes' property value holder.
        /// </summary>
        protected List<PanelFilterMode> m_lstFilterModes = new List<PanelFilterMode>();

        #endregion

        /// <summary>
        /// The 'FilterPattern' property value holder.
        /// </summary>
        protected string m_strFilterPattern;

        #endregion

        #region Properties and events

        //------------------------------------------------------------
        #region Name

        /// <summary>
        /// Gets the name of the category of panel items.
        /// </summary>
        public string Name
        {
            get { return m_refName; }
            protected set
            {
                // Setting the same name again is rejected here, so no handler, notification or
                // event runs for a no-op assignment.
                string refOldName = m_refName;
                if (!ValidateNameChange(refOldName, value))
                {
                    return;
                }

                m_refName = value;
                // The override hook runs before listeners are told, so derived state is already
                // updated when bindings and NameChanged subscribers read it.
                HandleNameChanged(refOldName, m_refName);
                NotifyPropertyChanged("Name");
                RaiseNameChanged(refOldName, m_refName);
            }
        }

        /// <summary>
        /// Occurs when the value of the 'Name' property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> NameChanged;
        /// <summary>
        /// Raise the 'NameChanged' event.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refNewValue">The new property value after modification.</param>
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (this.NameChanged != null)
            {
                this.NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the 'Name' property changes.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refRequestedValue">The new requested property value.</param>
        /// <returns>true if the new value is valid. otherwise, false.</returns>
        protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handling routine for validated changes on the 'Name' property.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refNewValue">The new property value after modification.</param>
        protected virtual void HandleNameChanged(string refOldValue, string refNewValue) { }

        #endregion

        //------------------------------------------------------------
        #region IsExpanded

        /// <summary>
        /// Gets or sets a value indicating if the category is expanded to show its panel items.
        /// </summary>
        public bool IsExpanded
        {
            get { return m_refIsExpanded; }
            set
            {
                bool refOldValue = m_refIsExpanded;
                // Only a real change passes the default check; setting the current value raises
                // neither PropertyChanged nor IsExpandedChanged.
                if (!ValidateIsExpandedChange(refOldValue, value))
                {
                    return;
                }

                m_refIsExpanded = value;
                HandleIsExpandedChanged(refOldValue, m_refIsExpanded);
                NotifyPropertyChanged("IsExpanded");
                RaiseIsExpandedChanged(refOldValue, m_refIsExpanded);
            }
        }

        /// <summary>
        /// Occurs when the value of the 'IsExpanded' property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsExpandedChanged;
        /// <summary>
        /// Raise the 'IsExpandedChanged' event.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refNewValue">The new property value after modification.</param>
        protected void RaiseIsExpandedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsExpandedChanged != null)
            {
                this.IsExpandedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the 'IsExpanded' property changes.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refRequestedValue">The new requested property value.</param>
        /// <returns>true if the new value is valid. otherwise, false.</returns>
        protected virtual bool ValidateIsExpandedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handling routine for validated changes on the 'IsExpanded' property.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refNewValue">The new property value after modification.</param>
        protected virtual void HandleIsExpandedChanged(bool refOldValue, bool refNewValue) { }

        #endregion

        //------------------------------------------------------------
        #region Items

        /// <summary>
        /// Gets the collection which contains the panel items.
        /// </summary>
        public IFWObservableCollection<IPanelItemVM> Items
        {
            get { return m_refItems; }
            protected set
            {
                // Replacing the collection with the same instance is rejected by the default
                // check, so the collection view is not rebuilt.
                IFWObservableCollection<IPanelItemVM> refOldValue = m_refItems;
                if (!ValidateItemsChange(refOldValue, value))
                {
                    return;
                }

                m_refItems = value;
                // The handler must run before notification so that m_refCollectionView already
                // matches the new collection when bindings refresh.
                HandleItemsChanged(refOldValue, m_refItems);
                NotifyPropertyChanged("Items");
                RaiseItemsChanged(refOldValue, m_refItems);
            }
        }

        /// <summary>
        /// Occurs when the value of the 'Items' property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IPanelItemVM>> ItemsChanged;
        /// <summary>
        /// Raise the 'ItemsChanged' event.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refNewValue">The new property value after modification.</param>
        protected void RaiseItemsChanged(IFWObservableCollection<IPanelItemVM> refOldValue, IFWObservableCollection<IPanelItemVM> refNewValue)
        {
            if (this.ItemsChanged != null)
            {
                this.ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IPanelItemVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the 'Items' property changes.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refRequestedValue">The new requested property value.</param>
        /// <returns>true if the new value is valid. otherwise, false.</returns>
        protected virtual bool ValidateItemsChange(IFWObservableCollection<IPanelItemVM> refOldValue, IFWObservableCollection<IPanelItemVM> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handling routine for validated changes on the 'Items' property.
        /// </summary>
        /// <param name="refOldValue">The old property value before modification.</param>
        /// <param name="refNewValue">The new property value after modification.</param>
        protected virtual void HandleItemsChanged(IFWObservableCollection<IPanelItemVM> refOldValue, IFWObservableCollection<IPanelItemVM> refNewValue)
        {
            if (refOldValue != null)
            {
                // The old view is dropped, but its Filter delegate stays attached to that
                // collection's default view.
                m_refCollectionView = null;
            }

            if (refNewValue != null)
            {
                // Define collection view to sort and filter items
                m_refCollectionView = CollectionViewSource.GetDefaultView(refNewValue);
                // GetDefaultView returns the view shared with any control bound to the same
                // collection, so this filter and the sorting below affect what those controls
                // show.
                m_refCollectionView.Filter = InternalFilterItem;
            }
        }

        #endregion        
        
        #endregion

        #region Constructor
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SellaNex.Composer.Common.Workspace.Panels.PanelItemsCategoryVM"/> class.
        /// </summary>
        /// <param name="name">The name of the category.</param>
        public PanelItemsCategoryVM(string name)
        {
            // The default validation compares against null, so a null name leaves the Name event
            // and notification unraised.
            Name = name;
            // Assigning through the property runs HandleItemsChanged, which is what creates the
            // collection view; sort, filter and range calls depend on it.
            Items = new IFWObservableCollection<IPanelItemVM>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sort the items of this category.
        /// </summary>
        /// <param name="propertyName">The name of the property by which the collection is sorted</param>
        /// <param name="ascending">true to sort by ascending order, false for descending order.</param>
        public void SortItems(string propertyName, bool ascending = true)
        {
            // Without a view there is nothing to sort, and the call is silently ignored.
            if (m_refCollectionView == null)
                return;

            // Sorting is single-key: any earlier sort is always cleared, and a blank property name
            // just leaves the items in source order.
            m_refCollectionView.SortDescriptions.Clear();
            if (!String.IsNullOrWhiteSpace(propertyName))
            {
                m_refCollectionView.SortDescriptions.Add(new SortDescription(propertyName, ascending ? ListSortDirection.Ascending : ListSortDirection.Descending));
            }
        }

        /// <summary>
        /// Filter items with the given pattern.
        /// A pattern can be composed by several words separated by space.
        /// Each words still shown must contain the corresponding element of the pattern in their properties values.
        /// </summary>
        /// <param name="pattern">The pattern used to filter items of this category.</param>
        public void FilterItems(string pattern)
        {
            // The pattern is stored even without a view and is read by InternalFilterItem on every
            // later refresh.
            m_strFilterPattern = pattern;
            if (m_refCollectionView != null)
            {
                m_refCollectionView.Refresh();
            }
        }

        /// <summary>
        /// Apply filter mode to the items of this category.
        /// </summary>
        /// <param name="filter">Filter to apply.</param>
        public void ApplyFilterMode(PanelFilterMode filter)
        {
            // Only one filter mode is active at a time: applying a new one replaces the previous
            // one, and reapplying the current one does nothing, with no refresh.
            if (!m_lstFilterModes.Contains(filter))
            {
                m_lstFilterModes.Clear();
                m_lstFilterModes.Add(filter);

                if (m_refCollectionView != null)
                {
                    m_refCollectionView.Refresh();
                }
            }
        }

        /// <summary>
        /// Remove filter mode from the items of this category.
        /// </summary>
        /// <param name="filter">Filter to remove.</param>
        public void RemoveFilterMode(PanelFilterMode filter)
        {
            // Removing a mode that is not active is a no-op and triggers no refresh.
            if (m_lstFilterModes.Contains(filter))
            {
                m_lstFilterModes.Remove(filter);

                if (m_refCollectionView != null)
                {
                    m_refCollectionView.Refresh();
                }
            }
        }

        /// <summary>
        /// Retrieves the selectable items between 2 given items (only in the available items in the current category).
        /// </summary>
        /// <param name="from">Item to start the range.</param>
        /// <param name="to">Item to end the range.</param>
        /// <param name="selectionStarted">Indicates if the "from" selectable condition is already achieved.</param>
        /// <param name="stop">Indicates the selection is finish because the end of "to" was found or because selection start is already found.</param>
        /// <returns>The list of item selectable (Starting by the first selectable item of the range).</returns>
        public List<ISelectablePanelItemVM> GetRangeSelection(ISelectablePanelItemVM from, ISelectablePanelItemVM to, bool selectionStarted, out bool stop)
        {
            List<ISelectablePanelItemVM> refRange = new List<ISelectablePanelItemVM>();         

            // The walk moves the view's current item, which also moves the current position seen
            // by any control synchronised with this shared view.
            m_refCollectionView.MoveCurrentToFirst();
            stop = false;
            // A range may span several categories; passing true continues a selection begun in an
            // earlier category, so the first endpoint found here closes it.
            bool refStarted = selectionStarted;

            while (!stop && !m_refCollectionView.IsCurrentAfterLast)
            {
                ISelectablePanelItemVM refItem = m_refCollectionView.CurrentItem as ISelectablePanelItemVM;

                if (refItem != null)
                {
                    // Either endpoint may come first in view order, so the first one met opens the
                    // range and the second closes it. If from and to are the same item, it both
                    // opens and closes the range.
                    if (refItem == from || refItem == to)
                    {
                        if (refStarted)
                        {
                            stop = true;                          
                        }
                        else
                        {
                            refStarted = true;
                            stop = from == to;
                        }
                    }

                    // Endpoints are included: the opening item is added after refStarted is set,
                    // and the closing item is added after stop is set. Example: view order A,B,C,D
                    // with from=C, to=A gives A,B,C.
                    if (refStarted)
                    {
                        refRange.Add(refItem);
                    }
                }

                // Only items that pass the filter are visited, so hidden items are never part of
                // the range.
                m_refCollectionView.MoveCurrentToNext();
            }

            return refRange;
        }


        /// <summary>
        /// Filter method applied on the items of the categories.
        /// </summary>
        /// <param name="item">Item to be filtered.</param>
        /// <returns>True to show the item</returns>
        protected virtual bool InternalFilterItem(object item)
        {
            IPanelItemVM refItem = item as IPanelItemVM;
            if (refItem == null)
            {
                // Objects that are not panel items are always shown.
                return true;
            }

            // items MUST respect 'FilterMode'
            foreach (PanelFilterMode refFilter in m_lstFilterModes)
            {
                // A filter mode rejects the item whenever its delegate returns false; a mode with
                // no FilterMethod would throw here.
                if (!refFilter.FilterMethod(refItem))
                {
                    return false;
                }
            }

            // Filter pattern
            if (string.IsNullOrWhiteSpace(m_strFilterPattern))
            {
                return true;
            }

            // Consecutive spaces produce empty words, which are passed to Match unchanged.
            // Example: "a  b" gives "a", "", "b".
            string[] refFilteredParts = m_strFilterPattern.Split(' ');
            List<string> refFilteredPartsList = refFilteredParts.Select(s => s.Trim()).ToList();

            return refItem.Match(refFilteredPartsList);
        }

        #endregion
    }
}
