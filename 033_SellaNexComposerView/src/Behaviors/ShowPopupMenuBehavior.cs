/*
 * Opens a Popup when the IPopUpMenuService resolved from the services locator raises
 * PopUpDisplayRequested. It closes the popup on a left-button release outside it, or when the
 * window it was opened over is deactivated. Before opening, it takes the single active application
 * window as ParentWindow; setting that property moves the mouse-up and Deactivated handlers from
 * the previous window to the new one. The main window also gets its own mouse-up handler on
 * attach.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.View.Behaviors
{
  public class ShowPopupMenuBehavior : Behavior<Grid>
  {
    #region Properties

    public static readonly DependencyProperty ServicesLocatorProperty =
      DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(ShowPopupMenuBehavior), new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));
    public IIFWServicesLocator ServicesLocator
    {
      get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
      set { SetValue(ServicesLocatorProperty, value); }
    }

    private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var behavior = (ShowPopupMenuBehavior)d;
      var oldServicesLocator = (IIFWServicesLocator)e.OldValue;
      var newServicesLocator = behavior.ServicesLocator;
      behavior.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
    }

    /// <summary>
    /// Only the new locator's service is subscribed; nothing is done with the old locator.
    /// </summary>
    protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
    {
      if (newServicesLocator != null)
      {
        newServicesLocator.Resolve<IPopUpMenuService>().PopUpDisplayRequested += OnPopUpDisplayRequested;
      }
    }

    public Popup Popup
    {
      get { return (Popup)GetValue(PopupProperty); }
      set { SetValue(PopupProperty, value); }
    }
    // Using a DependencyProperty as the backing store for Popup.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty PopupProperty =
        DependencyProperty.Register("Popup", typeof(Popup), typeof(ShowPopupMenuBehavior), new FrameworkPropertyMetadata(null));

    
    private Window m_refParentWindow;
    public Window ParentWindow
    {
      get { return m_refParentWindow; }
      set
      {
        Window oldValue = m_refParentWindow;
        m_refParentWindow = value;
        HandleParentWindowChanged(oldValue, m_refParentWindow);
      }
    }

    private void HandleParentWindowChanged(Window refOldWindow, Window refNewWindow)
    {
      if (refOldWindow != null)
      {
        // RemoveHandler matches by target and method, so a newly built delegate for the same
        // method removes the one added earlier.
        refOldWindow.RemoveHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseDown));
        refOldWindow.Deactivated -= OnParentWindowDeactivated;
      }
      if (refNewWindow != null)
      {
        // Passing true for handledEventsToo lets the handler run even after a control inside the
        // window has marked the mouse-up as handled.
        refNewWindow.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseDown), true);
        refNewWindow.Deactivated += OnParentWindowDeactivated;
      }
    }

    #endregion Properties

    #region Methods

    private void OnPopUpDisplayRequested(object sender, PopUpMenuEventArgs e)
    {
      SetActiveWindow();

      if (Popup != null)
      {
        // Closing before opening makes every request reopen the popup, even when it is already
        // open.
        Popup.IsOpen = false;
        Popup.IsOpen = true;
      }
    }

    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
      // A release whose Source is the popup itself leaves it open; any other source closes it.
      if (e.Source != Popup && Popup != null)
      {
        Popup.IsOpen = false;
      }
    }

    private void OnApplicationMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.Source != Popup && Popup != null)
      {
        Popup.IsOpen = false;
      }
    }

    private void OnParentWindowDeactivated(object sender, EventArgs e)
    {
      if (Popup != null)
        Popup.IsOpen = false;
    }

    #endregion Methods

    #region Override Base methods

    protected override void OnAttached()
    {
      base.OnAttached();

      if (Application.Current != null && Application.Current.MainWindow != null)
      {
        // Added once on attach, and only if a main window exists at that time; it is never
        // removed.
        Application.Current.MainWindow.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnApplicationMouseDown), true);
      }
    }

    #endregion Override Base methods 

    #region Private methods

    private void SetActiveWindow()
    {
      if (Application.Current != null && Application.Current.Windows != null && Application.Current.Windows.OfType<Window>() != null)
      {
        // SingleOrDefault yields null when no window is active, which just unhooks the previous
        // window; it throws if more than one window reports IsActive.
        ParentWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
      }
    }

    #endregion Private methods
  }
}
