using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Services.Dialogs;

namespace SellaNex.Presentation.Common.Controls
{
    /// <summary>
    /// Data context of the player's About window, opened from the player start panel.
    /// </summary>
    public class AboutPanelVM : IFWViewModel
    {
        private readonly AboutWindow m_refAboutWindow;
        private readonly PlayerStartupPanelVM m_refStartupPanel;

        public AboutPanelVM(AboutWindow refAboutWindow, PlayerStartupPanelVM refStartupPanel)
        {
            m_refAboutWindow = refAboutWindow;
            m_refStartupPanel = refStartupPanel;
        }
    }
}
