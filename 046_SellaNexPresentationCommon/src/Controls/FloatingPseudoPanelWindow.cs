/*
 * Adds OK-button handling to the titled floating window. Clicking the template's OK button hides
 * content that asks to be hidden and closes the window otherwise.
 */
using System.Windows;
using System.Windows.Controls;

using SellaNex.Controls.Common;
using SellaNex.Presentation.Common.Interfaces.Dialogs;

namespace SellaNex.Presentation.Common.Controls
{
    public class FloatingPseudoPanelWindow : TitledFloatingWindow
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template without a Button named PART_OKButton leaves the window with no OK
            // handling.
            if (GetTemplateChild("PART_OKButton") is Button okButton)
                okButton.Click += (s, e) =>
                {
                    if (Content is IWindowContent windContent && windContent.HideToClose)
                        windContent.IsVisible = false;
                    else
                        Close();
                };
        }
    }
}
