/*
 * WPF application that runs its own message loop and closes the splash screen once startup
 * settles.
 */
namespace TelveFenComposerApp
{
    /// <summary>
    /// Logique d'interaction pour RealApp.xaml
    /// </summary>
    public partial class RealApp : System.Windows.Application
    {
        public RealApp()
        {
            InitializeComponent();
            // Run blocks until shutdown, so construction returns only after the app exits.
            Run();
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            Dispatcher.BeginInvoke(new System.Action(() => SellaNex.Helpers.IFWSplashScreenHelper.Close()),
                System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }
    }
}
