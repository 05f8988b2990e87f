using System;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Composer.Controls
{
    /// <summary>
    /// Selects the implicit data template of an item (keyed by its type or one of its base types) as the
    /// <see cref="TemplateFinder"/> sees it, tunnelling the templates of a control's logical tree to content
    /// hosted outside that tree.
    /// </summary>
    public class TunnelDataTemplateSelector : DataTemplateSelector
    {
        private readonly TemplateFinder _templateFinder;

        public TunnelDataTemplateSelector(TemplateFinder templateFinder)
        {
            _templateFinder = templateFinder;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                for (Type type = item.GetType(); type != null; type = type.BaseType)
                {
                    DataTemplate template = _templateFinder.TryFindResource(new DataTemplateKey(type)) as DataTemplate;
                    if (template != null)
                        return template;
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
