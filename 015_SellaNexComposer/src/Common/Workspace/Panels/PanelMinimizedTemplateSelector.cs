/*
 * Chooses the WPF DataTemplate for a panel in its minimized form. It reads the panel's runtime
 * type for a PanelTemplateAttribute whose TemplateType is Minimized and looks that attribute's key
 * up from the container's resources. Lookup tries the plain key first, then a ComponentResourceKey
 * scoped to IPanel. Null is returned when no such attribute exists, the container is not a
 * FrameworkElement, or no DataTemplate is found.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SellaNex.Composer.Extensibility.Attributes;


namespace SellaNex.Composer.Common.Workspace.Panels
{
    public class PanelMinimizedTemplateSelector : DataTemplateSelector
    {
        public IPanel Owner { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            IPanel panelItem = item as IPanel;

            // Any item that is not an IPanel, including null, throws ArgumentException.
            if (panelItem == null)
            {
                throw new ArgumentException("item must be of type VisualManipulator");
            }

            // Passing false reads only attributes declared on the exact type, not on its base
            // classes.
            object[] customAttributes = panelItem.GetType().GetCustomAttributes(false);
            if (customAttributes != null && customAttributes.Any())
            {
                // If several attributes match, the first one returned wins.
                var templateKey = customAttributes
                    .Where(attribute => attribute is PanelTemplateAttribute && (attribute as PanelTemplateAttribute).TemplateType == PanelTemplateType.Minimized)
                    .Select(attribute => (attribute as PanelTemplateAttribute).TemplateKey)
                    .FirstOrDefault();

                if (container is FrameworkElement && templateKey != null)
                {
                    var element = container as FrameworkElement;

                    return TryToFindDataTemplate(element, templateKey);
                }
            }

            return null;
        }

        private static DataTemplate TryToFindDataTemplate(FrameworkElement element, object dataTemplateKey)
        {
            object resource = element.TryFindResource(dataTemplateKey);

            if (resource == null)
            {
                // Fallback key: the same key scoped to the IPanel type, as a ComponentResourceKey.
                dataTemplateKey = new ComponentResourceKey(typeof(IPanel), dataTemplateKey);
                resource = element.TryFindResource(dataTemplateKey);
            }

            // A resource that is not a DataTemplate yields null.
            return resource as DataTemplate;
        }
    }
}
