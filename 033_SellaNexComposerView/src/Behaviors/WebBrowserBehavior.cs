/*
 * Drives a WebBrowser from the bindable Url and hands navigations over to the bound Command. On
 * attach, the current Url is loaded if it is absolute; otherwise an error is logged. Later Url
 * changes are applied by OnUrlChanged. Every completed navigation forces a refresh that skips the
 * cache. Every navigation the command can execute is cancelled in the browser and passed to the
 * command instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Navigation;
using SellaNex.Composer.Utilities;

namespace SellaNex.Composer.View.Behaviors
{
  /// <summary>
  /// This Behavior class provides bridging between the methods and properties of the WebBrowser 
  /// control and the MVVM pattern.
  /// </summary>
  public class WebBrowserBehavior : Behavior<WebBrowser>
  {
    #region Methods

    public string Url
    {
      get { return (string)GetValue(UrlProperty); }
      set { SetValue(UrlProperty, value); }
    }

    public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url", typeof(string), typeof(WebBrowserBehavior), new FrameworkPropertyMetadata(null, OnUrlChanged));
    private static void OnUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      WebBrowserBehavior behavior = (WebBrowserBehavior)d;
      // Forward the URL value here.
      var oldOne = (string)e.OldValue;
      var newOne = behavior.Url;
      behavior.OnUrlChanged(oldOne, newOne);
    }

    public ICommand Command
    {
      get { return (ICommand)GetValue(CommandProperty); }
      set { SetValue(CommandProperty, value); }
    }

    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(WebBrowserBehavior), new FrameworkPropertyMetadata(null, OnCommandChanged));

    /// <summary>
    /// Nothing is done on a new command; the Navigating handler reads Command afresh for each
    /// navigation.
    /// </summary>
    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Only absolute strings that parse are applied; null, empty, relative or unparsable values
    /// leave the current page as it is. The change is ignored before the behavior is attached.
    /// </summary>
    protected virtual void OnUrlChanged(string oldUrl, string newUrl)
    {
      if (AssociatedObject != null && Url != null && !String.IsNullOrEmpty(Url))
      {
        Uri uri;
        bool result = Uri.TryCreate(Url, UriKind.Absolute, out uri);
        if (result)
        {
          AssociatedObject.Source = uri;
        }
      }
    }

    #endregion

    #region Overrides

    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.Navigated += AssociatedObject_Navigated;

      Uri uri;
      // Uri.TryCreate returns false for a null Url, so an unset Url also ends in the error branch.
      var create = Uri.TryCreate(Url, UriKind.Absolute, out uri);
      if (create)
      {
        AssociatedObject.Source = uri;
      }
      else
      {
        Logger.Error("An error has occured while trying to load the content of the Messaging Window. The URI for the Messaging Window must be absolute: " + Url);
      }

      AssociatedObject.Navigating += AssociatedObject_Navigating;
    }

    void AssociatedObject_Navigated(object sender, NavigationEventArgs e)
    {
      if (sender != null && sender is WebBrowser)
      {
        var browser = sender as WebBrowser;
      
        try
        {
          // Refresh(true) reloads the page without using the cache; a failure is only logged as a
          // warning with its stack trace.
          browser.Refresh(true);
        }
        catch (Exception ex)
        {
          Logger.Warn("An error has occured while trying to refresh the cache of the Messaging Window" + ex.StackTrace);
        }
      }
    }

    void AssociatedObject_Navigating(object sender, NavigatingCancelEventArgs e)
    {
      // The target Uri is the parameter for both CanExecute and Execute; with no command, or one
      // that refuses, navigation goes ahead normally.
      if (this.Command != null && this.Command.CanExecute(e.Uri))
      {
        this.Command.Execute(e.Uri);
        // Cancelling keeps the browser on the current page, leaving the command to handle the
        // address.
        e.Cancel = true;
      }
    }

    protected override void OnDetaching()
    {
      AssociatedObject.Navigating -= AssociatedObject_Navigating;

      AssociatedObject.Navigated -= AssociatedObject_Navigated;
    }

    #endregion
  }
}
