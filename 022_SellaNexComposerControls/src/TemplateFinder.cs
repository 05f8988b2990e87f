using System.Windows;

namespace SellaNex.Composer.Controls
{
    /// <summary>
    /// Element added as a logical child of a control so that resources (data templates) can be looked up
    /// from that control's place in the logical tree, even for content shown elsewhere (a separate window).
    /// </summary>
    public class TemplateFinder : FrameworkElement
    {
    }
}
