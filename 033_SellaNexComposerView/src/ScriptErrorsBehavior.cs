/*
 * Sets the hosted browser to silent after every navigation so that script error dialogs are not
 * shown. WebBrowser offers no public switch for this, so the underlying ActiveX browser object is
 * reached through a private field by reflection.
 */
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Navigation;

namespace SellaNex.Composer.View
{
    public class ScriptErrorsBehavior : Behavior<WebBrowser>
    {

        #region Overridden methods

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Navigated += OnNavigated;
        }

        #endregion

        #region Private Methods

        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            HideScriptErrors(AssociatedObject, true);
        }

        private void HideScriptErrors(WebBrowser wb, bool Hide)
        {
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            // If the private field or the COM object is absent, nothing happens rather than
            // throwing.
            if (fiComWebBrowser == null) return;
            object objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null) return;
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { Hide });
        }
        #endregion

    }
}
