/*
 * Derives from FloatingWindow without adding members, so it behaves exactly like its base.
 */
using System.Windows;
using System.Windows.Controls;

using SellaNex.Controls.Common;
using SellaNex.Presentation.Common.Interfaces.Dialogs;

namespace SellaNex.Presentation.Common.Controls
{
    public class TitledFloatingWindow : FloatingWindow
    {
    }
}
