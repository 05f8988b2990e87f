/*
 * Picks the WPF data template for tree items: an AssetNodeVM, or any subclass of it, gets
 * SimpleAssetNodeTemplate, and every other item gets null.
 */
using System.Windows;
using System.Windows.Controls;

namespace SpaceContent.Plugin.Composer.View
{
    public class AssetNodeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SimpleAssetNodeTemplate { get; set; }
        public DataTemplate CollectionNodeTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var reItem = item as ViewModel.AssetNodeVM;
            if (reItem != null)
            {
                return SimpleAssetNodeTemplate;
            }
            // Null means this selector chose no template for the item.
            return null;
        }
    }
}
