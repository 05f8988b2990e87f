/*
 * Shows an always-on-top window linked to a startup panel view model. In a Surface environment it
 * fills the screen with a transparent background and centres its grid. When it loads, it activates
 * the main window, makes the linked panel visible, then activates itself.
 */
using System.Windows;

using SellaNex.Presentation.Common.Services.Dialogs;

using Microsoft.Surface;

namespace SellaNex.Presentation.Common.Controls
{
    public partial class AboutWindow : Window
    {
        #region properties

        private PlayerStartupPanelVM m_refCorrespondingStartupWindow;

        #endregion

        #region constructors

        public AboutWindow(PlayerStartupPanelVM refCorrespondingStartupWindow)
        {
            this.m_refCorrespondingStartupWindow = refCorrespondingStartupWindow;

            this.Loaded += AboutWindow_Loaded;
            InitializeComponent();

            this.Topmost = true;

            if (SurfaceEnvironment.IsSurfaceEnvironmentAvailable)
            {
                this.WindowState = WindowState.Maximized;
                this.AboutDialogGrid.HorizontalAlignment = HorizontalAlignment.Center;
                this.AboutDialogGrid.VerticalAlignment = VerticalAlignment.Center;
                this.SizeToContent = SizeToContent.Manual;
                this.Background = null;
                // AllowsTransparency can only be changed before the window is shown, so it is set
                // here in the constructor; with Background null, only the grid is drawn.
                this.AllowsTransparency = true;
            }
        }

        #endregion

        #region private methods

        private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Activate();
            }

            if (this.m_refCorrespondingStartupWindow != null)
            {
                this.m_refCorrespondingStartupWindow.IsVisible = true;
            }

            // This comes after the main window's Activate call, so this window ends up in front of
            // it.
            this.Activate();
        }

        #endregion
    }
}
