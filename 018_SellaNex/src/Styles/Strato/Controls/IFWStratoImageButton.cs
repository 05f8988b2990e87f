using System.Windows;

namespace SellaNex.Styles.Strato.Controls
{
    /// <summary>
    /// Strato button whose content is an image set by its template. It keeps the Strato button
    /// look (preset bitmaps, colours, volumes) and its style.
    /// </summary>
    public class IFWStratoImageButton : IFWStratoButton
    {
        static IFWStratoImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWStratoImageButton), new FrameworkPropertyMetadata(typeof(IFWStratoButton)));
        }
    }
}
