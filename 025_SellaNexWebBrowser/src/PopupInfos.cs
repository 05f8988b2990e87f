/*
 * Holds the display state of a list of selectable items: selected index, screen rectangle, font
 * size and the items. Assigning SelectedItem stores the item and passes it to ItemSelected
 * subscribers. SelectedIndex is kept separately and is not updated by that assignment.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SellaNex.WebBrowser
{
    public class PopupInfos
    {
        int m_refSelectedIndex = 0;
        Rect m_refLocation = new Rect(0, 0, 0, 0);
        double m_refFontSize = 0;
        /// <summary>
        /// Starts as an empty list, not null, but the setter accepts any value, including null.
        /// </summary>
        List<PopupItem> m_refItems = new List<PopupItem> { };

        public int SelectedIndex
        {
            get { return m_refSelectedIndex; }
            set { m_refSelectedIndex = value; }
        }

        public Rect Location
        {
            get { return m_refLocation; }
            set { m_refLocation = value; }
        }

        public double FontSize
        {
            get { return m_refFontSize; }
            set { m_refFontSize = value; }
        }

        public List<PopupItem> Items
        {
            get { return m_refItems; }
            set { m_refItems = value; }
        }

        public event PopupItemEventHandler ItemSelected;

        PopupItem item;
        public PopupItem SelectedItem
        {
            get
            {
                return item;
            }
            set
            {
                // Raises the event on every assignment, even for an unchanged or null value. With
                // no subscribers, nothing is raised.
                item = value;

                if (ItemSelected != null)
                    ItemSelected.Invoke(this, new PopupItemEventArgs { Item = item });
            }
        }
    }

    public class PopupItemEventArgs
    {
        public PopupItem Item { get; set; }
    }

    public class PopupItem
    {
        public int Index { get; set; }
        public bool IsChecked { get; set; }
        public bool IsEnabled { get; set; }
        public String Label { get; set; }
    }
}
