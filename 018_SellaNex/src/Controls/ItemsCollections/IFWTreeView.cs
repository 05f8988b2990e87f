/*
 * Tree view that generates IFWTreeViewItem containers and defaults touch panning to both
 * directions.
 */
using System.Windows.Controls;
using System.Windows;

namespace SellaNex.Controls.ItemsCollections
{

    public class IFWTreeView : TreeView
    {

        static IFWTreeView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWTreeView), new FrameworkPropertyMetadata(typeof(IFWTreeView)));
            ScrollViewer.PanningModeProperty.OverrideMetadata(typeof(IFWTreeView), new FrameworkPropertyMetadata(PanningMode.Both));
        }

        public IFWTreeView() { }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new IFWTreeViewItem();
        }

        /// <summary>
        /// Items that already are IFWTreeViewItem act as their own containers; anything else is
        /// wrapped in a new one.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is IFWTreeViewItem);
        }
    }
}
