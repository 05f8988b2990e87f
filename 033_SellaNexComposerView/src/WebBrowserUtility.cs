/*
 * Attached property that gives a WebBrowser a bindable string source; each change of the attached
 * value navigates the browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Composer.View
{

    public static class WebBrowserUtility
    {
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserUtility), new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var webBrowser = o as WebBrowser;
            if (webBrowser != null)
            {
                // A null or empty string clears Source; any other value must be an absolute URI,
                // since new Uri throws on relative or malformed text.
                string uri = e.NewValue as string;
                webBrowser.Source =!string.IsNullOrEmpty(uri) ? new Uri(uri) : null;
            }
        }
    }
}
