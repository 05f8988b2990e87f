/*
 * Picks the data template for tool controls. An empty ContentPresenter gets no template; otherwise
 * the configured ToolControlDataTemplate is used, falling back to the base selector, which returns
 * null, when none is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.Containers.Controls
{
    public class IFWToolControlDataTemplateSelector : DataTemplateSelector
    {
        #region Properties

        public DataTemplate ToolControlDataTemplate { get; set; }

        #endregion Properties

        #region Methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is ContentPresenter)
            {
                ContentPresenter templatePresenter = container as ContentPresenter;

                if (templatePresenter.Content == null)
                {
                    return null;
                }
            }

            // The configured template is used for every item; the item itself is never inspected.
            if (ToolControlDataTemplate != null)
            {
                return ToolControlDataTemplate;
            }

            return base.SelectTemplate(item, container);
        }

        #endregion Methods
    }
}
