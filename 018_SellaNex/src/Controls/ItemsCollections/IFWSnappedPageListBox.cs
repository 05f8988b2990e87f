/*
 * Shows or hides two optional template indicators based on where the selection sits among the
 * items. The left indicator is hidden when SelectedIndex is 0 or below, and the right one when
 * SelectedIndex is at or past the last index. The indicators are refreshed on load, on template
 * apply, on selection change and on item changes. Example: with 3 items, index 0 hides only the
 * left indicator and index 2 hides only the right one. With no items and no selection (-1 >= -1),
 * both indicators are hidden.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Controls.ItemsCollections
{
    [TemplatePart(Name = "PART_LeftIndicator", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_RightIndicator", Type = typeof(FrameworkElement))]
    public class IFWSnappedPageListBox : IFWListBox
    {
        private FrameworkElement m_PARTLeftIndicator;
        private FrameworkElement m_PARTRightIndicator;

        public IFWSnappedPageListBox()
        {
            // Refreshes the indicators again once the control has loaded, so they match the
            // selection and items at that moment.
            this.Loaded += OnLoaded;
        }

        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateIndicators();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_PARTLeftIndicator = GetTemplateChild("PART_LeftIndicator") as FrameworkElement;
            m_PARTRightIndicator = GetTemplateChild("PART_RightIndicator") as FrameworkElement;

            UpdateIndicators();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            UpdateIndicators();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            UpdateIndicators();
        }

        protected void UpdateIndicators()
        {
            if (m_PARTLeftIndicator != null)
            {
                // Hidden, unlike Collapsed, keeps the indicator's layout space, so the layout does
                // not shift when the selection moves.
                m_PARTLeftIndicator.Visibility = SelectedIndex <= 0 ? Visibility.Hidden : Visibility.Visible;
            }

            if (m_PARTRightIndicator != null)
            {
                m_PARTRightIndicator.Visibility = SelectedIndex >= Items.Count - 1 ? Visibility.Hidden : Visibility.Visible;
            }
        }
    }
}
