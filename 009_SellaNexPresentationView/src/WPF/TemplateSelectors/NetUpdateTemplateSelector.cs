/*
 * Picks one of two WPF data templates for a NetUpdateVM according to its IsLastUpdate flag; any
 * other item, including null, gets null, as does an update whose chosen template property was
 * never set.
 */
using System.Windows;
using System.Windows.Controls;
using SellaNex.Presentation.View.AutoUpdate;

namespace SellaNex.Presentation.View.WPF.TemplateSelectors
{
    public class NetUpdateTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LastUpdateTemplate { get; set; }

        public DataTemplate PreviousUpdateTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var refUpdate = item as NetUpdateVM;
            if (refUpdate != null)
            {
                return refUpdate.IsLastUpdate
                      ? LastUpdateTemplate
                      : PreviousUpdateTemplate;
            }
            return null;
        }
    }
}
