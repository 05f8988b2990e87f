/*
 * Chooses how WPF items are displayed. Any item implementing IIFWThumbnailable gets a freshly
 * built template hosting a default thumbnail view control, bound to a new view model that wraps
 * the item. Every other item, including null, gets one shared fallback template that shows a
 * question mark.
 */
using System.Windows;
using System.Windows.Controls;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.AssetViewControls;
using System.Windows.Data;

namespace SellaNex.Assets.Activities.TemplateSelector
{
    public class IFWThumbnailableTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; protected set; }

        public IFWThumbnailableTemplateSelector()
        {
            DefaultTemplate = new DataTemplate();
            var tblBlock = new FrameworkElementFactory(typeof (TextBlock));
            tblBlock.SetValue(TextBlock.TextProperty, "?");
            DefaultTemplate.VisualTree = tblBlock;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is IIFWThumbnailable)
            {
                var template = new DataTemplate();

                // A new template and view model are built on each call, so every thumbnailable
                // item gets its own view model instead of sharing one.
                var viewVm = new IFWDefaultThumbnailableViewVM { DomainComponent = item as IIFWThumbnailable };
                // The binding has no path, so the control's interface property receives the view
                // model object itself.
                var b = new Binding { Source = viewVm };
                var tmplt = new FrameworkElementFactory(typeof(IFWDefaultThumbnailableViewControl));
                tmplt.SetBinding(IFWDefaultThumbnailableViewControl.InterfaceProperty, b);
                template.VisualTree = tmplt;
                return template;
            }

            return DefaultTemplate;
        }
    }
}
