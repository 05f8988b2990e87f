/*
 * Chooses a data template per item, giving SelectedTemplate when the container has a ComboBox
 * ancestor and DropDownTemplate when FindAncestor returns null.
 */
using System.Windows;
using System.Windows.Controls;
using SellaNex.Helpers;

namespace SellaNex.Composer.Utilities
{  
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public  DataTemplate SelectedTemplate { get; set; }
        public  DataTemplate DropDownTemplate { get; set; }

        public override DataTemplate  SelectTemplate(object item, DependencyObject container)
        {
            var parent = IFWVisualHelper.FindAncestor<ComboBox>(container);
            return parent != null ? SelectedTemplate : DropDownTemplate;
        }
    }
}
