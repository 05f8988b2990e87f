/*
 * Base window for a splash screen: it exposes a Uri dependency property and leaves message and
 * assembly-progress display to subclasses.
 */
namespace SellaNex.Helpers
{
    using System;
    using System.Windows;

    public abstract class SplashScreen : Window
    {
        public static readonly DependencyProperty UriProperty = DependencyProperty.Register("Uri",
    typeof(Uri), typeof(SplashScreen), new FrameworkPropertyMetadata(null));

        public Uri Uri
        {
            get { return (Uri)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public abstract void SetMessage(string message);

        public abstract void SetLoadedAssemblyCount(int progress);

        public abstract void SetTotalAssemblyCount(int total);

        /// <summary>
        /// Subclasses can override this to change how the splash closes; by default it closes the
        /// window at once.
        /// </summary>
        public virtual void RequestClose()
        {
            this.Close();
        }
    }
}
