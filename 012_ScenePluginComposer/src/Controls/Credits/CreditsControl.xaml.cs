/*
 * Stops the "stbCasting" storyboard on every visibility change and restarts it each time the
 * control becomes visible again, except on its first showing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Scene.Plugin.Composer.Controls.Credits
{
	/// <summary>
	/// Interaction logic for CreditsControl.xaml
	/// </summary>
	public partial class CreditsControl : UserControl
	{
        protected bool m_bFirstRun = true;

		public CreditsControl()
		{
			this.InitializeComponent();

            this.IsVisibleChanged += CreditsControl_IsVisibleChanged;
			
		}

        private void CreditsControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (this.FindResource("stbCasting") as Storyboard).Stop(this);
            
            if (this.IsVisible)
            {
                // The first showing only clears the flag and does not begin the storyboard from
                // here.
                if (m_bFirstRun == false)
                {
                    (this.FindResource("stbCasting") as Storyboard).Begin(this);
                }
                else
                {
                    m_bFirstRun = false;
                }
            }
            
        }
	}
}
