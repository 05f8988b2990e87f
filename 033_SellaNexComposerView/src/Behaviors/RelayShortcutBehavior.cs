/*
 * Registers the associated element with the IKeyShortCutService from the bound services locator
 * when the element loads, and unregisters it when it unloads. The Loaded and Unloaded handlers are
 * hooked only if ServicesLocator already has a value at attach time, so the locator must be set
 * before the behavior attaches. Setting it later hooks nothing, because OnServicesLocatorChanged
 * is empty here.
 */
using System.Windows;
using System.Windows.Interactivity;
using SellaNex.Composer.Extensibility;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.View.Behaviors
{
  public class RelayShortcutBehavior : Behavior<FrameworkElement>
  {
    #region Properties

    public IIFWServicesLocator ServicesLocator
    {
      get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
      set { SetValue(ServicesLocatorProperty, value); }
    }
    // Using a DependencyProperty as the backing store for ServicesLocator.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty ServicesLocatorProperty =
      DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(RelayShortcutBehavior), new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

    private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var behavior = (RelayShortcutBehavior)d;
      behavior.OnServicesLocatorChanged(e);
    }

    /// <summary>
    /// Empty hook for subclasses; the static callback forwards every change of ServicesLocator
    /// here.
    /// </summary>
    protected virtual void OnServicesLocatorChanged(DependencyPropertyChangedEventArgs e) { }

    #endregion Properties

    #region Constructors

    public RelayShortcutBehavior()
    { }

    #endregion Constructors

    #region Override methods

    protected override void OnAttached()
    {
      base.OnAttached();

      if (ServicesLocator != null)
      {
        AssociatedObject.Loaded += AssociatedObject_Loaded;
        AssociatedObject.Unloaded += AssociatedObject_Unloaded;
      }
    }

    #endregion Override methods

    #region Events methods

    protected void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
    {
      if (ServicesLocator != null)
      {
        // The service is resolved again on each load and unload instead of being cached, so
        // whatever locator is set at that moment is the one used.
        var shortCutService = ServicesLocator.Resolve<IKeyShortCutService>();
        shortCutService.RegisterFrameworkElement(AssociatedObject);
      }
    }

    protected void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
    {
      if (ServicesLocator != null)
      {
        var shortCutService = ServicesLocator.Resolve<IKeyShortCutService>();
        shortCutService.UnRegisterFrameworkElement(AssociatedObject);
      } 
    }

    #endregion Events methods
  }
}
