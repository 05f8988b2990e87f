/*
 * Helpers that reach an ItemsControl's items and its panel. GetItems returns the raw bound
 * collection when ItemsSource is set, or the Items collection otherwise; the two Is* checks test
 * that result for change notification and writability. FindItemsPanel walks the visual tree
 * depth-first for the panel placed directly under an ItemsPresenter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SellaNex.Extensions
{
    /// <summary>
    /// Provides extensions to ItemsControl class
    /// </summary>
    public static class IFWItemsControlExtensions
    {
        #region methods
        public static IEnumerable GetItems(this ItemsControl itemsControl)
        {
            if (itemsControl.ItemsSource != null)
            {
                // The default view's SourceCollection is the underlying collection, without any
                // sorting or filtering the view applies.
                ICollectionView refView = CollectionViewSource.GetDefaultView(itemsControl.ItemsSource);
                if (refView != null && refView.SourceCollection != null)
                {
                    return refView.SourceCollection;
                }
                return itemsControl.ItemsSource;
            }
            return itemsControl.Items;
        }

        public static bool IsItemsINotifyCollectionChanged(this ItemsControl itemsControl)
        {
            INotifyCollectionChanged refCollection = itemsControl.GetItems() as INotifyCollectionChanged;
            return refCollection != null;
        }

        public static bool IsItemsReadOnly(this ItemsControl itemsControl)
        {
            IList lstCollection = itemsControl.GetItems() as IList;
            // Anything that is not an IList counts as read-only, such as a plain LINQ query
            // result, and so does a fixed-size list such as an array.
            return lstCollection == null || lstCollection.IsReadOnly || lstCollection.IsFixedSize;
        }

        public static T FindItemsPanel<T>(this ItemsControl itemsControl, Visual visual)
        {
            int nChildrenCount = VisualTreeHelper.GetChildrenCount(visual);
            for (int i = 0; i < nChildrenCount; i++)
            {
                Visual refChild = VisualTreeHelper.GetChild(visual, i) as Visual;
                if (refChild != null)
                {
                    // A match needs both type T and an ItemsPresenter parent, so a T elsewhere in
                    // the template is passed over and searched into instead.
                    if (refChild is T && VisualTreeHelper.GetParent(refChild) is ItemsPresenter)
                        return (T)(object)refChild;
                    T refItemsPanel = itemsControl.FindItemsPanel<T>(refChild);
                    if (refItemsPanel != null)
                        return (T)(object)refItemsPanel;
                }
            }
            // Returns null for reference types when no panel is found.
            return default(T);
        }
        #endregion methods
    }
}
