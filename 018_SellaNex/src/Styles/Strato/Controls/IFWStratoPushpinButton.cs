using System.Windows;

namespace SellaNex.Styles.Strato.Controls
{
    /// <summary>
    /// The round Strato button at the head of a pushpin (PART_PushpinButton of
    /// IFWStratoPushpinControl).
    /// </summary>
    public class IFWStratoPushpinButton : IFWStratoButton
    {
        static IFWStratoPushpinButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWStratoPushpinButton), new FrameworkPropertyMetadata(typeof(IFWStratoPushpinButton)));
        }
    }
}
