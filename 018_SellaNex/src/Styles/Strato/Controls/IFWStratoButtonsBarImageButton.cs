using System.Windows;

namespace SellaNex.Styles.Strato.Controls
{
    /// <summary>
    /// Image button placed in an IFWStratoButtonsBar (play, pause, refresh...). The bar draws the
    /// common body, the button keeps the Strato button look of its own.
    /// </summary>
    public class IFWStratoButtonsBarImageButton : IFWStratoImageButton
    {
        static IFWStratoButtonsBarImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWStratoButtonsBarImageButton), new FrameworkPropertyMetadata(typeof(IFWStratoButton)));
        }
    }
}
