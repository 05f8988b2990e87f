/*
 * Runs CloseCommand whenever the mouse is pressed on an element outside this control, in the main
 * window or in a window it owned at load time. Handlers are added on Loaded and removed on
 * Unloaded. Unloaded also drops the Loaded and Unloaded subscriptions themselves, so after its
 * first unload the control does not register again if it is loaded a second time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SellaNex.Composer.View.Controls
{
  public class AutoClosableContentControl : ContentControl
  {
    #region Dependency properties

    public static readonly DependencyProperty CloseCommandProperty =
      DependencyProperty.Register("CloseCommand", typeof(ICommand), typeof(AutoClosableContentControl), new FrameworkPropertyMetadata(null));
    public ICommand CloseCommand
    {
      get { return (ICommand)GetValue(CloseCommandProperty); }
      set { SetValue(CloseCommandProperty, value); }
    }

    #endregion

    #region Constructors


    public AutoClosableContentControl()
    {
      this.Loaded += OnLoaded;
      this.Unloaded += OnUnloaded;
    }

    #endregion

    #region Events Methods

    protected void OnLoaded(object sender, RoutedEventArgs e)
    {
      Application.Current.MainWindow.AddHandler(Mouse.PreviewMouseDownEvent, new RoutedEventHandler(OnWindowPreviewMouseDown));
      if (Application.Current.MainWindow.OwnedWindows != null)
      {
        foreach (Window window in Application.Current.MainWindow.OwnedWindows)
        {
          if (window != null)
            window.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnWindowPreviewMouseDown));
        }
      }
    }

    protected void OnUnloaded(object sender, RoutedEventArgs e)
    {
      Loaded -= OnLoaded;
      Unloaded -= OnUnloaded;
      Application.Current.MainWindow.RemoveHandler(Mouse.PreviewMouseDownEvent, new RoutedEventHandler(OnWindowPreviewMouseDown));
      if (Application.Current.MainWindow.OwnedWindows != null)
      {
        foreach (Window window in Application.Current.MainWindow.OwnedWindows)
        {
          if (window != null)
            window.RemoveHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnWindowPreviewMouseDown));
        }
      }
    }

    protected void OnWindowPreviewMouseDown(object sender, RoutedEventArgs e)
    {
      // Only FrameworkElement sources count; a press whose OriginalSource is some other kind, such
      // as a Run inside text, closes nothing.
      var feArgs = e.OriginalSource as FrameworkElement;

      if (feArgs != null &&
          !feArgs.IsDescendantOf(this) &&
          CloseCommand != null)
      {
        CloseCommand.Execute(null);
      }
    }

    #endregion

  }
}
