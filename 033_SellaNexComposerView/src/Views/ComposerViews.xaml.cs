using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.Common.Dialogs;

namespace SellaNex.Composer.View.Views
{
    /// <summary>
    /// Code of the composer views: a PasswordBox's password can't be bound, so the login view hands it to
    /// its view model as it is typed.
    /// </summary>
    public partial class ComposerViews : ResourceDictionary
    {
        private void OnLoginPasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = (PasswordBox)sender;
            LoginDialogVM login = passwordBox.DataContext as LoginDialogVM;
            if (login != null)
            {
                login.Password = passwordBox.Password;
            }
        }
    }
}
