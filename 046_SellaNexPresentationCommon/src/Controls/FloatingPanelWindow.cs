/*
 * Declares a window type that adds nothing to FloatingWindow except a public parameterless
 * constructor.
 */
namespace SellaNex.Presentation.Common.Controls
{
    public class FloatingPanelWindow : FloatingWindow
    {
        public FloatingPanelWindow()
        {
        }
    }
}
